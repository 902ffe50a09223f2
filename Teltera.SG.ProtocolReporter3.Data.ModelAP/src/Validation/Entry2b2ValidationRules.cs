/*
 * Checks an entry of activities at a location the agency asked about (Entry2b2): while the entry
 * is not in a declaration, its agency request number and date are checked.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation {
    public static class Entry2b2ValidationRules {
        public static void ExecuteRuleSet(Entry2b2 entry, ValidationContext ctx) {
            AgencyRequestValidationRules.ExecuteRuleSet(entry, ctx);
        }
    }
}
