/*
 * Agency request tab of a 2.b.(ii) declaration: request number and date and the related site,
 * bound to the SelectedDeclaration of the editor's DataContext.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Declaration2b2Editor.xaml
    /// </summary>
    public partial class Declaration2b2Editor : UserControl
    {
        public Declaration2b2Editor()
        {
            InitializeComponent();
        }
    }
}
