using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// The tab control of the editor and settings windows.
    /// </summary>
    public class NeoTab : TabControl
    {
    }
}
