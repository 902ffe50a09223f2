/*
 * Agency request tab of a 2.c entry: request number and date and the response, bound to the
 * Entry of the editor's DataContext.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2cEditor1.xaml
    /// </summary>
    public partial class Entry2cEditor1 : UserControl
    {
        public Entry2cEditor1()
        {
            InitializeComponent();
        }
    }
}
