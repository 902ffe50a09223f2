/*
 * Agency request tab of a 2.c declaration: request number and date, bound to the
 * SelectedDeclaration of the editor's DataContext.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Declaration2cEditor.xaml
    /// </summary>
    public partial class Declaration2cEditor : UserControl
    {
        public Declaration2cEditor()
        {
            InitializeComponent();
        }
    }
}
