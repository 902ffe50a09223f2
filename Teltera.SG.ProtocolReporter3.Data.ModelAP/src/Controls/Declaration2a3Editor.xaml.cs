/*
 * Site information tab of a 2.a.(iii) declaration: site code and name from the site lookup,
 * working hours, holidays, coordinates and address, bound to the SelectedDeclaration of the
 * editor's DataContext.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Declaration2a3Editor.xaml
    /// </summary>
    public partial class Declaration2a3Editor : UserControl
    {
        public Declaration2a3Editor()
        {
            InitializeComponent();
        }
    }
}
