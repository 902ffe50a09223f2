/*
 * Agency request tab of a 2.a.(ix) declaration: request number and date, bound to the
 * SelectedDeclaration of the editor's DataContext.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Declaration2a9Editor.xaml
    /// </summary>
    public partial class Declaration2a9Editor : UserControl
    {
        public Declaration2a9Editor()
        {
            InitializeComponent();
        }
    }
}
