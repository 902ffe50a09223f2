/*
 * Code-behind for an editor tab whose content and behaviour come entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a6aEditor1.xaml
    /// </summary>
    public partial class Entry2a6aEditor1 : UserControl
    {
        public Entry2a6aEditor1()
        {
            InitializeComponent();
        }
    }
}
