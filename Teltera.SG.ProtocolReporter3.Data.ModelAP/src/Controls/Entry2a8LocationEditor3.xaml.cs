/*
 * Code-behind that only loads this editor's XAML; it adds no event handlers or logic of its own
 * here.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a8LocationEditor3.xaml
    /// </summary>
    public partial class Entry2a8LocationEditor3 : UserControl
    {
        public Entry2a8LocationEditor3()
        {
            InitializeComponent();
        }
    }
}
