/*
 * Code-behind whose constructor only calls InitializeComponent, building the control from its XAML
 * markup.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a9bEditor2.xaml
    /// </summary>
    public partial class Entry2a9bEditor2 : UserControl
    {
        public Entry2a9bEditor2()
        {
            InitializeComponent();
        }
    }
}
