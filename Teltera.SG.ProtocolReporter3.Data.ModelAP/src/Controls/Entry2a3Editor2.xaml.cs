/*
 * Facility/LOF identifiers of a 2.a.(iii) entry, each shown in its own FacilityLofIdentifierEditor.
 * Add appends an empty identifier to the entry; Remove takes out the identifier of its row.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a3Editor2.xaml
    /// </summary>
    public partial class Entry2a3Editor2 : UserControl
    {
        public Entry2a3Editor2()
        {
            InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a3>();
            if (entry is not null)
            {
                entry.FacilityLofCodes.Add(new FacilityLofIdentifier());
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a3>();
            if (entry is not null && ((FrameworkElement)sender).DataContext is FacilityLofIdentifier identifier)
            {
                entry.FacilityLofCodes.Remove(identifier);
            }
        }
    }
}
