/*
 * Location tab of a 2.b.(ii) entry: the fields of its one location (name, building and ID
 * from the lookups, coordinates) and the location's physical features.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2b2Editor3.xaml
    /// </summary>
    public partial class Entry2b2Editor3 : UserControl
    {
        public Entry2b2Editor3()
        {
            InitializeComponent();
        }
    }
}
