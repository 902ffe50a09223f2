/*
 * Location tab of a 2.b.(i) entry: the entry's Locations list in a LocationListEditor.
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
