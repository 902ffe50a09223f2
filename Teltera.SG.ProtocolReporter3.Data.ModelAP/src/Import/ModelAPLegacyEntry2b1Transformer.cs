/*
 * Maps a legacy record onto a 2b1 entry by filling fuel-cycle stages, then Locations, then
 * Description. The stage step splits the "Fuel Cycle Stage" value on commas and looks each trimmed
 * part up in "Model FuelCycleStages2b1". It adds the matching row's value and marks the tracked
 * item visited only when no part was rejected. Entries of any other type pass through unchanged.
 */
using System;
using System.Collections.Generic;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyEntry2b1Transformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2b1Transformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            Entry2b1 entry2b1 = entry as Entry2b1;
            if (entry2b1 != null)
            {
                TransformFuelCycleStage(entry2b1);
                TransformLocation(entry2b1);
                TransformGeneralDescription(entry2b1);
            }
        }

        private void TransformFuelCycleStage(Entry2b1 entry2b1)
        {
            if (entry2b1.FuelCycleStages != null)
            {
                LegacyDataItemTracked trackedValue = dataTracker.ValueForKeys("FuelCycleStage", "Fuel Cycle Stage");
                if (trackedValue != null)
                {
                    bool notAdded = false;
                    // For example, "X,Y" runs two lookups, "X" then "Y". Each match contributes
                    // the row's FuelCycleStage column, so the stored spelling comes from the
                    // lookup table.
                    foreach (String fuelCycleStage in trackedValue.Value.Split(','))
                    {
                        String trimmedFuelCycleStage = fuelCycleStage.Trim();

                        var keys = new Dictionary<String, Object>();
                        keys["FuelCycleStage"] = trimmedFuelCycleStage;

                        var row = LookupHelpers.GetRowByQuery("Model FuelCycleStages2b1", keys);
                        if (row != null)
                        {
                            entry2b1.FuelCycleStages.Add(row["FuelCycleStage"].ToString());
                        }
                        else
                        {
                            notAdded = true;
                        }
                    }
                    // Any rejected part leaves Visited false, while the accepted parts stay in the
                    // collection.
                    trackedValue.Visited = !notAdded;
                }
            }
        }

        private void TransformLocation(Entry2b1 entry2b1)
        {
            if (entry2b1.Locations != null)
            {
                // The location is appended only when the tracker returns one and the Locations
                // collection exists.
                LegacyDataCollectionHelpers.AddIfNotNull(entry2b1.Locations, dataTracker.FirstPR3LocationValueForKeys("Location", "Location"));
            }
        }

        private void TransformGeneralDescription(Entry2b1 entry2b1)
        {
            entry2b1.Description = dataTracker.FirstValueForKeys("Description", "General Description");
        }
    }
}
