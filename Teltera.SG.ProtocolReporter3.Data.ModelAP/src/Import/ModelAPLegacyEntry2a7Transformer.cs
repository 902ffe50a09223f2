/*
 * Fills a 2a(7) source-material entry from legacy data. Execute checks the entry type and then
 * runs six steps that each write their own property, so their order has no effect. Location,
 * quantity and intended-use text are copied through the shared tracker. Exemption, material and
 * intended-use code must match a reference-table row before they are accepted. A coded step sets
 * Visited on the tracked item only when its value is accepted, so a blank or unmatched code leaves
 * both the item and the entry's property untouched.
 */
#region References
using System.Diagnostics;
using System.Globalization;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
#endregion

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    /// <summary>
    /// <c>ModelAP2a7Transformer</c>
    /// </summary>
    /// <para>Purpose: stores conversion process for Model AP 2a(7) legacy entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a7Transformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2a7Transformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture) : base(dataTracker, culture)
        {
        }

        public override void Execute(PR3Entry entry)
        {
            if (entry is Entry2a7 entry2a7)
            {
                TransformLocation(entry2a7);
                TransformExemption(entry2a7);
                TransformMaterial(entry2a7);
                TransformQuantity(entry2a7);
                TransformIntendedUseCode(entry2a7);                
                TransformIntendedUse(entry2a7);
            }
        }

        
        private void TransformLocation(Entry2a7 entry2a7)
        {            
            // A null Locations collection skips the step entirely; otherwise the tracker's
            // location goes through AddIfNotNull and is appended to any locations already there.
            if (entry2a7.Locations != null)
            {
                entry2a7.Locations.AddIfNotNull(dataTracker.FirstPR3LocationValueForKeys("Location", "Location"));
            }
        }

        
        private void TransformExemption(Entry2a7 entry2a7)
        {
            LegacyDataItemTracked legacyDataItemTracker = dataTracker.ValueForKeys("Exemption", "Exemption");
            // A null tracked item means neither key was found, and the exemption stays as it was.
            if (legacyDataItemTracker != null)
            {
                // Exemption codes have to be mapped individually
                switch (legacyDataItemTracker.Value)
                {
                    // An empty value is neither mapped nor marked visited.
                    case "":
                        break;
                    // The two article codes are rewritten to full names without consulting the
                    // table; for example "36(b)" becomes "Article 36b" and the item is marked
                    // visited.
                    case "36(b)":
                        {
                            entry2a7.Exemption = "Article 36b";
                            legacyDataItemTracker.Visited = true;
                            break;
                        }
                    case "37":
                        {
                            entry2a7.Exemption = "Article 37";
                            legacyDataItemTracker.Visited = true;
                            break;
                        }
                    default:
                        {
                            // Any other value must equal an Exemption column value in the "Model
                            // Exemptions" table, and the stored text is then copied from that row.
                            System.Data.DataRow exemptionRow = LookupHelpers.GetRowByQuery("Model Exemptions", new System.Collections.Generic.Dictionary<string, object> { { "Exemption", legacyDataItemTracker.Value } });
                            if (exemptionRow != null)
                            {
                                entry2a7.Exemption = exemptionRow["Exemption"].ToString();
                                legacyDataItemTracker.Visited = true;
                            }

                        }
                        break;
                }
            }
            
        }

        private void TransformMaterial(Entry2a7 entry2a7)
        {
            LegacyDataItemTracked legacyDataItemTracker = dataTracker.ValueForKeys("Material", "Material");
            if (legacyDataItemTracker != null)
            {
                // The material is accepted only if it equals a Code in "Model Materials"; the
                // assigned code is read back from the matched row.
                System.Data.DataRow materialRow = LookupHelpers.GetRowByQuery("Model Materials", new System.Collections.Generic.Dictionary<string, object> { { "Code", legacyDataItemTracker.Value } });
                if (materialRow != null)
                {
                    entry2a7.Material = materialRow["Code"].ToString();
                    legacyDataItemTracker.Visited = true;
                }
            }
        }
        
        private void TransformQuantity(Entry2a7 entry2a7)
        {
            // Weight is filled from three keys, two of which differ only in the case of "Element";
            // parsing uses the constructor's culture.
            entry2a7.Weight = dataTracker.FirstPR3QuantityValueForKeys(culture, "Quantity", "Quantity of element", "Quantity of Element");
        }

        private void TransformIntendedUseCode(Entry2a7 entry2a7)
        {
            LegacyDataItemTracked legacyDataItemTracker = dataTracker.ValueForKeys("IntendedUseCode", "Intended Use Code");
            if (legacyDataItemTracker != null)
            {
                // This follows the same pattern as the material step: the code must appear in the
                // Value column of "Model IntendedUseCodes-Exemptions".
                System.Data.DataRow intendedUseCodeRow = LookupHelpers.GetRowByQuery("Model IntendedUseCodes-Exemptions", new System.Collections.Generic.Dictionary<string, object> { { "Value", legacyDataItemTracker.Value } });
                if (intendedUseCodeRow != null)
                {
                    entry2a7.IntendedUseCode = intendedUseCodeRow["Value"].ToString();
                    legacyDataItemTracker.Visited = true;
                }
            }
        }

        private void TransformIntendedUse(Entry2a7 entry2a7)
        {
            // Free text is copied without a table check, unlike the code above.
            entry2a7.IntendedUse = dataTracker.FirstValueForKeys("IntendedUse", "Intended Use");
        }
    }               
}
