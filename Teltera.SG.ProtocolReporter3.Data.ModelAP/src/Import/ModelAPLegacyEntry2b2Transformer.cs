/*
 * Fills a 2b2 entry from a legacy record with three things: the location, the activity description
 * and the organisation that carried the work out. Each step reads one tracked key through
 * dataTracker, and entries of other types are ignored.
 */
using System;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyEntry2b2Transformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2b2Transformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            Entry2b2 entry2b2 = entry as Entry2b2;
            if (entry2b2 != null)
            {
                TransformLocation(entry2b2);
                TransformGeneralDescription(entry2b2);
                TransformCarriedOutBy(entry2b2);
            }
        }

        private void TransformLocation(Entry2b2 entry2b2)
        {
            PR3Location itemValue = dataTracker.FirstPR3LocationValueForKeys("Location", "Location");
            // Location here is a single value rather than a list, and a null result keeps whatever
            // location the entry already had.
            if (itemValue != null)
            {
                entry2b2.Location = itemValue;
            }
        }

        private void TransformGeneralDescription(Entry2b2 entry2b2)
        {
            entry2b2.DescriptionOfActivities = dataTracker.FirstValueForKeys("Description", "General Description");
        }

        private void TransformCarriedOutBy(Entry2b2 entry2b2)
        {
            String carriedBy = dataTracker.FirstValueForKeys("CarriedBy", "Carried out by");
            // Blank or whitespace text adds nothing, and a null CarriedOutBy list is not created
            // here. Each legacy record yields at most one OrganizationInvolvement, which holds
            // only the organisation name.
            if (!String.IsNullOrWhiteSpace(carriedBy) && entry2b2.CarriedOutBy != null)
            {
                entry2b2.CarriedOutBy.Add(new OrganizationInvolvement
                {
                    Organization = carriedBy,
                });
            }
        }

    }
}
