/*
 * Decides when the agency request number and date must be checked for each declaration and entry
 * type that carries them. The field checks themselves are passed to AgencyRequestFieldsValidator
 * with the same context. Declarations skip these checks when they are retractions, and entries
 * skip them once they have a DeclarationID. The Declaration2a9 overload also depends on the
 * article of the submission that contains the declaration.
 */
using System.Linq;

using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    public static class AgencyRequestValidationRules
    {
        public static void ExecuteRuleSet(Declaration2a9 dec, ValidationContext ctx)
        {
            // Without a containing submission its article cannot be read, so nothing is checked.
            if (ctx.ContainingSubmission != null) {

                bool is_retraction = dec.DeclarationType == PR3DeclarationType.NothingToDeclare;
                bool submission_is_general = ctx.ContainingSubmission.APArticle == "General";
                bool submission_is_art_3g = ctx.ContainingSubmission.APArticle == "3.g";

                bool containsArt2a_ix_b = dec.Entries.Any(ent => ent.APArticle == "2.a.(ix)(b)");

                // Because && binds tighter than ||, the checks run for a General submission whose
                // entries include 2.a.(ix)(b) and for every 3.g submission, but never for a
                // retraction. For example, a General submission with only 2.a.(ix)(a) entries gets
                // no agency request checks.
                if ((submission_is_general && containsArt2a_ix_b || submission_is_art_3g) && !is_retraction) {
                    AgencyRequestFieldsValidator.ValidateAgencyRequestNumberField(dec.AgencyRequestNumber, ctx);
                    AgencyRequestFieldsValidator.ValidateAgencyRequestDateField(dec.AgencyRequestDate, ctx);
                }
            }
        }

        public static void ExecuteRuleSet(Declaration2b2 dec, ValidationContext ctx)
        {
            // Declaration2b2 and Declaration2c need the request data whenever they are not
            // retractions, whatever submission they are in.
            if (dec.DeclarationType != PR3DeclarationType.NothingToDeclare) {
                AgencyRequestFieldsValidator.ValidateAgencyRequestNumberField(dec.AgencyRequestNumber, ctx);
                AgencyRequestFieldsValidator.ValidateAgencyRequestDateField(dec.AgencyRequestDate, ctx);
            }
        }

        public static void ExecuteRuleSet(Declaration2c dec, ValidationContext ctx)
        {
            if (dec.DeclarationType != PR3DeclarationType.NothingToDeclare) {
                AgencyRequestFieldsValidator.ValidateAgencyRequestNumberField(dec.AgencyRequestNumber, ctx);
                AgencyRequestFieldsValidator.ValidateAgencyRequestDateField(dec.AgencyRequestDate, ctx);
            }
        }

        public static void ExecuteRuleSet(Entry2a9b entry, ValidationContext ctx)
        {
            // An entry's request fields are checked only while its DeclarationID is blank. Any
            // non-blank ID skips both checks.
            if (string.IsNullOrWhiteSpace(entry.DeclarationID)) {
                AgencyRequestFieldsValidator.ValidateAgencyRequestNumberField(entry.AgencyRequestNumber, ctx);
                AgencyRequestFieldsValidator.ValidateAgencyRequestDateField(entry.AgencyRequestDate, ctx);
            }
        }

        public static void ExecuteRuleSet(Entry2b2 entry, ValidationContext ctx)
        {
            if (string.IsNullOrWhiteSpace(entry.DeclarationID)) {
                AgencyRequestFieldsValidator.ValidateAgencyRequestNumberField(entry.AgencyRequestNumber, ctx);
                AgencyRequestFieldsValidator.ValidateAgencyRequestDateField(entry.AgencyRequestDate, ctx);
            }
        }

        public static void ExecuteRuleSet(Entry2c entry, ValidationContext ctx)
        {
            if (string.IsNullOrWhiteSpace(entry.DeclarationID)) {
                AgencyRequestFieldsValidator.ValidateAgencyRequestNumberField(entry.AgencyRequestNumber, ctx);
                AgencyRequestFieldsValidator.ValidateAgencyRequestDateField(entry.AgencyRequestDate, ctx);
            }
        }
    }
}
