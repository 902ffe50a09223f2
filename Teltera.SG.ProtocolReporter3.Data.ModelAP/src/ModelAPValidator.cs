/*
 * Checks report items by the treaty article string each one carries: entries and declarations with
 * a known article go to that article's rule set, and any other string is looked up in the plugin's
 * lists of known articles and reported as an error if missing. The generic helpers run a rule only
 * when the object's runtime type matches what the rule expects. All results go into the
 * ValidationContext passed by the caller; nothing is returned or stored here.
 */
using System;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class ModelAPValidator : TemplateValidatorBase
    {
        /// <summary>
        /// Its ObjectFactory supplies the lists of known entry, declaration and submission article
        /// IDs used in every default branch.
        /// </summary>
        private DataTemplatePluginBase _plugin;

        public ModelAPValidator(DataTemplatePluginBase plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// Runs the rule only when the entry's runtime type is T. An entry marked "2.a.(i)" that is
        /// not an Entry2a1 gets no checks and no error, and a null entry is skipped the same way.
        /// </summary>
        private void ValidateEntryAs<T>(PR3Entry entry, ValidationContext ctx, Action<T, ValidationContext> validationRule) where T : PR3Entry
        {
            if (entry is T)
            {
                validationRule((T)entry, ctx);
            }
        }

        /// <summary>
        /// Same as ValidateEntryAs, for declarations. With T = PR3Declaration, the rule runs for
        /// any non-null declaration.
        /// </summary>
        private void ValidateDeclarationAs<T>(PR3Declaration dec, ValidationContext ctx, Action<T, ValidationContext> validationRule) where T : PR3Declaration
        {
            if (dec is T)
            {
                validationRule((T)dec, ctx);
            }
        }

        /// <summary>
        /// Matches the article with an exact, case-sensitive string comparison, so "2.a.(I)" falls
        /// to the default branch.
        /// </summary>
        public override void ValidateEntry(PR3Entry entry, ValidationContext ctx)
        {
            switch (entry.APArticle)
            {
                case "2.a.(i)":
                    ValidateEntryAs<Entry2a1>(entry, ctx, Entry2a1ValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(ii)":
                    ValidateEntryAs<Entry2a2>(entry, ctx, Entry2a2ValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(iii)":
                    ValidateEntryAs<Entry2a3>(entry, ctx, Entry2a3ValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(iv)":
                    ValidateEntryAs<Entry2a4>(entry, ctx, Entry2a4ValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(v) Mine/Plant":
                    ValidateEntryAs<Entry2a5MinePlant>(entry, ctx, Entry2a5MinePlantValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(v) State Total":
                    ValidateEntryAs<Entry2a5StateTotal>(entry, ctx, Entry2a5StateTotalValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(vi)(a)":
                    ValidateEntryAs<Entry2a6a>(entry, ctx, Entry2a6aValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(vi)(b)":
                    ValidateEntryAs<Entry2a6b>(entry, ctx, Entry2a6bValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(vi)(c)":
                    ValidateEntryAs<Entry2a6c>(entry, ctx, Entry2a6cValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(vii)":
                    ValidateEntryAs<Entry2a7>(entry, ctx, Entry2a7ValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(viii) Location Change":
                    ValidateEntryAs<Entry2a8Location>(entry, ctx, Entry2a8LocationChangeValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(viii) Processing":
                    ValidateEntryAs<Entry2a8Processing>(entry, ctx, Entry2a8ProcessingValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(ix)(a)":
                    ValidateEntryAs<Entry2a9a>(entry, ctx, Entry2a9aValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(ix)(b)":
                    ValidateEntryAs<Entry2a9b>(entry, ctx, Entry2a9bValidationRules.ExecuteRuleSet);
                    break;

                case "2.a.(x)":
                    ValidateEntryAs<Entry2a10>(entry, ctx, Entry2a10ValidationRules.ExecuteRuleSet);
                    break;

                case "2.b.(i)":
                    ValidateEntryAs<Entry2b1>(entry, ctx, Entry2b1ValidationRules.ExecuteRuleSet);
                    break;

                case "2.b.(ii)":
                    ValidateEntryAs<Entry2b2>(entry, ctx, Entry2b2ValidationRules.ExecuteRuleSet);
                    break;

                case "2.c":
                    ValidateEntryAs<Entry2c>(entry, ctx, Entry2cValidationRules.ExecuteRuleSet);
                    break;

                case "Note":
                    ValidateEntryAs<EntryNote>(entry, ctx, EntryNoteValidationRules.ExecuteRuleSet);
                    break;

                // A string with no case here is only checked for existence. An article the factory
                // knows but that has no case above passes with no rules run. A null article also
                // lands here and is flagged unless the factory lists a null ID.
                default:
                    // For example, "2.d" is not in the factory's entry article IDs, so one Error
                    // is added against the APArticle property, with "2.d" formatted into the
                    // message.
                    if (!_plugin.ObjectFactory.GetEntryArticles().Select(x => x.ID).Contains(entry.APArticle))
                    {
                        ctx.AddResult(nameof(entry.APArticle), ValidationMessageType.Error, String.Format(ValidationMessages.APArticleIsInvalid, entry.APArticle));
                    }
                    break;
            }
        }

        /// <summary>
        /// Declaration articles are the parent articles, such as "2.a.(vi)" or "2.a.(ix)", not the
        /// sub-articles that entries carry.
        /// </summary>
        public override void ValidateDeclaration(PR3Declaration declaration, ValidationContext ctx)
        {
            switch (declaration.APArticle)
            {
                case "2.a.(iii)":
                    ValidateDeclarationAs<Declaration2a3>(declaration, ctx, Declaration2a3ValidationRules.ExecuteRuleSet);
                    break;

                // A single "2.a.(vi)" declaration gets all three sub-article threshold checks.
                // Each is borrowed from an entry rule set and runs on any declaration type, so one
                // declaration can collect up to three sets of results.
                case "2.a.(vi)":
                    ValidateDeclarationAs<PR3Declaration>(declaration, ctx, Entry2a6aValidationRules.ValidateQuantityThreshold);
                    ValidateDeclarationAs<PR3Declaration>(declaration, ctx, Entry2a6bValidationRules.ValidateQuantityThreshold);
                    ValidateDeclarationAs<PR3Declaration>(declaration, ctx, Entry2a6cValidationRules.ValidateQuantityThreshold);
                    break;

                case "2.a.(viii)":
                    // Called directly with no type check, so a declaration of any runtime type
                    // reaches this rule set.
                    Declaration2a8ValidationRules.ExecuteRuleSet(declaration, ctx);
                    break;

                case "2.a.(ix)":
                    // Only the agency-request rules depend on the type being Declaration2a9. The
                    // attachment and reporting-period checks run on every declaration with this
                    // article. The extra "2.a.(ix)(b)" argument is what sets this attachment call
                    // apart from the others.
                    ValidateDeclarationAs<Declaration2a9>(declaration, ctx, AgencyRequestValidationRules.ExecuteRuleSet);
                    AgencyRequestFieldsValidator.ValidateAttachment(declaration, "2.a.(ix)(b)", ctx);
                    Declaration2a9ValidationRules.ValidateReportingPeriodForGeneralSubmission(declaration, ctx);
                    break;

                case "2.b.(ii)":
                    // Both rule sets need a Declaration2b2 and run in this order. The attachment
                    // check then runs whatever the type.
                    ValidateDeclarationAs<Declaration2b2>(declaration, ctx, AgencyRequestValidationRules.ExecuteRuleSet);
                    ValidateDeclarationAs<Declaration2b2>(declaration, ctx, Declaration2b2ValidationRules.ExecuteRuleSet);
                    AgencyRequestFieldsValidator.ValidateAttachment(declaration, ctx);
                    break;

                case "2.c":
                    ValidateDeclarationAs<Declaration2c>(declaration, ctx, AgencyRequestValidationRules.ExecuteRuleSet);
                    AgencyRequestFieldsValidator.ValidateAttachment(declaration, ctx);
                    break;

                case "2.a.(v)":
                    // The matched-operation-types check from the state-total entry rules is
                    // applied to the declaration as a whole.
                    Entry2a5StateTotalValidationRules.ValidateMatchedOperationTypes(declaration, ctx);
                    break;

                default:
                    if (!_plugin.ObjectFactory.GetDeclarationArticles().Select(x => x.ID).Contains(declaration.APArticle))
                    {
                        ctx.AddResult(nameof(declaration.APArticle), ValidationMessageType.Error, String.Format(ValidationMessages.APArticleIsInvalid, declaration.APArticle));
                    }
                    break;
            }
        }
        /// <summary>
        /// No article has its own rules. The switch has only a default branch, so every submission
        /// just gets the existence check against the factory's submission articles.
        /// </summary>
        public override void ValidateSubmission(PR3Submission submission, ValidationContext ctx)
        {
            switch (submission.APArticle)
            {
                default:
                    if (!_plugin.ObjectFactory.GetSubmissionArticles().Select(x => x.ID).Contains(submission.APArticle))
                    {
                        ctx.AddResult(nameof(submission.APArticle), ValidationMessageType.Error, String.Format(ValidationMessages.APArticleIsInvalid, submission.APArticle));
                    }
                    break;
            }
        }
    }
}
