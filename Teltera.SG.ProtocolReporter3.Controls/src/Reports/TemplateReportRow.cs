/*
 * Turns a template plugin into one report row: ID and display name come from its Info, the icon
 * bitmap becomes PNG bytes, and file name and version come from its assembly.
 */
using System;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
  public class TemplateReportRow
  {
    public byte[] Icon { get; set; }
    public string ID { get; set; }
    public string Name { get; set; }
    public string Filename { get; set;}
    public string Version { get; set;}

    /// <summary>
    /// Yields PNG bytes, or null when there is no bitmap or saving throws, so a bad icon never
    /// stops the row from being built.
    /// </summary>
    private byte[] GetIcon(System.Drawing.Bitmap bitmap)
    {
      if (bitmap == null)
      {
        return null;
      }

      try
      {
        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
        {
          bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

          ms.Position = 0;
          return ms.ToArray();
        }
      }
      catch
      {
        return null;
      }

    }

    public TemplateReportRow(DataTemplatePluginBase plugin)
    {
      // Info and PluginAssembly are checked separately, so either group of properties may stay
      // null on its own.
      if (plugin.Info != null)
      {
        Icon = GetIcon(plugin.Info.Icon);
        ID = plugin.Info.ID;
        Name = plugin.Info.DisplayName;
      }
      if (plugin.PluginAssembly != null)
      {
        Filename = System.IO.Path.GetFileName(plugin.PluginAssembly.CodeBase);
        Version = plugin.PluginAssembly.Version.ToString();
      }
    }
  }
}
