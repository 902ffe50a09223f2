/*
 * Code-behind that only loads this editor's XAML in its constructor; it adds no event handlers or
 * other logic.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a5StateTotalEditor.xaml
    /// </summary>
    public partial class Entry2a5StateTotalEditor : UserControl
    {
        public Entry2a5StateTotalEditor()
        {
            InitializeComponent();
        }
    }
}
