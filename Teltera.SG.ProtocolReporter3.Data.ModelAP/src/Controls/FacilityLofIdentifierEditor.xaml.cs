/*
 * Edits a FacilityLofIdentifier value that holds either a facility code or a chain of LOF, MBA,
 * KMP and LOCID codes. Checking either radio clears the other side's codes into a set of _previous
 * fields, so they can be restored on switching back. Each lower combo box is filtered to active
 * rows that match the codes chosen above it. Losing focus on a higher box clears or restores the
 * codes below it and makes the lower boxes reapply their filters. Every selection change pushes
 * the combo text to its binding source and tells the base class the value changed.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls
{
    /// <summary>
    /// Interaction logic for FacilityLofIdentifierEditor.xaml
    /// </summary>
    public partial class FacilityLofIdentifierEditor : SubfieldEditorBase
    {
        /// <summary>
        /// Typed view of the base Value, filled lazily by CastValue. Once set, it is kept even if
        /// Value later changes.
        /// </summary>
        private FacilityLofIdentifier _facilityLofIdentifier;

        /// <summary>
        /// Saved codes from the side not in use, restored when the user switches back or refills a
        /// cleared parent code.
        /// </summary>
        private string _previousFacilityCode;
        private string _previousLofCode;
        private string _previousMbaCode;
        private string _previousKmpCode;
        private string _previousLocID;

        /// <summary>
        /// Runs on Loaded. It seeds the saved codes from the current value, then checks the radio
        /// that matches what is filled; an MBACode alone is enough to count as the LOF side.
        /// </summary>
        private void InitializeValues()
        {
            FacilityLofIdentifier facilityLofIdentifier = this.Value as FacilityLofIdentifier;
            // Initialize previous values
            if (facilityLofIdentifier is not null)
            {
                _previousFacilityCode = facilityLofIdentifier.FacilityCode;
                _previousLofCode = facilityLofIdentifier.LOFCode;
                _previousKmpCode = facilityLofIdentifier.KMPCode;
                _previousMbaCode = facilityLofIdentifier.MBACode;
                _previousLocID = facilityLofIdentifier.LOCID;
            }

            // Setting IsChecked to true raises the Checked handlers, which swap codes using the
            // values just seeded. If both sides are filled, the radios' shared parent makes the later
            // LOF check uncheck Facility, so the LOF handler then saves and clears the facility
            // code. If neither side is filled, both radios stay false and no handler runs.
            this.FacilityRadio.IsChecked = facilityLofIdentifier is not null && !string.IsNullOrWhiteSpace(facilityLofIdentifier.FacilityCode);
            this.LofRadio.IsChecked = facilityLofIdentifier is not null && (!string.IsNullOrWhiteSpace(facilityLofIdentifier.LOFCode) || !string.IsNullOrWhiteSpace(facilityLofIdentifier.MBACode));

            // Reapplies the lower filters so their lists match the loaded codes.
            if (this.LofRadio.IsChecked.HasValue)
            {
                if (this.LofRadio.IsChecked.Value)
                {
                    MBACodeField.FilterFunctionChanged();
                    KMPCodeField.FilterFunctionChanged();
                    LOCIDField.FilterFunctionChanged();
                }
            }
        }

        public FacilityLofIdentifierEditor()
        {
            InitializeComponent();
            FacilityCodeField.FilterFunction = FacilityCodeField_FilterFunction;
            LOFCodeField.FilterFunction = LOFCodeField_FilterFunction;
            MBACodeField.FilterFunction = MBACodeField_FilterFunction;
            KMPCodeField.FilterFunction = KMPCodeField_FilterFunction;
            LOCIDField.FilterFunction = LOCIDField_FilterFunction;
        }

        private void FacilityLofIdentifierEditor_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeValues();
        }

        public override IInputElement GetInitialFocus()
        {
            return this.FacilityRadio;
        }

        /// <summary>
        /// Returns early when the value is already cached or Value is null. If Value is not a
        /// FacilityLofIdentifier, the cache stays null and every caller returns early.
        /// </summary>
        private void CastValue()
        {
            if (_facilityLofIdentifier is not null || this.Value is null)
            {
                return;
            }

            _facilityLofIdentifier = this.Value as FacilityLofIdentifier;
        }

        /// <summary>
        /// Example: the LOF side holds L1/M1/K1/X1 and facility F1 is saved. Checking Facility sets
        /// F1, saves L1/M1/K1/X1 and nulls them.
        /// </summary>
        private void FacilityRadio_Checked(object sender, RoutedEventArgs e)
        {
            CastValue();

            if (_facilityLofIdentifier is null)
            {
                return;
            }

            _facilityLofIdentifier.FacilityCode = _previousFacilityCode;

            _previousLofCode = _facilityLofIdentifier.LOFCode;
            _previousMbaCode = _facilityLofIdentifier.MBACode;
            _previousKmpCode = _facilityLofIdentifier.KMPCode;
            _previousLocID = _facilityLofIdentifier.LOCID;

            _facilityLofIdentifier.LOFCode = null;
            _facilityLofIdentifier.MBACode = null;
            _facilityLofIdentifier.KMPCode = null;
            _facilityLofIdentifier.LOCID = null;
        }

        /// <summary>
        /// Mirror of FacilityRadio_Checked. The lower filters are reapplied because the LOF and MBA
        /// codes they compare against have just changed.
        /// </summary>
        private void LofRadio_Checked(object sender, RoutedEventArgs e)
        {
            CastValue();

            if (_facilityLofIdentifier is null)
            {
                return;
            }

            _previousFacilityCode = _facilityLofIdentifier.FacilityCode;

            _facilityLofIdentifier.FacilityCode = null;
            _facilityLofIdentifier.LOFCode = _previousLofCode;
            _facilityLofIdentifier.MBACode = _previousMbaCode;
            _facilityLofIdentifier.KMPCode = _previousKmpCode;
            _facilityLofIdentifier.LOCID = _previousLocID;

            MBACodeField.FilterFunctionChanged();
            KMPCodeField.FilterFunctionChanged();
            LOCIDField.FilterFunctionChanged();
        }

        /// <summary>
        /// Null, empty and whitespace count as equal on both sides, so a row with no LOFCode
        /// matches a value with none; otherwise the match must be exact and case-sensitive. A table
        /// without the column behaves as a row with a blank code. Callers check
        /// _facilityLofIdentifier for null before calling.
        /// </summary>
        private bool CompareLOFCode(DataRow dr)
        {
            string dataRowLOFCode = dr.Table.Columns.Contains("LOFCode") ? dr["LOFCode"] as string : null;
            return (string.IsNullOrWhiteSpace(dataRowLOFCode) && string.IsNullOrWhiteSpace(this._facilityLofIdentifier.LOFCode)) || dataRowLOFCode == this._facilityLofIdentifier.LOFCode;
        }

        /// <summary>
        /// Top-level lists filter only on Active. A missing column or a non-bool value such as
        /// DBNull hides the row.
        /// </summary>
        private bool LOFCodeField_FilterFunction(DataRow dr)
        {
            CastValue();

            return _facilityLofIdentifier is not null &&
                dr.Table.Columns.Contains("Active") && dr["Active"] is bool @bool && @bool;
        }

        private bool FacilityCodeField_FilterFunction(DataRow dr)
        {
            CastValue();

            return _facilityLofIdentifier is not null &&
                dr.Table.Columns.Contains("Active") && dr["Active"] is bool @bool && @bool;
        }

        private bool MBACodeField_FilterFunction(DataRow dr)
        {
            CastValue();
            return _facilityLofIdentifier is not null &&
                CompareLOFCode(dr) &&
                dr.Table.Columns.Contains("Active") && dr["Active"] is bool @bool && @bool;
        }

        /// <summary>
        /// Example: with LOF L1 and MBA M1, an active row L1/M1 is shown, while L1/M2 or an
        /// inactive row is hidden. A null MBACode matches only rows whose MBACode is DBNull or
        /// null.
        /// </summary>
        private bool KMPCodeField_FilterFunction(DataRow dr)
        {
            CastValue();
            return _facilityLofIdentifier is not null &&
                CompareLOFCode(dr) &&
                dr.Table.Columns.Contains("MBACode") && (dr["MBACode"] as string) == _facilityLofIdentifier.MBACode &&
                dr.Table.Columns.Contains("Active") && dr["Active"] is bool @bool && @bool;
        }

        /// <summary>
        /// Adds the KMPCode level to the KMP rule, so each list narrows by every code above it.
        /// </summary>
        private bool LOCIDField_FilterFunction(DataRow dr)
        {
            CastValue();
            return _facilityLofIdentifier is not null &&
                CompareLOFCode(dr) &&
                dr.Table.Columns.Contains("MBACode") && (dr["MBACode"] as string) == _facilityLofIdentifier.MBACode &&
                dr.Table.Columns.Contains("KMPCode") && (dr["KMPCode"] as string) == _facilityLofIdentifier.KMPCode &&
                dr.Table.Columns.Contains("Active") && dr["Active"] is bool @bool && @bool;
        }

        /// <summary>
        /// The lower filters read the current codes, so they are reapplied after the LOF code may
        /// have changed.
        /// </summary>
        private void LOFCodeField_LostFocus(object sender, RoutedEventArgs e)
        {
            CastValue();

            if (_facilityLofIdentifier is null)
            {
                return;
            }

            this.MBACodeField.FilterFunctionChanged();
            this.KMPCodeField.FilterFunctionChanged();
            this.LOCIDField.FilterFunctionChanged();
        }

        private void MBACodeField_LostFocus(object sender, RoutedEventArgs e)
        {
            CastValue();

            if (_facilityLofIdentifier is null)
            {
                return;
            }

            // Clearing MBA also saves and clears KMP and LOCID. Setting MBA refills only those
            // fields that are empty, using the saved codes.
            if (string.IsNullOrWhiteSpace(_facilityLofIdentifier.MBACode))
            {
                _previousKmpCode = _facilityLofIdentifier.KMPCode;
                _previousLocID = _facilityLofIdentifier.LOCID;
                _facilityLofIdentifier.KMPCode = null;
                _facilityLofIdentifier.LOCID = null;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(_facilityLofIdentifier.KMPCode))
                {
                    _facilityLofIdentifier.KMPCode = _previousKmpCode;
                }

                if (string.IsNullOrWhiteSpace(_facilityLofIdentifier.LOCID))
                {
                    _facilityLofIdentifier.LOCID = _previousLocID;
                }
            }

            this.KMPCodeField.FilterFunctionChanged();
            this.LOCIDField.FilterFunctionChanged();
        }

        private void KMPCodeField_LostFocus(object sender, RoutedEventArgs e)
        {
            CastValue();

            if (_facilityLofIdentifier is null)
            {
                return;
            }

            // Same pattern one level down: a blank KMP saves and clears LOCID, and a filled KMP
            // refills an empty LOCID.
            if (string.IsNullOrWhiteSpace(_facilityLofIdentifier.KMPCode))
            {
                _previousLocID = _facilityLofIdentifier.LOCID;
                _facilityLofIdentifier.LOCID = null;
            }
            else if (string.IsNullOrWhiteSpace(_facilityLofIdentifier.LOCID))
            {
                _facilityLofIdentifier.LOCID = _previousLocID;
            }

            this.LOCIDField.FilterFunctionChanged();
        }

        public override bool IsValueEmpty()
        {
            FacilityLofIdentifier fli = this.Value as FacilityLofIdentifier;
#pragma warning disable S4158 // Empty collections should not be accessed or iterated
            // Counts as empty when there is no value or when the rules class reports the value as
            // empty.
            return fli is null || FacilityLofIdentifierValidationRules.IsEmpty(fli);
#pragma warning restore S4158 // Empty collections should not be accessed or iterated
        }

        private void ComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as LookupComboBox;
            if (comboBox is null)
            {
                return;
            }

            // SetCurrentValue changes Text without replacing its binding, and UpdateSource pushes
            // the text to the bound property at once instead of waiting for the binding's own
            // trigger.
            comboBox.SetCurrentValue(LookupComboBox.TextProperty, comboBox.SelectedValue as string);
            comboBox.GetBindingExpression(LookupComboBox.TextProperty).UpdateSource();
            OnTriggerValueUpdated();
        }
    }
}
