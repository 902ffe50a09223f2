/*
 * Wraps one warning message string for an item being imported.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
  public class ImportWarning
  {
    public ImportWarning(string warning)
    {
      this.Warning = warning;
    }
    public string Warning { get; set; }
  }
}
