/*
 * Maps a legacy record onto a 2a9b entry in separate steps for the Annex II paragraph, item
 * identity, quantity, location of intended use and import date. The culture passed to the
 * constructor goes to the base class and is used when reading the quantity. Entries of other types
 * are skipped.
 */
using System;
using System.Globalization;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyEntry2a9bTransformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2a9bTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture)
            : base(dataTracker, culture)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            Entry2a9b entry2a9b = entry as Entry2a9b;
            if (entry2a9b != null)
            {
                TransformAnnexII(entry2a9b);
                TransformItemIdentity(entry2a9b);
                TransformQuantity(entry2a9b);
                TransformLocationOfIntendedUse(entry2a9b);
                TransformImportDate(entry2a9b);
            }
        }

        private void TransformAnnexII(Entry2a9b entry2a9b)
        {
            string annex2Para = dataTracker.FirstValueForKeys("AnnexII", "Annex II Paragraph");
            // The raw paragraph text goes through StripParenthesis. GetGroupedLookupValue then
            // resolves it against "Model AnnexII" with the arguments GroupID, Value, Description
            // and ModelAP.
            entry2a9b.AnnexII = GetGroupedLookupValue(StripParenthesis(annex2Para), "Model AnnexII", "GroupID", "Value", "Description", "ModelAP");
        }

        private void TransformItemIdentity(Entry2a9b entry2a9b)
        {
            entry2a9b.ItemIdentity = dataTracker.FirstValueForKeys("ItemIdentity", "Identity of Specific Item(s)");    

        }

        private void TransformQuantity(Entry2a9b entry2a9b)
        {
            entry2a9b.Quantity = dataTracker.FirstPR3QuantityValueForKeys(culture, "Quantity", "Quantity (no. or wt.)");
        }

        private void TransformLocationOfIntendedUse(Entry2a9b entry2a9b)
        {
            if (entry2a9b.LocationsOfIntendedUse != null)
            {
                // The location is appended to LocationsOfIntendedUse, and a null collection skips
                // the step.
                LegacyDataCollectionHelpers.AddIfNotNull(entry2a9b.LocationsOfIntendedUse, dataTracker.FirstPR3LocationValueForKeys("UseLocation", "Location of Intended Use"));
            }
        }

        private void TransformImportDate(Entry2a9b entry2a9b)
        {
            DateTime? importDate = dataTracker.FirstDateTimeValueForKeys("ImportDate", "Import Date");
            // When no date comes back, ImportDate keeps its value; otherwise the DateTime is
            // converted with the PartialDate cast.
            if (importDate.HasValue)
            {
                entry2a9b.ImportDate = (PartialDate)importDate.Value;
            }
        }
    }
}
