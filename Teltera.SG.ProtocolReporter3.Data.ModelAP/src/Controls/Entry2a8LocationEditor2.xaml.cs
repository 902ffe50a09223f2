/*
 * Code-behind for an editor whose content and behaviour come entirely from its XAML markup,
 * nothing more.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a8LocationEditor2.xaml
    /// </summary>
    public partial class Entry2a8LocationEditor2 : UserControl
    {
        public Entry2a8LocationEditor2()
        {
            InitializeComponent();
        }
    }
}
