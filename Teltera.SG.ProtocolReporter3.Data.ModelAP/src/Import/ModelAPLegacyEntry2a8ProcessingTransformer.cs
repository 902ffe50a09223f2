/*
 * Maps a legacy processing record onto an Entry2a8Processing by running eleven steps in a fixed
 * order. Each step reads its own keys and writes its own field. Together they cover text fields,
 * an unsigned item count, four material quantities, two locations, a date range and the purpose.
 * Quantities are read with the culture handed to the constructor, and entries of other types pass
 * through unchanged.
 */
using System;
using System.Globalization;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyEntry2a8ProcessingTransformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2a8ProcessingTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture)
            : base(dataTracker, culture)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            Entry2a8Processing entry2a8Processing = entry as Entry2a8Processing;
            if (entry2a8Processing != null)
            {
                TransformWasteType(entry2a8Processing);
                TransformConditionedForm(entry2a8Processing);
                TransformNumberOfItems(entry2a8Processing);
                TransformQuantityPu(entry2a8Processing);
                TransformQuantityHEU(entry2a8Processing);
                TransformQuantityU233(entry2a8Processing);
                TransformQuantityNpAm(entry2a8Processing);
                TransformLocation(entry2a8Processing);
                TransformProcessingLocation(entry2a8Processing);
                TransformProcessingDates(entry2a8Processing);
                TransformProcessingPurpose(entry2a8Processing);
            }
        }

        private void TransformWasteType(Entry2a8Processing entry2a8Processing)
        {
            entry2a8Processing.WasteType = dataTracker.FirstValueForKeys("WasteType", "Waste Type Prior to Conditioning");
        }

        private void TransformConditionedForm(Entry2a8Processing entry2a8Processing)
        {
            // The conditioned form is read under either "Conditioned Form" or "Conditioning Form",
            // both handed to one FirstValueForKeys call.
            entry2a8Processing.ConditionedForm = dataTracker.FirstValueForKeys("ConditionedForm", "Conditioned Form", "Conditioning Form");
        }

        private void TransformNumberOfItems(Entry2a8Processing entry2a8Processing)
        {
            // The count is read as an unsigned integer through FirstUIntValueForKeys rather than
            // as text.
            entry2a8Processing.NumberOfItems = dataTracker.FirstUIntValueForKeys("NumberItems", "Number of Items");
        }

        private void TransformQuantityPu(Entry2a8Processing entry2a8Processing)
        {
            // Each of the four quantities, Pu, HEU, U-233 and Np/Am, has its own legacy key, and
            // all four are read under the same culture.
            entry2a8Processing.QuantityPu = dataTracker.FirstPR3QuantityValueForKeys(culture, "QuantityPu", "Quantity Pu");
        }

        private void TransformQuantityHEU(Entry2a8Processing entry2a8Processing)
        {
            entry2a8Processing.QuantityHEU = dataTracker.FirstPR3QuantityValueForKeys(culture, "QuantityHEU", "Quantity HEU");
        }

        private void TransformQuantityU233(Entry2a8Processing entry2a8Processing)
        {
            entry2a8Processing.QuantityU233 = dataTracker.FirstPR3QuantityValueForKeys(culture, "QuantityU233", "Quantity U-233");
        }

        private void TransformQuantityNpAm(Entry2a8Processing entry2a8Processing)
        {
            entry2a8Processing.QuantityNpAm = dataTracker.FirstPR3QuantityValueForKeys(culture, "QuantityNpAm", "Quantity Np/Am");
        }

        private void TransformLocation(Entry2a8Processing entry2a8Processing)
        {
            // The storage location is appended to the Locations list, and the step is skipped when
            // the list is null. The processing location below instead replaces a single property.
            if (entry2a8Processing.Locations != null)
            {
                LegacyDataCollectionHelpers.AddIfNotNull(entry2a8Processing.Locations, dataTracker.FirstPR3LocationValueForKeys("Location", "Location"));
            }
        }

        private void TransformProcessingLocation(Entry2a8Processing entry2a8Processing)
        {
            // Assigned directly, so an absent key overwrites ProcessingLocation with whatever the
            // tracker returns.
            entry2a8Processing.ProcessingLocation = dataTracker.FirstPR3LocationValueForKeys("ProcessingLocation", "Processing Location");
        }

        private void TransformProcessingDates(Entry2a8Processing entry2a8Processing)
        {
            DateTime? startDate, endDate;
            // One legacy "Processing Dates" value supplies both ends. Start and end are written
            // only when the call returns true, and then they are written together; either may
            // still be null as a DateTime?.
            if (dataTracker.FirstDateRangeValuesForKeys(out startDate, out endDate, "ProcessingDates", "Processing Dates"))
            {
                entry2a8Processing.StartDate = startDate;
                entry2a8Processing.EndDate = endDate;
            }
        }

        private void TransformProcessingPurpose(Entry2a8Processing entry2a8Processing)
        {
            entry2a8Processing.ProcessingPurpose = dataTracker.FirstValueForKeys("ProcessingPurpose", "Processing Purpose");
        }
    }
}
