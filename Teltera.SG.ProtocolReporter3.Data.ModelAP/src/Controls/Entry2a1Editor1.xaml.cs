/*
 * Fuel-cycle stages of a 2.a.(i) entry: Add puts the stage chosen in the LookupStringEditor into the
 * entry's list once; Remove takes out the stage selected in the list.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a1Editor1.xaml
    /// </summary>
    public partial class Entry2a1Editor1 : UserControl
    {
        public Entry2a1Editor1()
        {
            InitializeComponent();
            FuelCycleStageEditor.SetParameter("LookupTable=Model FuelCycleStages2a1&LookupSelectedValuePath=FuelCycleStage");
        }

        private void AddFuelCycleStage_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a1>();
            var stage = FuelCycleStageEditor.Value as string;
            if (entry is not null && !FuelCycleStageEditor.IsValueEmpty() && !entry.FuelCycleStages.Contains(stage))
            {
                entry.FuelCycleStages.Add(stage);
            }
        }

        private void RemoveFuelCycleStage_Click(object sender, RoutedEventArgs e)
        {
            var entry = this.GetEntry<Entry2a1>();
            if (entry is not null && FuelCycleStagesList.SelectedItem is string stage)
            {
                entry.FuelCycleStages.Remove(stage);
            }
        }
    }
}
