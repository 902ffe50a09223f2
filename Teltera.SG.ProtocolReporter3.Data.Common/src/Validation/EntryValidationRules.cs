/*
 * Validates one PR3Entry. ExecuteRuleSet runs the private rules first, then the shared
 * ValidationContext helpers, and delegates document references and references to their own rule
 * sets through ValidateCollection. Only the multiple-update rule consults stored data, through
 * ctx.DataReader, and it is skipped when no reader is set. Within this file, only the
 * NoChange-final-report rule and the multiple-update rule raise Errors; the other checks here are
 * Warnings or Info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class EntryValidationRules
    {
        /// <summary>
        /// A null contributor and a contributor whose Organization is blank produce the same
        /// Warning.
        /// </summary>
        static void ContributorIsBlank(PR3Entry entry, ValidationContext ctx)
        {
            ctx.ValidateConditionIsFalse(entry.Contributor == null || string.IsNullOrWhiteSpace(entry.Contributor.Organization), "Contributor", 
                ValidationMessageType.Warning, ValidationMessages.ContributorIsBlank);
        }
        /// <summary>
        /// Update and NoChange entries need at least one reference whose ReferenceType is Update.
        /// Entries of other types are not checked by this rule.
        /// </summary>
        static void RevisedOrNoChangeWithoutReference(PR3Entry entry, ValidationContext ctx)
        {
            ctx.ValidateConditionIsFalse((entry.EntryType == PR3EntryType.Update || entry.EntryType == PR3EntryType.NoChange) &&
                !entry.References.Any(r => r.ReferenceType == PR3ReferenceType.Update), "References", ValidationMessageType.Warning, ValidationMessages.EntryUpdateReferenceNotFound);
        }
        /// <summary>
        /// Both dates are compared by calendar date with today. The message names
        /// ReportingPeriodStart whenever the start is in the future; otherwise it names the end.
        /// For example, a start that has already passed and an end tomorrow is reported on
        /// ReportingPeriodEnd.
        /// </summary>
        static void ReportingPeriodInFuture(PR3Entry entry, ValidationContext ctx)
        {
            bool startInFuture = (entry.ReportingPeriodStart.HasValue && entry.ReportingPeriodStart.Value.Date > DateTime.Today);
            bool endInFuture = entry.ReportingPeriodEnd.HasValue && entry.ReportingPeriodEnd.Value.Date > DateTime.Today;

            ctx.ValidateConditionIsFalse(startInFuture || endInFuture, startInFuture ? "ReportingPeriodStart" : "ReportingPeriodEnd",
                ValidationMessageType.Warning, ValidationMessages.ReportingPeriodFuture);
        }
        /// <summary>
        /// An entry cannot be both a final report and of type NoChange.
        /// </summary>
        static void NoChangeEntryIsFinalReport(PR3Entry entry, ValidationContext ctx)
        {
            ctx.ValidateConditionIsFalse(entry.FinalReport && entry.EntryType == PR3EntryType.NoChange, "EntryType", ValidationMessageType.Error, ValidationMessages.NoChangeEntryIsFinalReport);
        }
        /// <summary>
        /// Asks the data reader whether this entry's update references collide with other stored
        /// entries that update the same item. valid stays null when there is no reader, and then
        /// nothing is reported.
        /// </summary>
        static void MultipleEntriesDoNotUpdateSingleEntry(PR3Entry entry, ValidationContext ctx)
        {
            List<StoredReference> conflicts = null;
            var valid = ctx.DataReader != null ? ctx.DataReader.ValidateMulitipleUpdateReferences(entry.InternalID, entry.References, entry.State, entry.StateCode, entry.DeclarationNumber, out conflicts) : (bool?)null;

            if (valid == false && conflicts != null)
            {
                foreach (var conflict in conflicts)
                {
                    // Looks up the header of the stored entry that the conflict comes from, so the
                    // message can name it.
                    var conflictingEntryHeader = ctx.DataReader.GetEntryHeaderById(new[] { conflict.FromInternalID }).FirstOrDefault();
                    // Falls back to the generic "an entry" wording when the target's state name,
                    // declaration number or entry number is missing.
                    string entryDescriptor = string.IsNullOrWhiteSpace(conflict.ToStateName) || !conflict.ToDeclarationNumber.HasValue || !conflict.ToEntryNumber.HasValue ? ValidationMessages.MultipleUpdateEntriesForOneItemAnEntry :
                        string.Format(ValidationMessages.MultipleUpdateEntriesForOneItemEntryDescriptor, conflict.ToStateName, conflict.ToDeclarationNumber, conflict.ToEntryNumber);
                    // valid is false on this path, so each conflict adds its own Error on
                    // PreviousEntryId.
                    ctx.ValidateConditionIsTrue(valid, "PreviousEntryId", ValidationMessageType.Error,
                        string.Format(ValidationMessages.MultipleUpdateEntriesForOneItem, entryDescriptor, conflictingEntryHeader.ToString()));
                }
            }
        }
        /// <summary>
        /// Runs every entry rule in sequence, with no early exit, so a single entry can collect
        /// several messages. A missing reporting date is reported here only as Info, unlike the
        /// declaration rules, where the severity depends on configuration.
        /// </summary>
        public static void ExecuteRuleSet(PR3Entry entry, ValidationContext ctx)
        {
            ContributorIsBlank(entry, ctx);
            //Updated or NoChange Entry has no Update reference
            RevisedOrNoChangeWithoutReference(entry, ctx);

            //Reporting period in future
            ReportingPeriodInFuture(entry, ctx);
            //Entry should not be final report if NoChange entry type
            NoChangeEntryIsFinalReport(entry, ctx);

            //If an entry has updates for a single item, there can only be one update for an item per declaration
            MultipleEntriesDoNotUpdateSingleEntry(entry, ctx);

            //Validate Reporting Period dates
            ctx.ValidateValidDateRange(entry.ReportingPeriodStart, entry.ReportingPeriodEnd, "ReportingPeriodStart", 
                ValidationMessageType.Warning, ValidationMessages.ReportingPeriodDatesBackwards);

            //Verify state
            ctx.ValidateStringNotEmpty(entry.State, "State", ValidationMessageType.Warning, ValidationMessages.StateIsBlank);
            //Verify INFCIRC
            ctx.ValidateStringNotEmpty(entry.INFCIRC, "INFCIRC", ValidationMessageType.Warning, ValidationMessages.INFCIRCIsBlank);
            //Verify LocalId
            ctx.ValidateStringNotEmpty(entry.LocalID, "LocalID", ValidationMessageType.Info, ValidationMessages.LocalIDIsBlank);
            //Object Title should not be blank
            ctx.ValidateStringNotEmpty(entry.ObjectTitle, "ObjectTitle", ValidationMessageType.Warning, ValidationMessages.EntryTitleIsBlank);

            //RP Start
            ctx.ValidateConditionIsTrue(entry.ReportingPeriodStart != null, "ReportingPeriodStart", ValidationMessageType.Info, ValidationMessages.ReportingPeriodStartBlank);
            //RP End
            ctx.ValidateConditionIsTrue(entry.ReportingPeriodEnd != null, "ReportingPeriodEnd", ValidationMessageType.Info, ValidationMessages.ReportingPeriodEndBlank);
            
            //Date Ranges are reasonable
            ctx.ValidateDateWithinReasonableRange(entry.ReportingPeriodStart, "ReportingPeriodStart");
            ctx.ValidateDateWithinReasonableRange(entry.ReportingPeriodEnd, "ReportingPeriodEnd");

            //Document References
            ctx.ValidateCollection<PR3Document>(entry.DocumentReferences, DocumentReferenceValidationRules.ExecuteRuleSet, DocumentReferenceValidationRules.IsEmpty,
                "DocumentReferences", ValidationMessages.DocumentReferences, ValidationMessageType.Warning, ValidationMessages.DocumentRefIsBlank,
                ValidationMessageType.Info, ValidationMessages.DocumentRefsAreBlank);

            //References
            ctx.ValidateCollection<PR3Reference>(entry.References, ReferenceValidationRules.ExecuteRuleSet, ReferenceValidationRules.IsEmpty,
                "References", ValidationMessages.References, ValidationMessageType.Warning, ValidationMessages.ReferenceIsBlank);
            
            //State Lookup
            ctx.ValidateLookupData(entry.State, "State", "States", "Name", ValidationMessageType.Warning, ValidationMessages.StateNotFoundInLookup);

            // do not show anything if final report and comments
            if (entry.FinalReport)
            {
                // For final reports, blank declarable comments are raised as a Warning; for all
                // other entries, the same gap is only Info.
                ctx.ValidateConditionIsFalse(string.IsNullOrWhiteSpace(entry.DeclarableComments), "DeclarableComments",
                    ValidationMessageType.Warning, ValidationMessages.FinalReportWithNoDeclarableComments);
            }
            else
            { 
            //DeclarableComment should not be blank
            ctx.ValidateStringNotEmpty(entry.DeclarableComments, "DeclarableComments", ValidationMessageType.Info, ValidationMessages.DeclarableCommentsIsBlank);
        }
        }
    }
}
