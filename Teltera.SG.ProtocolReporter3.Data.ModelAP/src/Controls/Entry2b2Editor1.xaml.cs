/*
 * Agency request tab of a 2.b.(ii) entry: request number and date and the related site,
 * bound to the Entry of the editor's DataContext.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2b2Editor1.xaml
    /// </summary>
    public partial class Entry2b2Editor1 : UserControl
    {
        public Entry2b2Editor1()
        {
            InitializeComponent();
        }
    }
}
