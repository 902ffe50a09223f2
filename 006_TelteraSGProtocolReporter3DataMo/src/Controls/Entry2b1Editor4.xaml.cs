/*
 * R&D participants tab of a 2.b.(i) entry: a row per in-state organization and per foreign
 * collaboration of the entry.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2b1Editor4.xaml
    /// </summary>
    public partial class Entry2b1Editor4 : UserControl
    {
        public Entry2b1Editor4()
        {
            InitializeComponent();
        }
    }
}
