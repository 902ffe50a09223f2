/*
 * Fills a 2a(6)(c) import entry from legacy data. Execute checks the entry type, then runs six
 * independent steps. Location, quantity, intended use and import date are copied through the
 * shared tracker. Chemical composition and exporting state are taken only when the legacy value
 * matches a reference-table row. A matched value is marked Visited on its tracked item, while an
 * unmatched one leaves both the item and the entry's property unchanged.
 */
#region References
using System.Diagnostics;
using System.Globalization;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
#endregion

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    /// <summary>
    /// <c>ModelAP2a6cTransformer</c>
    /// </summary>
    /// <para>Purpose: stores conversion process for Protocol 2a(6)c legacy entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a6cTransformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2a6cTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture) : base(dataTracker, culture)
        {
        }

        public override void Execute(PR3Entry entry)
        {
            if (entry is Entry2a6c entry2a6c)
            {
                TransformLocation(entry2a6c);
                TransformChemicalComposition(entry2a6c);
                TransformQuantity(entry2a6c);
                TransformIntendedUse(entry2a6c);
                TransformExportingState(entry2a6c);
                TransformImportDate(entry2a6c);
            }
        }

        private void TransformLocation(Entry2a6c entry2a6c)
        {
            // This step is skipped when Locations is null; otherwise the tracker's location is
            // passed to AddIfNotNull and appended.
            if (entry2a6c.Locations != null)
            {
                entry2a6c.Locations.AddIfNotNull(dataTracker.FirstPR3LocationValueForKeys("Location", "Location"));
            }
        }

        private void TransformChemicalComposition(Entry2a6c entry2a6c)
        {
            LegacyDataItemTracked legacyDataItemTracker = dataTracker.ValueForKeys("ChemicalComposition", "Chemical Composition");
            if (legacyDataItemTracker != null)
            {
                // The composition must equal a Value in "Model ChemicalCompositions", and the
                // stored value is read back from the matched row.
                System.Data.DataRow chemicalComposition = LookupHelpers.GetRowByQuery("Model ChemicalCompositions", new System.Collections.Generic.Dictionary<string, object> { { "Value", legacyDataItemTracker.Value } }); ;
                if (chemicalComposition != null)
                {
                    entry2a6c.ChemicalComposition = chemicalComposition["Value"].ToString();
                    legacyDataItemTracker.Visited = true;
                }
            }
        }

        private void TransformQuantity(Entry2a6c entry2a6c)
        {
            // The quantity is read with the constructor's culture, and the legacy label gives the
            // unit as tonnes of U or Th element.
            entry2a6c.Quantity = dataTracker.FirstPR3QuantityValueForKeys(culture, "Quantity", "Quantity (tonnes of element: U or Th)");
        }

        private void TransformIntendedUse(Entry2a6c entry2a6c)
        {
            entry2a6c.IntendedUse = dataTracker.FirstValueForKeys("IntendedUse", "Intended Use");
        }

        private void TransformExportingState(Entry2a6c entry2a6c)
        {
            LegacyDataItemTracked legacyDataItemTracked = dataTracker.ValueForKeys("ExportingState", "Exporting State");
            if (legacyDataItemTracked != null)
            {
                // The legacy state is matched by Name against the "States" table, and both the
                // name and its TELTERACode are copied from that one row, so the pair set here
                // always comes from the same state.
                System.Data.DataRow state = Common.Lookups.LookupHelpers.GetRowByQuery("States", new System.Collections.Generic.Dictionary<string, object> { { "Name", legacyDataItemTracked.Value } });
                if (state != null)
                {
                    entry2a6c.ExportingState = state["Name"].ToString();
                    entry2a6c.ExportingStateCode = state["TELTERACode"].ToString();
                    legacyDataItemTracked.Visited = true;
                }
            }
        }

        private void TransformImportDate(Entry2a6c entry2a6c)
        {
            // The date comes through the tracker's date reader and is assigned unconditionally.
            entry2a6c.ImportDate = dataTracker.FirstDateTimeValueForKeys("ImportDate", "Import Date");

        }
    }
}
