/*
 * Validates one PR3Declaration against rules that depend on its containing submission and on the
 * plugin's configuration, and records every finding on the ValidationContext. ExecuteRuleSet is
 * the entry point: it runs the reporting-period checks, the date sanity checks, the
 * declaration-type checks, the entry-content checks and the string checks, then hands each
 * document reference to DocumentReferenceValidationRules through ValidateCollection. The
 * reporting-period rules read the submission editor configuration to decide whether blank dates
 * are errors or warnings, and read the submission default-date configuration to decide what shape
 * of period is expected. ValidateReportingPeriod and ValidDeclarationTypeForSubmission read
 * ctx.ContainingSubmission.APArticle and plugin.ComponentConfiguration directly, so they expect
 * both to be present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class DeclarationValidationRules
    {
        /// <summary>
        /// Reports a single error listing the entry articles that the plugin's object factory does
        /// not allow for this declaration article inside the containing submission's article. It
        /// returns without a message when there is no plugin, no object factory, or no entries.
        /// Duplicates are collapsed only in the message: with allowed IDs {A, B} and entries A, C,
        /// C, one error lists just "C".
        /// </summary>
        static void ValidEntryArticles(PR3Declaration dec, ValidationContext ctx, DataTemplatePluginBase plugin)
        {
            if(plugin == null || plugin.ObjectFactory == null) return;

            if (dec.Entries == null || !dec.Entries.Any()) return;

            // Only the IDs of the allowed articles are kept, so each entry's APArticle is compared
            // against those IDs.
            var validArticles = plugin.ObjectFactory.GetEntryArticlesForDeclaration(dec.APArticle, ctx.ContainingSubmission.APArticle).Select(ai => ai.ID);

            var invalidEntries = dec.Entries.Where(ent => !validArticles.Contains(ent.APArticle)).Select(ent => ent.APArticle);

            if (invalidEntries.Any())
            {
                // The first argument is null here, whereas the other rules name a property such as
                // "Entries".
                ctx.AddResult(null, ValidationMessageType.Error, string.Format(ValidationMessages.DeclarationContainsInvalidEntries,
                    dec.APArticle, ctx.ContainingSubmission.APArticle, string.Join(", ", invalidEntries.Distinct().ToArray())));
            }
        }
        /// <summary>
        /// Works out once whether reporting dates are required, then runs the start, end and
        /// expected-shape checks with that same value.
        /// </summary>
        public static void ValidateReportingPeriod(PR3Declaration dec, ValidationContext ctx, DataTemplatePluginBase plugin)
        {
            SubmissionEditorConfiguration? subEditorConfig = plugin.ComponentConfiguration.GetSubmissionEditorConfiguration(ctx.ContainingSubmission.APArticle);
            // isRequired is false only when the submission configuration has a
            // declaration-specific entry for this declaration's article with
            // ReportingPeriodNotRequired set. For example, a matching entry with that flag set
            // turns a blank start date from an Error into a Warning; no configuration, or no
            // matching entry, leaves it true.
            bool isRequired = !(subEditorConfig != null && subEditorConfig.GetValueOrDefault().DeclarationSpecificConfigurations != null &&
                subEditorConfig.GetValueOrDefault().DeclarationSpecificConfigurations.Any(dc => dc.APArticle == dec.APArticle && dc.ReportingPeriodNotRequired));
            
            DeclarationShouldHaveReportingPeriodStart(dec, ctx, isRequired);
            DeclarationShouldHaveReportingPeriodEnd(dec, ctx, subEditorConfig, isRequired);
            ValidateExpectedReportingPeriod(dec, ctx, plugin);
        }
        /// <summary>
        /// Checks that the period has the shape the submission's default date type expects. It only
        /// runs when there is a containing submission and both dates are set. A missing
        /// default-date configuration, a missing DateType, or a DateType other than AsOf, Annual or
        /// Quarterly produces no message. Every mismatch is a Warning reported against
        /// ReportingPeriodStart.
        /// </summary>
        public static void ValidateExpectedReportingPeriod(PR3Declaration dec, ValidationContext ctx, DataTemplatePluginBase plugin)
        {
            if (ctx.ContainingSubmission == null || !dec.ReportingPeriodStart.HasValue || !dec.ReportingPeriodEnd.HasValue)
                return;

            var defaultConfig = plugin.ComponentConfiguration.GetSubmissionDefaultDateConfiguration(ctx.ContainingSubmission.APArticle);
            if(defaultConfig.HasValue)
            {
                if(defaultConfig.Value.DateType.HasValue)
                {
                    switch(defaultConfig.Value.DateType.Value)
                    {
                        case DefaultDateType.AsOf:
                            // The dates are formatted with "yyyy-MMM-dd" and no format provider,
                            // so the month abbreviation follows the current culture.
                            string asOfMessage = string.Format(ValidationMessages.AsOfDateExpected,
                                dec.ReportingPeriodStart.Value.ToString("yyyy-MMM-dd"), dec.ReportingPeriodEnd.Value.ToString("yyyy-MMM-dd"), ctx.ContainingSubmission.APArticle);

                            // Only the calendar dates are compared, so a start and end on the same
                            // day but at different times still pass.
                            ctx.ValidateConditionIsTrue(dec.ReportingPeriodStart.Value.Date == dec.ReportingPeriodEnd.Value.Date, "ReportingPeriodStart",
                                ValidationMessageType.Warning, asOfMessage);

                            break;
                        case DefaultDateType.Annual:
                            string annualMessage = string.Format(ValidationMessages.AnnualReportingPeriodExpected,
                                dec.ReportingPeriodStart.Value.ToString("yyyy-MMM-dd"), dec.ReportingPeriodEnd.Value.ToString("yyyy-MMM-dd"), ctx.ContainingSubmission.APArticle);

                            // Only months and days are tested, not years: a period from January 1
                            // of one year to December 31 of a later year also passes.
                            ctx.ValidateConditionIsTrue(
                                (dec.ReportingPeriodStart.Value.Month == 1 && dec.ReportingPeriodStart.Value.Day == 1 && dec.ReportingPeriodEnd.Value.Month == 12 && dec.ReportingPeriodEnd.Value.Day == 31),
                                "ReportingPeriodStart",
                                ValidationMessageType.Warning, annualMessage);

                            break;
                        case DefaultDateType.Quarterly:
                            string quarterlyMessage = string.Format(ValidationMessages.QuarterlyReportingPeriodExpected,
                                dec.ReportingPeriodStart.Value.ToString("yyyy-MMM-dd"), dec.ReportingPeriodEnd.Value.ToString("yyyy-MMM-dd"), ctx.ContainingSubmission.APArticle);

                            // Each flag checks the day and month of one calendar quarter, again
                            // without comparing years. For example, a start of April 1 and an end
                            // of June 30 set q2, while April 1 to June 29 matches no quarter and
                            // produces the warning.
                            bool q1 = dec.ReportingPeriodStart.Value.Month == 1 && dec.ReportingPeriodStart.Value.Day == 1 && dec.ReportingPeriodEnd.Value.Month == 3 && dec.ReportingPeriodEnd.Value.Day == 31;
                            bool q2 = dec.ReportingPeriodStart.Value.Month == 4 && dec.ReportingPeriodStart.Value.Day == 1 && dec.ReportingPeriodEnd.Value.Month == 6 && dec.ReportingPeriodEnd.Value.Day == 30;
                            bool q3 = dec.ReportingPeriodStart.Value.Month == 7 && dec.ReportingPeriodStart.Value.Day == 1 && dec.ReportingPeriodEnd.Value.Month == 9 && dec.ReportingPeriodEnd.Value.Day == 30;
                            bool q4 = dec.ReportingPeriodStart.Value.Month == 10 && dec.ReportingPeriodStart.Value.Day == 1 && dec.ReportingPeriodEnd.Value.Month == 12 && dec.ReportingPeriodEnd.Value.Day == 31;

                            ctx.ValidateConditionIsTrue(q1 || q2 || q3 || q4, "ReportingPeriodStart", ValidationMessageType.Warning, quarterlyMessage);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// A blank start date always produces a message; only its severity and text depend on
        /// isRequired.
        /// </summary>
        public static void DeclarationShouldHaveReportingPeriodStart(PR3Declaration dec, ValidationContext ctx, bool isRequired)
        {
            ValidationMessageType sev = isRequired ? ValidationMessageType.Error : ValidationMessageType.Warning;
            string description = isRequired ? ValidationMessages.ReportingPeriodStartBlank : ValidationMessages.ReportingPeriodStartBlankButNotRequired;

            ctx.ValidateConditionIsTrue(dec.ReportingPeriodStart.HasValue, "ReportingPeriodStart", sev, description); 
        }
        /// <summary>
        /// For submissions whose configured ReportingPeriod is AsOfDate, the condition is always
        /// false, so a blank end date is never reported. For all other submissions, a blank end
        /// date is an Error when required and a Warning otherwise.
        /// </summary>
        public static void DeclarationShouldHaveReportingPeriodEnd(PR3Declaration dec, ValidationContext ctx, SubmissionEditorConfiguration? containingSubmissionConfig, bool isRequired)
        {
            bool forAnAsOfDateSub = containingSubmissionConfig != null &&
                containingSubmissionConfig.Value.ReportingPeriod == SubmissionEditorConfiguration.ReportingPeriodType.AsOfDate;

            ValidationMessageType sev = isRequired ? ValidationMessageType.Error : ValidationMessageType.Warning;
            string description = isRequired ? ValidationMessages.ReportingPeriodEndBlank : ValidationMessages.ReportingPeriodEndBlankButNotRequired;
            ctx.ValidateConditionIsFalse(!forAnAsOfDateSub && !dec.ReportingPeriodEnd.HasValue, "ReportingPeriodEnd", sev, description);
        }
        /// <summary>
        /// Checks the declaration type against an allowed list. A declaration-specific
        /// configuration that matches this article and has a non-null AllowedDeclarationTypes takes
        /// precedence. Otherwise the submission-level list is used. When no submission
        /// configuration or no usable list exists, nothing is reported. A type that is not in the
        /// chosen list is an Error on DeclarationType.
        /// </summary>
        static void ValidDeclarationTypeForSubmission(PR3Declaration dec, ValidationContext ctx, DataTemplatePluginBase plugin)
        {
            var subEditorConfig = plugin.ComponentConfiguration.GetSubmissionEditorConfiguration(ctx.ContainingSubmission.APArticle);
            if (subEditorConfig == null) return;
            if (subEditorConfig.Value.DeclarationSpecificConfigurations == null) return;
            DeclarationEditorConfiguration? declConfig = subEditorConfig.Value.DeclarationSpecificConfigurations.FirstOrDefault(d => d.APArticle == dec.APArticle);
            if (declConfig.HasValue && declConfig.Value.AllowedDeclarationTypes != null)
            {
                var allowedTypes = declConfig.Value.AllowedDeclarationTypes;
                if (allowedTypes == null) return;
                ctx.ValidateConditionIsTrue(allowedTypes.Contains(dec.DeclarationType), "DeclarationType", ValidationMessageType.Error,
                        string.Format(ValidationMessages.InvalidDeclarationTypeForSubmission, ctx.ContainingSubmission.APArticle, dec.DeclarationType));
            }
            else
            {
                var allowedTypes = subEditorConfig.Value.AllowedDeclarationTypes;
                if (allowedTypes == null) return;
                ctx.ValidateConditionIsTrue(allowedTypes.Contains(dec.DeclarationType), "DeclarationType", ValidationMessageType.Error,
                        string.Format(ValidationMessages.InvalidDeclarationTypeForSubmission, ctx.ContainingSubmission.APArticle, dec.DeclarationType));
            }
        }
        /// <summary>
        /// A NewInformation declaration with a null or empty entry list is an Error; other
        /// declaration types are not affected.
        /// </summary>
        static void NewInformationDeclarationMustContainEntries(PR3Declaration dec, ValidationContext ctx)
        {
            ctx.ValidateConditionIsFalse(dec.DeclarationType == PR3DeclarationType.NewInformation && (dec.Entries == null || !dec.Entries.Any()), "Entries",
                        ValidationMessageType.Error, ValidationMessages.NewInformationDeclarationMustContainEntries);
        }
        /// <summary>
        /// A NothingToDeclare declaration with at least one entry is an Error; a null entry list
        /// counts as no entries.
        /// </summary>
        static void NothingToDeclareDeclarationMustNotContainEntries(PR3Declaration dec, ValidationContext ctx)
        {
            ctx.ValidateConditionIsFalse(dec.DeclarationType == PR3DeclarationType.NothingToDeclare && (dec.Entries != null && dec.Entries.Any()), "Entries",
                        ValidationMessageType.Error, ValidationMessages.NothingToDeclarationDeclarationMustNotContainEntries);
        }
        /// <summary>
        /// A NoChange declaration is an Error if any of its entries has a type other than NoChange;
        /// a null or empty entry list passes.
        /// </summary>
        static void NoChangeDeclarationMustContainOnlyNoChangeEntries(PR3Declaration dec, ValidationContext ctx)
        {
            ctx.ValidateConditionIsFalse(dec.DeclarationType == PR3DeclarationType.NoChange && (dec.Entries != null && dec.Entries.Any(ent => ent.EntryType != PR3EntryType.NoChange)), "Entries",
                        ValidationMessageType.Error, ValidationMessages.NoChangeDeclarationMustContainOnlyNoChangeEntries);
        }
        /// <summary>
        /// Runs every declaration rule in sequence. Each rule adds its own results to ctx and none
        /// of them stops the later ones, so one declaration can collect several messages, including
        /// more than one on the same property.
        /// </summary>
        public static void ExecuteRuleSet(PR3Declaration dec, ValidationContext ctx, DataTemplatePluginBase plugin)
        {
            //Validate periods
            ValidateReportingPeriod(dec, ctx, plugin);
            // Start and end dates in reverse order are only a Warning at the declaration level.
            ctx.ValidateValidDateRange(dec.ReportingPeriodStart, dec.ReportingPeriodEnd, "ReportingPeriodStart", 
                ValidationMessageType.Warning, ValidationMessages.ReportingPeriodDatesBackwards);

            //Date Ranges are reasonable
            ctx.ValidateDateWithinReasonableRange(dec.ReportingPeriodStart, "ReportingPeriodStart");
            // Each date is checked on its own, so when only one of them is set, only that one is
            // checked.
            ctx.ValidateDateWithinReasonableRange(dec.ReportingPeriodEnd, "ReportingPeriodEnd");

            //Ensure declaration type is allowed for submission
            ValidDeclarationTypeForSubmission(dec, ctx, plugin);

            //New Info declaration should contain entries
            NewInformationDeclarationMustContainEntries(dec, ctx);
            //NoChange declaration should not contain anything other than NoChange entries
            NoChangeDeclarationMustContainOnlyNoChangeEntries(dec, ctx);
            //Nothing to declare declaration should not contain entries
            NothingToDeclareDeclarationMustNotContainEntries(dec, ctx);

            // Runs after the declaration-type rules, so an entry can be reported both for its
            // entry type and for its article.
            ValidEntryArticles(dec, ctx, plugin);

            //should not have empty dec comments
            ctx.ValidateStringNotEmpty(dec.DeclarableComments, "DeclarableComments", ValidationMessageType.Info, ValidationMessages.DeclarableCommentsIsBlank);

            // A blank INFCIRC is an Error here, while the entry rules treat the same gap as a
            // Warning.
            ctx.ValidateStringNotEmpty(dec.INFCIRC, "INFCIRC", ValidationMessageType.Error, ValidationMessages.INFCIRCIsBlank);

            //Document References
            ctx.ValidateCollection<PR3Document>(dec.DocumentReferences, DocumentReferenceValidationRules.ExecuteRuleSet, DocumentReferenceValidationRules.IsEmpty, "DocumentReferences",
                ValidationMessages.DocumentReferences, ValidationMessageType.Warning, ValidationMessages.DocumentRefIsBlank, ValidationMessageType.Info, ValidationMessages.DocumentRefsAreBlank);
        }
    }
}
