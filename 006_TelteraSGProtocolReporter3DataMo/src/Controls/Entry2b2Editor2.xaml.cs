/*
 * Activities tab of a 2.b.(ii) entry: the description of the activities and a row per
 * organization that carried them out.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2b2Editor2.xaml
    /// </summary>
    public partial class Entry2b2Editor2 : UserControl
    {
        public Entry2b2Editor2()
        {
            InitializeComponent();
        }
    }
}
