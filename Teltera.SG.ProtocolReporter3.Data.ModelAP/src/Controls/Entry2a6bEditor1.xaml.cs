/*
 * Entry information of a 2.a.(vi)(b) entry. Each interim destination is shown in its own LookupValueEditor
 * over the States lookup (the key is the state code, the description its name). Add appends an
 * empty destination to the entry; Remove takes out the destination of its row.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a6bEditor1.xaml
    /// </summary>
    public partial class Entry2a6bEditor1 : UserControl
    {
        public Entry2a6bEditor1()
        {
            InitializeComponent();
        }

        private void InterimDestinationEditor_Loaded(object sender, RoutedEventArgs e)
        {
            ((LookupValueEditor)sender).SetParameter("LookupTable=States&LookupDisplayMemberPath=Name&LookupSelectedValuePath=TELTERACode");
        }

        private void AddInterimDestination_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a6b>();
            if (entry is not null)
            {
                entry.InterimDestinations.Add(new LookupValue());
            }
        }

        private void RemoveInterimDestination_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a6b>();
            if (entry is not null && ((FrameworkElement)sender).DataContext is LookupValue destination)
            {
                entry.InterimDestinations.Remove(destination);
            }
        }
    }
}
