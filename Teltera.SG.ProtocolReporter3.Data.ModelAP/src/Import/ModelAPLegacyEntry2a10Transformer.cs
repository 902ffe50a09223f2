/*
 * Maps a legacy record onto a 2a10 entry in two steps. Fuel-cycle stages are checked against the
 * "Model FuelCycleStages2a10" lookup, and then the plan type and description are derived from two
 * legacy plan texts. Stages follow the comma-split, trim and look-up pattern, and the tracked item
 * is marked visited only when every stage matched.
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
    public class ModelAPLegacyEntry2a10Transformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2a10Transformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            Entry2a10 entry2a10 = entry as Entry2a10;
            if (entry2a10 != null)
            {
                TransformFuelCycleStage(entry2a10);
                TransformPlans(entry2a10);
            }
        }

        private void TransformFuelCycleStage(Entry2a10 entry2a10)
        {
            if (entry2a10.FuelCycleStages != null)
            {
                LegacyDataItemTracked trackedValue = dataTracker.ValueForKeys("FuelCycleStage", "Fuel Cycle Stage");
                if (trackedValue != null)
                {
                    bool notAdded = false;
                    // Each trimmed part is stored as the lookup row's FuelCycleStage value. An
                    // unmatched part is dropped and remembered, so Visited ends up false.
                    foreach (String fuelCycleStage in trackedValue.Value.Split(','))
                    {
                        String trimmedFuelCycleStage = fuelCycleStage.Trim();

                        var keys = new Dictionary<String, Object>();
                        keys["FuelCycleStage"] = trimmedFuelCycleStage;

                        var row = LookupHelpers.GetRowByQuery("Model FuelCycleStages2a10", keys);
                        if (row != null)
                        {
                            entry2a10.FuelCycleStages.Add(row["FuelCycleStage"].ToString());
                        }
                        else
                        {
                            notAdded = true;
                        }
                    }
                    trackedValue.Visited = !notAdded;
                }
            }
        }

        private void TransformPlans(Entry2a10 entry2a10)
        {
            string developmentPlans = dataTracker.FirstValueForKeys("DevelopmentPlans", "General Plans for Development of the Nuclear Fuel Cycle");
            // Research plans can be read under either of two legacy key variants, both passed to
            // one FirstValueForKeys call.
            string researchPlans = dataTracker.FirstValueForKeys("ResearchPlans", "General Plans for Nuclear Fuel Cycle-related Recearch and Development", "General Plans for Nuclear Fuel Cycle-related Research and Development Activities");
            // Development text decides the type. With both texts, PlanType is "Development" and
            // the description combines them, e.g. "D" and "R" give "Infrastructure Development
            // Plans:", "D", a blank line, "R&D Plans:" and "R" on separate lines. Development text
            // alone is copied as it is.
            if (!String.IsNullOrEmpty(developmentPlans))
            {
                entry2a10.PlanType = "Development";
                if (!String.IsNullOrEmpty(researchPlans))
                {
                    entry2a10.PlanDescription = String.Format("Infrastructure Development Plans:{0}{1}{0}{0}R&D Plans:{0}{2}", Environment.NewLine, developmentPlans, researchPlans);
                }
                else
                {
                    entry2a10.PlanDescription = developmentPlans;
                }
            }
            else
            {
                // Research text alone gives PlanType "R&D". With neither text, PlanType and
                // PlanDescription keep their earlier values.
                if (!String.IsNullOrEmpty(researchPlans))
                {
                    entry2a10.PlanType = "R&D";
                    entry2a10.PlanDescription = researchPlans;
                }
            }
        }
    }
}
