/*
 * Code-behind that only loads this editor's XAML; it adds no event handlers or logic of its own.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a2Editor1.xaml
    /// </summary>
    public partial class Entry2a2Editor1 : UserControl
    {
        public Entry2a2Editor1()
        {
            InitializeComponent();
        }
    }
}
