/*
 * Fills a 2a(6)(a) source-material entry from legacy data. Execute checks the entry type, then
 * runs five independent steps that write separate properties. Location, quantity and intended-use
 * text go through the shared tracker. Chemical composition and intended-use code must each match a
 * reference-table row. A matched code is copied from its row and its tracked item is marked
 * Visited, while a missing key or unmatched value leaves the property as it was.
 */
#region References
using System.Diagnostics;
using System.Globalization;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP;
#endregion

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    /// <summary>
    /// <c>ModelAP2a6aTransformer</c>
    /// </summary>
    /// <para>Purpose: stores conversion process for Protocol 2a(6)a legacy entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a6aTransformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2a6aTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture) : base(dataTracker, culture)
        {
        }

        public override void Execute(PR3Entry entry)
        {
            if (entry is Entry2a6a entry2a6a)
            {
                TransformLocation(entry2a6a);
                TransformChemicalComposition(entry2a6a);
                TransformQuantity(entry2a6a);
                TransformIntendedUseCode(entry2a6a);
                TransformIntendedUse(entry2a6a);
                
            }
        }

        private void TransformLocation(Entry2a6a entry2a6a)
        {
            // With no Locations collection the location is dropped; otherwise it is appended via
            // AddIfNotNull.
            if (entry2a6a.Locations != null)
            {
                entry2a6a.Locations.AddIfNotNull(dataTracker.FirstPR3LocationValueForKeys("Location", "Location"));
            }
        }

        private void TransformChemicalComposition(Entry2a6a entry2a6a)
        {
            LegacyDataItemTracked legacyDataItemTracker = dataTracker.ValueForKeys("ChemicalComposition", "Chemical Composition");
            if (legacyDataItemTracker != null)
            {
                // The lookup runs against the Value column of "Model ChemicalCompositions", and
                // nothing is written when no row matches.
                System.Data.DataRow chemicalComposition = Common.Lookups.LookupHelpers.GetRowByQuery("Model ChemicalCompositions", new System.Collections.Generic.Dictionary<string, object> { { "Value", legacyDataItemTracker.Value } });
                if (chemicalComposition != null)
                {
                    entry2a6a.ChemicalComposition = chemicalComposition["Value"].ToString();
                    legacyDataItemTracker.Visited = true;
                }
            }
        }

        private void TransformQuantity(Entry2a6a entry2a6a)
        {
            // The quantity is parsed with the constructor's culture from either key.
            entry2a6a.Quantity = dataTracker.FirstPR3QuantityValueForKeys(culture, "Quantity", "Quantity (tonnes of element: U or Th)");
        }

        private void TransformIntendedUseCode(Entry2a6a entry2a6a)
        {
            LegacyDataItemTracked legacyDataItemTracker = dataTracker.ValueForKeys("IntendedUseCode", "Intended Use Code");
            if (legacyDataItemTracker != null)
            {
                // The code is checked against the Value column of "Model IntendedUseCodes" before
                // it is stored.
                System.Data.DataRow intendedUseCodeRow = LookupHelpers.GetRowByQuery("Model IntendedUseCodes", new System.Collections.Generic.Dictionary<string, object> { { "Value", legacyDataItemTracker.Value } });
                if (intendedUseCodeRow != null)
                {
                    entry2a6a.IntendedUseCode = intendedUseCodeRow["Value"].ToString();
                    legacyDataItemTracker.Visited = true;
                }
            }
        }

        private void TransformIntendedUse(Entry2a6a entry2a6a)
        {
            // The description is assigned unconditionally, with no table check.
            entry2a6a.IntendedUse = dataTracker.FirstValueForKeys("IntendedUse", "Intended Use");
        }
    }
}
