/*
 * Maps a legacy record onto a 2a1 entry in three steps: fuel-cycle stages, a location and the
 * general description. Stages come from one comma-separated legacy value, and each part is checked
 * against the "Model FuelCycleStages2a1" lookup. The tracked item is marked visited only when
 * every part matched. The location is added to Locations when the tracker yields one, the
 * description is copied as text, and entries of other types are ignored.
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
    public class ModelAPLegacyEntry2a1Transformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2a1Transformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            Entry2a1 entry2a1 = entry as Entry2a1;
            if (entry2a1 != null)
            {
                TransformFuelCycleStage(entry2a1);
                TransformLocation(entry2a1);
                TransformGeneralDescription(entry2a1);
            }
        }

        private void TransformFuelCycleStage(Entry2a1 entry2a1)
        {
            // A null FuelCycleStages collection skips the whole step and leaves the legacy item's
            // Visited flag untouched.
            if (entry2a1.FuelCycleStages != null)
            {
                LegacyDataItemTracked trackedValue = dataTracker.ValueForKeys("FuelCycleStage", "Fuel Cycle Stage");
                if (trackedValue != null)
                {
                    bool notAdded = false;
                    // For example, "A, B" splits into "A" and " B", which are trimmed to "A" and
                    // "B" before lookup. What gets added is the FuelCycleStage column of the
                    // matched row, not the raw text.
                    foreach (String fuelCycleStage in trackedValue.Value.Split(','))
                    {
                        String trimmedFuelCycleStage = fuelCycleStage.Trim();

                        var keys = new Dictionary<String, Object>();
                        keys["FuelCycleStage"] = trimmedFuelCycleStage;

                        var row = LookupHelpers.GetRowByQuery("Model FuelCycleStages2a1", keys);
                        if (row != null)
                        {
                            entry2a1.FuelCycleStages.Add(row["FuelCycleStage"].ToString());
                        }
                        else
                        {
                            notAdded = true;
                        }
                    }
                    // A single unmatched part keeps Visited false, even though the parts that did
                    // match have already been added.
                    trackedValue.Visited = !notAdded;
                }
            }
        }

        private void TransformLocation(Entry2a1 entry2a1)
        {
            if (entry2a1.Locations != null)
            {
                LegacyDataCollectionHelpers.AddIfNotNull(entry2a1.Locations, dataTracker.FirstPR3LocationValueForKeys("Location", "Location"));
            }
        }

        private void TransformGeneralDescription(Entry2a1 entry2a1)
        {
            entry2a1.Description = dataTracker.FirstValueForKeys("Description", "General Description");
        }
    }
}
