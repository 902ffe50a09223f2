/*
 * Pairs a chemical composition lookup with a free-text field and a quantity box. On each
 * composition change, a lookup query decides whether the composition counts as "other". Leaving an
 * "other" composition saves and clears the typed text, and returning to one restores it.
 * AllowOtherSelection is announced through PropertyChanged so bindings can follow it. The quantity
 * box is rewritten from the entry's Quantity when it loads and when it is about to lose focus.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for Entry2a6cEditor1.xaml
    /// </summary>
    public partial class Entry2a6cEditor1 : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Last non-blank free text seen while an "other" composition was selected, kept per
        /// control instance so it survives switching away and back.
        /// </summary>
        private string _otherValue;

        public Entry2a6cEditor1()
        {
            InitializeComponent();
        }

        public bool AllowOtherSelection { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;

        private void SourceMaterial_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The prior state is kept so that only transitions trigger a save or a restore. The
            // flag is reset first, so a sender that is not a LookupComboBox, or a blank selection,
            // counts as not "other".
            var lastAllowOther = AllowOtherSelection;
            AllowOtherSelection = false;
            var cb = sender as LookupComboBox;
            if (cb is not null)
            {
                var value = cb.SelectedValue as string;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    // A null answer from the query is treated as not "other".
                    var other = LookupHelpers.GetBoolValueForQuery("Model ChemicalCompositions", "IsOther", new Dictionary<string, object> { { "Value", value } });

                    AllowOtherSelection = other is not null && other.Value;
                }
            }

            var entry = this.GetEntry<Entry2a6c>();
            if (entry is not null)
            {
                // Example: switching from an "other" composition holding "x" to a normal one saves
                // "x" and clears the field. Switching back restores "x", because _otherValue is
                // non-blank and the previous state was not "other".
                if (lastAllowOther && !string.IsNullOrWhiteSpace(entry.OtherChemicalComposition))
                {
                    _otherValue = entry.OtherChemicalComposition;
                    if (!AllowOtherSelection)
                    {
                        entry.OtherChemicalComposition = string.Empty;
                    }
                }
                else if (!lastAllowOther && AllowOtherSelection && !string.IsNullOrWhiteSpace(_otherValue))
                {
                    entry.OtherChemicalComposition = _otherValue;
                }
            }

            if (this.PropertyChanged is not null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("AllowOtherSelection"));
            }
        }

        private void QuantityTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Refresh(sender);
        }

        private void QuantityTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh(sender);
        }

        private void Refresh(object sender)
        {
            var tb = sender as TextBox;

            // Overwrites whatever is in the box with the entry's Quantity, formatted with the
            // "value" format.
            Common.DataTypes.PR3Quantity quantity = this.GetEntry<Entry2a6c>().Quantity;

            tb.Text = quantity.ToString("value", new Common.DataTypes.CustomFormatProvider());
        }
    }
}
