/*
 * Location tab of a 2.b.(i) entry: a row per location of the entry's Locations list, with the
 * coordinates of the selected row below it.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2b1Editor3.xaml
    /// </summary>
    public partial class Entry2b1Editor3 : UserControl
    {
        public Entry2b1Editor3()
        {
            InitializeComponent();
        }
    }
}
