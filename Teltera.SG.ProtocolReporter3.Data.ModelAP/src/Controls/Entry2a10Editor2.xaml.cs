/*
 * Participants of a 2.a.(x) entry, each foreign collaboration in its own ForeignCollaborationEditor
 * and each in-state organization in its own OrgInvolvementEditor. Add appends an empty item
 * to the entry's list; Remove takes out the item of its row.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a10Editor2.xaml
    /// </summary>
    public partial class Entry2a10Editor2 : UserControl
    {
        public Entry2a10Editor2()
        {
            InitializeComponent();
        }

        private void AddOrganization_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a10>();
            if (entry is not null)
            {
                entry.Organizations.Add(new OrganizationInvolvement());
            }
        }

        private void RemoveOrganization_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a10>();
            if (entry is not null && ((FrameworkElement)sender).DataContext is OrganizationInvolvement organization)
            {
                entry.Organizations.Remove(organization);
            }
        }

        private void AddForeignCollaboration_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a10>();
            if (entry is not null)
            {
                entry.Collaboration.Add(new ForeignCollaboration());
            }
        }

        private void RemoveForeignCollaboration_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a10>();
            if (entry is not null && ((FrameworkElement)sender).DataContext is ForeignCollaboration collaboration)
            {
                entry.Collaboration.Remove(collaboration);
            }
        }
    }
}
