/*
 * Note tab of a Note entry: its one text, bound to the Entry of the editor's DataContext.
 */
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for EntryNoteEditor.xaml
    /// </summary>
    public partial class EntryNoteEditor : UserControl
    {
        public EntryNoteEditor()
        {
            InitializeComponent();
        }
    }
}
