/*
 * Fills a state-total mining entry from legacy data in two independent steps. The operation must
 * match a row of the state total operations table; it is then copied from that row and its
 * tracked item is marked Visited. The production figure is read through the shared tracker using
 * the constructor's culture.
 */
#region References
using System.Diagnostics;
using System.Globalization;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
#endregion

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    /// <summary>
    /// <c>Entry2a5TotalTransformer</c>
    /// </summary>
    /// <para>Purpose: stores conversion process for Model AP 2a5 legacy State Total entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a5TotalTransformer : LegacyEntryTransformer
    {
        #region Constructors
        public ModelAPLegacyEntry2a5TotalTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture) : base(dataTracker, culture)
        {
        }
        #endregion
        #region Public
        public override void Execute(PR3Entry entry)
        {
            if (entry is Entry2a5StateTotal entry2a5ST)
            {
                TransformOperation(entry2a5ST);
                TransformActualCurrentYearProduction(entry2a5ST);
            }
        }
        #endregion
        #region Private
        private void TransformOperation(Entry2a5StateTotal entry2a5ST)
        {
            LegacyDataItemTracked legacyDataItemTracked = dataTracker.ValueForKeys("Operation", "Operation");
            if (legacyDataItemTracked != null)
            {
                // The operation is checked against the Value column of "Model
                // StateTotalOperations", and an unmatched operation is left unset with its tracked
                // item unvisited.
                System.Data.DataRow operation = LookupHelpers.GetRowByQuery("Model StateTotalOperations", new System.Collections.Generic.Dictionary<string, object> { { "Value", legacyDataItemTracked.Value } });
                if (operation != null)
                {
                    entry2a5ST.Operation = operation["Value"].ToString();
                    legacyDataItemTracked.Visited = true;
                }
            }
        }

        private void TransformActualCurrentYearProduction(Entry2a5StateTotal entry2a5ST)
        {
            // ActualCurrentYearProduction is filled from the "Production" key or the capacity
            // label, which are the same first two keys the mine-plant transformer uses for its
            // capacity field.
            entry2a5ST.ActualCurrentYearProduction = dataTracker.FirstPR3QuantityValueForKeys(culture, "Production", "Estimated Annual Production Capacity");
        }
        #endregion
    }
}
