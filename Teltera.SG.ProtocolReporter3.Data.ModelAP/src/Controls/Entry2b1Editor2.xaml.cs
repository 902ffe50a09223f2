/*
 * R&D objectives tab of a 2.b.(i) entry: objectives, how far they were met and the intended
 * application, bound to the Entry of the editor's DataContext.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2b1Editor2.xaml
    /// </summary>
    public partial class Entry2b1Editor2 : UserControl
    {
        public Entry2b1Editor2()
        {
            InitializeComponent();
        }
    }
}
