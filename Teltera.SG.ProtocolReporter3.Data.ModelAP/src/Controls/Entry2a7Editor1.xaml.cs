/*
 * Shows the uranium percentage only when the selected material is flagged as uranium in the Model
 * Materials lookup table. IsUranium reads that flag and falls back to true whenever the table, its
 * IsUranium column or the matching row is missing. On load the current uranium state is recorded.
 * Each material change then compares against that state, saving and zeroing the percentage when
 * leaving uranium and writing the saved value back when returning. The percent box is rewritten
 * from the entry when it loads and when it is about to lose focus.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a7Editor1.xaml
    /// </summary>
    public partial class Entry2a7Editor1 : UserControl
    {
        /// <summary>
        /// Percentage saved when the material leaves uranium. While it is null, nothing is restored
        /// on return.
        /// </summary>
        private double? _previousUraniumPercent;
        private bool _previousIsUranium;

        public Entry2a7Editor1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null key means no selection and counts as not uranium. A found row whose IsUranium is
        /// DBNull also counts as not uranium.
        /// </summary>
        private bool IsUranium(string materialKey)
        {
            if (materialKey is null)
            {
                return false;
            }

            if (!LookupManager.Current.Data.Contains("Model Materials"))
            {
                return true;
            }

            if (LookupManager.Current.Data["Model Materials"].Data is null ||
                !LookupManager.Current.Data["Model Materials"].Data.Columns.Contains("IsUranium"))
            {
                return true;
            }

            // Rows.Find searches by the table's primary key, so the material key is matched
            // against that key column.
            DataRow dr = LookupManager.Current.Data["Model Materials"].Data.Rows.Find(materialKey);
            if (dr is null)
            {
                return true;
            }

            return !dr.IsNull("IsUranium") && (bool)dr["IsUranium"];
        }

        private void MaterialsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LookupComboBox cb = sender as LookupComboBox;
            if (cb is null)
            {
                return;
            }

            bool isUranium = IsUranium(cb.SelectedValue as string);
            // The label is Hidden and keeps its row space, while the input grid is Collapsed and
            // gives its space up.
            UraniumPercentLabel.Visibility = isUranium ? Visibility.Visible : Visibility.Hidden;
            UraniumPercentInputGrid.Visibility = isUranium ? Visibility.Visible : Visibility.Collapsed;

            Entry2a7 entry = this.GetEntry<Entry2a7>();
            if (entry is null)
            {
                return;
            }

            // Example: moving from a uranium material at 3.5 to a non-uranium one saves 3.5 and
            // sets 0. Picking a uranium material again writes 3.5 back. A change between two
            // uranium materials leaves the value alone.
            if (_previousIsUranium != isUranium)
            {
                if (isUranium && _previousUraniumPercent.HasValue)
                {
                    entry.PercentUranium = _previousUraniumPercent.Value;
                }
                else if (!isUranium)
                {
                    _previousUraniumPercent = entry.PercentUranium;
                    entry.PercentUranium = 0;
                }
            }

            // Recorded only when an entry exists, so the next selection compares against this one.
            _previousIsUranium = isUranium;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Entry2a7 entry = this.GetEntry<Entry2a7>();
            if (entry is null)
            {
                return;
            }
            // Seeds the state from the stored material, so later selection changes compare against
            // it rather than against the default of false.
            _previousIsUranium = IsUranium(entry.Material);
            if (_previousIsUranium)
            {
                _previousUraniumPercent = entry.PercentUranium;
            }
        }

        private void PercentUraniumTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Refresh(sender);
        }

        private void PercentUraniumTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh(sender);
        }

        private void Refresh(object sender)
        {
            var tb = sender as TextBox;

            double value = this.GetEntry<Entry2a7>().PercentUranium;

            DoubleCustomFormatter formatter = new DoubleCustomFormatter();
            // Replaces the typed text with the entry's stored value, formatted with "G" and no
            // format provider.
            tb.Text = formatter.Format("G", value, null);
        }
    }
}
