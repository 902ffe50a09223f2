/*
 * Fills a waste-location entry from legacy data by asking the shared change tracker for each field
 * under its new-format key and its older labels. Execute checks the entry type, then runs nine
 * independent steps that each write one property: two free-text fields, an item count, four
 * quantities read with the constructor's culture, and the previous and new locations. No step
 * reads another's result, so their order does not matter, and none checks a reference table.
 */
#region References
using System.Diagnostics;
using System.Globalization;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
#endregion

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    /// <summary>
    /// <c>ModelAPLegacyEntry2a8LocationTransformer</c>
    /// </summary>
    /// <para>Purpose: store conversion process for Model AP 2a8Location Legacy entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a8LocationTransformer : LegacyEntryTransformer
    {
        /// <summary>
        /// The tracker and culture go to the base class, and every step reads them back from there
        /// as dataTracker and culture.
        /// </summary>
        public ModelAPLegacyEntry2a8LocationTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture) : base(dataTracker, culture)
        {
        }

        public override void Execute(PR3Entry entry)
        {
            // Any other entry type falls through unchanged, so handing this transformer the wrong
            // entry does nothing.
            if (entry is Entry2a8Location entry2a8Location)
            {
                TransformWasteType(entry2a8Location);
                TransformConditionedForm(entry2a8Location);
                TransformNumberOfItems(entry2a8Location);
                TransformQuantityPu(entry2a8Location);
                TransformQuantityHEU(entry2a8Location);
                TransformQuantityU233(entry2a8Location);
                TransformQuantityNpAm(entry2a8Location);
                TransformPreviousLocation(entry2a8Location);
                TransformNewLocation(entry2a8Location);
            }
        }

        
        private void TransformWasteType(Entry2a8Location entry2a8Location)
        {
            // The result is assigned unconditionally, so whatever the tracker yields when neither
            // key is present replaces the current value.
            entry2a8Location.WasteType = dataTracker.FirstValueForKeys("WasteType", "Waste Type Prior to Conditioning");
        }

        
        private void TransformConditionedForm(Entry2a8Location entry2a8Location)
        {
            // Three keys are tried, covering both the "Conditioned Form" and "Conditioning Form"
            // spellings of the legacy label.
            entry2a8Location.ConditionedForm = dataTracker.FirstValueForKeys("ConditionedForm", "Conditioned Form", "Conditioning Form");
        }

        
        private void TransformNumberOfItems(Entry2a8Location entry2a8Location)
        {
            // The count comes through the tracker's unsigned-integer reader rather than as text.
            entry2a8Location.NumberOfItems = dataTracker.FirstUIntValueForKeys("NumberItems", "Number of Items");
        }

        
        private void TransformQuantityPu(Entry2a8Location entry2a8Location)
        {
            // Every quantity read gets the same culture, so the number format expected in the
            // legacy text follows it.
            entry2a8Location.QuantityPu = dataTracker.FirstPR3QuantityValueForKeys(culture, "QuantityPu", "Quantity Pu");
        }

        
        private void TransformQuantityHEU(Entry2a8Location entry2a8Location)
        {
            entry2a8Location.QuantityHEU = dataTracker.FirstPR3QuantityValueForKeys(culture, "QuantityHEU", "Quantity HEU");
        }

        
        private void TransformQuantityU233(Entry2a8Location entry2a8Location)
        {
            entry2a8Location.QuantityU233 = dataTracker.FirstPR3QuantityValueForKeys(culture, "QuantityU233", "Quantity U-233");
        }

        private void TransformQuantityNpAm(Entry2a8Location entry2a8Location)
        {
            entry2a8Location.QuantityNpAm = dataTracker.FirstPR3QuantityValueForKeys(culture, "QuantityNpAm", "Quantity Np/Am");
        }

        private void TransformPreviousLocation(Entry2a8Location entry2a8Location)
        {
            // Previous and new locations are read by the same location reader under their own keys
            // and are assigned, not appended.
            entry2a8Location.PreviousLocation = dataTracker.FirstPR3LocationValueForKeys("PreviousLocation", "Previous Location");
        }

        
        private void TransformNewLocation(Entry2a8Location entry2a8Location)
        {
            entry2a8Location.NewLocation = dataTracker.FirstPR3LocationValueForKeys("NewLocation", "New Location");
        }
    }
}
