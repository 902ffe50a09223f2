/*
 * R&D participants of a 2.b.(i) entry, each in-state organization in its own OrgInvolvementEditor
 * and each foreign collaboration in its own ForeignCollaborationEditor. Add appends an empty item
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
    /// Interaction logic for Entry2b1Editor4.xaml
    /// </summary>
    public partial class Entry2b1Editor4 : UserControl
    {
        public Entry2b1Editor4()
        {
            InitializeComponent();
        }

        private void AddOrganization_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2b1>();
            if (entry is not null)
            {
                entry.Organizations.Add(new OrganizationInvolvement());
            }
        }

        private void RemoveOrganization_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2b1>();
            if (entry is not null && ((FrameworkElement)sender).DataContext is OrganizationInvolvement organization)
            {
                entry.Organizations.Remove(organization);
            }
        }

        private void AddForeignCollaboration_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2b1>();
            if (entry is not null)
            {
                entry.ForeignCollaboration.Add(new ForeignCollaboration());
            }
        }

        private void RemoveForeignCollaboration_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2b1>();
            if (entry is not null && ((FrameworkElement)sender).DataContext is ForeignCollaboration collaboration)
            {
                entry.ForeignCollaboration.Remove(collaboration);
            }
        }
    }
}
