/*
 * Maps a legacy record onto a 2a9a entry in five steps: Annex II paragraph, item identity,
 * quantity, destination and export date. The quantity is read with the culture handed to the
 * constructor, and entries of other types are ignored.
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
    public class ModelAPLegacyEntry2a9aTransformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2a9aTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture)
            : base(dataTracker, culture)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            Entry2a9a entry2a9a = entry as Entry2a9a;
            if (entry2a9a != null)
            {
                TransformAnnexII(entry2a9a);
                TransformItemIdentity(entry2a9a);
                TransformQuantity(entry2a9a);
                TransformLocationOfIntendedUse(entry2a9a);
                TransformExportDate(entry2a9a);
            }
        }

        private void TransformAnnexII(Entry2a9a entry2a9a)
        {
            string annex2Para = dataTracker.FirstValueForKeys("AnnexII", "Annex II Paragraph");
            // The paragraph text passes through StripParenthesis before GetGroupedLookupValue
            // resolves it against the "Model AnnexII" lookup with the GroupID, Value, Description
            // and ModelAP arguments.
            entry2a9a.AnnexII = GetGroupedLookupValue(StripParenthesis(annex2Para), "Model AnnexII", "GroupID", "Value", "Description", "ModelAP");
        }

        private void TransformItemIdentity(Entry2a9a entry2a9a)
        {
            entry2a9a.ItemIdentity = dataTracker.FirstValueForKeys("ItemIdentity", "Identity of Specific Item(s)");    
        }

        private void TransformQuantity(Entry2a9a entry2a9a)
        {
            entry2a9a.Quantity = dataTracker.FirstPR3QuantityValueForKeys(culture, "Quantity", "Quantity (no. or wt.)");
        }

        private void TransformLocationOfIntendedUse(Entry2a9a entry2a9a)
        {
            // The legacy "Location of Intended Use" text is stored in
            // ExportDestinationOrganization as plain text, not as a location object, and the
            // assignment always overwrites the field.
            entry2a9a.ExportDestinationOrganization = dataTracker.FirstValueForKeys("UseLocation", "Location of Intended Use");
        }

        private void TransformExportDate(Entry2a9a entry2a9a)
        {
            DateTime? exportDate = dataTracker.FirstDateTimeValueForKeys("ExportDate", "Export Date");
            // ExportDate is set only when a date comes back, through the PartialDate cast;
            // otherwise the existing value stays.
            if (exportDate.HasValue)
            {
                entry2a9a.ExportDate = (PartialDate)exportDate.Value;
            }
        }
    }
}
