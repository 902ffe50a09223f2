/*
 * Checks an agreed-information entry (Entry2a2) with one rule: a blank AgreedInformation text adds
 * an Error to the shared ValidationContext.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation {
    public static class Entry2a2ValidationRules {
        public static void ExecuteRuleSet(Entry2a2 entry, ValidationContext ctx) {
            ctx.ValidateStringNotEmpty(entry.AgreedInformation, "AgreedInformation", ValidationMessageType.Error, ModelAPValidationMessages.AgreedInformationIsBlank);
        }
    }
}
