/*
 * Fills a mine or plant entry from legacy data. Execute checks the entry type and runs four
 * independent steps. Operation and operation status must each match a reference-table row; they
 * are then copied from that row and marked Visited on their tracked items. Location and production
 * capacity come straight through the shared tracker. A missing key or unmatched code leaves that
 * property unchanged.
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
    /// <c>Entry2a5MinePartTransformer</c>
    /// </summary>
    /// <para>Purpose: store conversion process for Model AP 2a5 legacy MP entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a5MinePartTransformer : LegacyEntryTransformer
    {
        #region Constructors
        public ModelAPLegacyEntry2a5MinePartTransformer(LegacyDataCollectionChangeTracker dataTracker, CultureInfo culture) : base(dataTracker, culture)
        {
        }
        #endregion
        #region Public
        public override void Execute(PR3Entry entry)
        {
            if (entry is Entry2a5MinePlant entry2a5MP)
            {
                TransformOperation(entry2a5MP); 
                TransformOperationStatus(entry2a5MP);
                TransformLocation(entry2a5MP);
                TransformEstimatedAnnualProductionCapacity(entry2a5MP);
            }
        }
        #endregion
        #region Private
        private void TransformOperation(Entry2a5MinePlant entry2a5MP)
        {
            LegacyDataItemTracked legacyDataItemTracked = dataTracker.ValueForKeys("Operation", "Operation");
            if (legacyDataItemTracked != null)
            {
                // The operation must equal a Value in "Model MinePlantOperations", the same table
                // the state-total transformer checks.
                System.Data.DataRow operationRow = LookupHelpers.GetRowByQuery("Model MinePlantOperations", new System.Collections.Generic.Dictionary<string, object> { { "Value", legacyDataItemTracked.Value } });
                if (operationRow != null)
                {
                    entry2a5MP.Operation = operationRow["Value"].ToString();
                    legacyDataItemTracked.Visited = true;
                }
            }
        }

        private void TransformOperationStatus(Entry2a5MinePlant entry2a5MP)
        {
            // The legacy key for the status is "Status", not "OperationStatus".
            LegacyDataItemTracked legacyDataItemTracked = dataTracker.ValueForKeys("Status", "Status");
            if (legacyDataItemTracked != null)
            {
                // The status is checked against the Value column of "Model OperationStatuses", and
                // no match leaves OperationStatus unset.
                System.Data.DataRow operationStatus = LookupHelpers.GetRowByQuery("Model OperationStatuses", new System.Collections.Generic.Dictionary<string, object> { { "Value", legacyDataItemTracked.Value } });
                if (operationStatus != null)
                {
                    entry2a5MP.OperationStatus = operationStatus["Value"].ToString();
                    legacyDataItemTracked.Visited = true;
                }
            }
        }

        private void TransformLocation(Entry2a5MinePlant entry2a5MP)
        {
            // This step is skipped when Locations is null; otherwise the location is appended via
            // AddIfNotNull.
            if (entry2a5MP.Locations != null)
            {
                entry2a5MP.Locations.AddIfNotNull(dataTracker.FirstPR3LocationValueForKeys("Location", "Location"));
            }
        }

        private void TransformEstimatedAnnualProductionCapacity(Entry2a5MinePlant entry2a5MP)
        {
            // Three keys are tried for capacity, and the last gives the unit as tonnes of U or Th
            // element; parsing uses the constructor's culture.
            entry2a5MP.EstimatedAnnualCapacity = dataTracker.FirstPR3QuantityValueForKeys(culture, "Production", "Estimated Annual Production Capacity", "Estimated Annual Production Capacity (tonnes of element: U or Th)");
        }

        #endregion
    }
}
