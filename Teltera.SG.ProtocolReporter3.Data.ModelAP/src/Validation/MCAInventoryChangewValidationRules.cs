/*
 * Checks an inventory-change record: the closing date and the two values outside the optional
 * fields must be entered (null means not entered; zero is a value).
 */
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation {
    public static class MCAInventoryChangewValidationRules {
        public static bool IsValid(MCAInventoryChange change) {
            return change.DateClosingInprogressInventory.HasValue
                && change.BeginningOfPeriodLofUNat.HasValue
                && change.InventoryChangeLofUNat.HasValue;
        }
    }
}
