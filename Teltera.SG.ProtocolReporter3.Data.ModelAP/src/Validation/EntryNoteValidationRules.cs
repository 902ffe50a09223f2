/*
 * Checks a note entry (EntryNote) with one rule: a blank GeneralDescription text adds an Error to
 * the shared ValidationContext.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation {
    public static class EntryNoteValidationRules {
        public static void ExecuteRuleSet(EntryNote entry, ValidationContext ctx) {
            ctx.ValidateStringNotEmpty(entry.GeneralDescription, "GeneralDescription", ValidationMessageType.Error, ValidationMessages.GeneralDescriptionIsBlank);
        }
    }
}
