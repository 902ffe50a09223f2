/*
 * Fills a 2a(6)(b) export entry from legacy data. Execute checks the entry type and then runs five
 * independent steps. Destination, quantity and export date are copied through the shared tracker.
 * Interim destinations are split out of one text value. Chemical composition is taken only when it
 * matches the reference table, and it is then marked Visited.
 */
#region References
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
#endregion

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    /// <summary>
    /// <c>ModelAP2a6bTransformer</c>
    /// </summary>
    /// <para>Purpose: stores conversion process for Model AP 2a(6)b legacy entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a6bTransformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2a6bTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture) : base(dataTracker, culture)
        {
        }

        public override void Execute(PR3Entry entry)
        {
            if (entry is Entry2a6b entry2a6b)
            {
                TransformDestination(entry2a6b);
                TransformIntrerimDestinations(entry2a6b);
                TransformChemicalComposition(entry2a6b);
                TransformQuantity(entry2a6b);
                TransformExportDate(entry2a6b);
            }
        }

        private void TransformDestination(Entry2a6b entry2a6b)
        {
            // The destination is copied as plain text and is not checked against a table.
            entry2a6b.Destination = dataTracker.FirstValueForKeys("Destination", "Destination");
        }

        private void TransformIntrerimDestinations(Entry2a6b entry2a6b)
        {
            string interimDestinations = dataTracker.FirstValueForKeys("Interim", "Interim Destination(s)");
            // Nothing is added when the legacy text is blank or the entry has no
            // InterimDestinations collection.
            if (!string.IsNullOrWhiteSpace(interimDestinations) && entry2a6b.InterimDestinations != null)
            {
                // Commas and the platform newline both act as separators, and empty pieces are
                // dropped; for example "Alpha, Beta" yields "Alpha" and " Beta", which the trim
                // below turns into "Beta".
                string[] interimDestinationQuery = interimDestinations.Split(new[] { ",", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                if (interimDestinationQuery.Count() > 0)
                {
                    foreach (string query in interimDestinationQuery)
                    {
                        // Each trimmed piece becomes a LookupValue through its explicit conversion
                        // and is appended after any destinations already present, with no table
                        // check here.
                        entry2a6b.InterimDestinations.Add((LookupValue)query.Trim());

                    }
                }
            }
        }

        private void TransformChemicalComposition(Entry2a6b entry2a6b)
        {
            LegacyDataItemTracked legacyDataItemTracker = dataTracker.ValueForKeys("ChemicalComposition", "Chemical Composition");
            if (legacyDataItemTracker != null)
            {
                // The composition is accepted only if it equals a Value in "Model
                // ChemicalCompositions".
                System.Data.DataRow chemicalComposition = LookupHelpers.GetRowByQuery("Model ChemicalCompositions", new System.Collections.Generic.Dictionary<string, object>{{"Value",legacyDataItemTracker.Value}});
                if (chemicalComposition != null)
                {
                    entry2a6b.ChemicalComposition = chemicalComposition["Value"].ToString();
                    legacyDataItemTracker.Visited = true;
                }
            }
        }

        private void TransformQuantity(Entry2a6b entry2a6b)
        {
            // The quantity is parsed with the constructor's culture.
            entry2a6b.Quantity = dataTracker.FirstPR3QuantityValueForKeys(culture, "Quantity", "Quantity (tonnes of element: U or Th)");
        }

        private void TransformExportDate(Entry2a6b entry2a6b)
        {
            entry2a6b.ExportDate = dataTracker.FirstDateTimeValueForKeys("ExportDate", "Export Date");

        }
    }
}
