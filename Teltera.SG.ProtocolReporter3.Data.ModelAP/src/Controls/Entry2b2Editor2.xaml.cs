/*
 * Activities tab of a 2.b.(ii) entry: the description of the activities and each organization that
 * carried them out in its own OrgInvolvementEditor. Add appends an empty organization to the entry;
 * Remove takes out the organization of its row.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using System.Windows;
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

        private void AddOrganization_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2b2>();
            if (entry is not null)
            {
                entry.CarriedOutBy.Add(new OrganizationInvolvement());
            }
        }

        private void RemoveOrganization_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2b2>();
            if (entry is not null && ((FrameworkElement)sender).DataContext is OrganizationInvolvement organization)
            {
                entry.CarriedOutBy.Remove(organization);
            }
        }
    }
}
