/*
 * Checks a response to an agency request (Entry2c): while the entry is not in a declaration, its
 * agency request number and date are checked.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation {
    public static class Entry2cValidationRules {
        public static void ExecuteRuleSet(Entry2c entry, ValidationContext ctx) {
            AgencyRequestValidationRules.ExecuteRuleSet(entry, ctx);
        }
    }
}
