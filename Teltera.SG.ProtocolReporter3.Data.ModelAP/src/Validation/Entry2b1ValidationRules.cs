/*
 * Checks one fuel-cycle research project entry: its fuel-cycle stages, locations, foreign
 * collaborations, in-state organizations, descriptive text and project dates. Two private helpers
 * hold the checks that need custom logic and write straight to the context through AddResult, and
 * ExecuteRuleSet chains them with the generic ValidationContext checks. Only the stages, the
 * locations, the description and the final-entry date rule produce errors. Most other gaps are
 * suggestions, and a start date after the end date is a warning.
 */
using System;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    public static class Entry2b1ValidationRules
    {
        private static void FuelCycleStagesIsBlank(Entry2b1 entry, ValidationContext ctx)
        {
            // The list counts as blank when it is null, empty or holds only null or whitespace
            // strings. For example, { "", "  " } fails, while { "", "x" } passes because one entry
            // has text.
            if (entry.FuelCycleStages == null || !entry.FuelCycleStages.Any(fcs=>!String.IsNullOrWhiteSpace(fcs)))
            {
                ctx.AddResult("FuelCycleStages", ValidationMessageType.Error, ModelAPValidationMessages.FuelCycleStagesIsBlank);
            }
        }

        private static void ProjectEndDateAndFinalEntry(Entry2b1 entry, ValidationContext ctx)
        {
            // The end-date rule applies only to entries marked as the final report; all other
            // entries skip it.
            if (!entry.FinalReport) return;

            if (entry.ProjectEndPeriod == null || !entry.ProjectEndPeriod.IsValidDate)
            {
                ctx.AddResult("ProjectEndPeriod", ValidationMessageType.Error, ModelAPValidationMessages.FinalEntryWithNoProjectEndDate);
                // Returning here keeps ToDateTime from being called on a missing or invalid end
                // date, and it avoids a second error on the same field.
                return;
            }

            // With no reporting period end there is nothing to compare against, so no error is
            // raised. An end date equal to the period end also passes, because the test is
            // strictly greater than.
            if (entry.ReportingPeriodEnd != null &&
                entry.ProjectEndPeriod.ToDateTime() > entry.ReportingPeriodEnd.Value)
            {
                ctx.AddResult("ProjectEndPeriod", ValidationMessageType.Error, ModelAPValidationMessages.ProjectEndDateOfFinalEntryAfterReportingPeriodEnd);
            }
        }

        /// <summary>
        /// Runs every check for the entry in turn, and no check stops the ones after it.
        /// </summary>
        public static void ExecuteRuleSet(Entry2b1 entry, ValidationContext ctx)
        {
            FuelCycleStagesIsBlank(entry, ctx);

            // Having no locations at all is an Error, unlike the two collections below, where an
            // empty list is only a Suggestion; a single blank item is a Warning in all three.
            ctx.ValidateCollection(entry.Locations, LocationValidationRules.ExecuteRuleSet, LocationValidationRules.IsEmpty, "Locations",
                FormLabels.Location, ValidationMessageType.Warning, ValidationMessages.LocationIsBlank, 
                ValidationMessageType.Error, ValidationMessages.LocationsIsBlank);

            ctx.ValidateCollection(entry.ForeignCollaboration, ForeignCollaborationValidationRules.ExecuteRuleSet, ForeignCollaborationValidationRules.IsEmpty,
                                    "ForeignCollaboration", FormLabels.ForeignCollaboration, ValidationMessageType.Warning,
                                    ValidationMessages.ForeignCollabIsBlank, ValidationMessageType.Info, ValidationMessages.ForeignCollabsIsBlank);

            ctx.ValidateCollection(entry.Organizations, OrganizationInvolvementValidationRules.ExecuteRuleSet, OrganizationInvolvementValidationRules.IsEmpty,
                                    "Organizations", FormLabels.InStateOrganizations, ValidationMessageType.Warning,
                                    ValidationMessages.OrgInvolvementIsBlank, ValidationMessageType.Info, ValidationMessages.OrgInvolvementsIsBlank);

            ctx.ValidateStringNotEmpty(entry.ProjectTitle, "ProjectTitle", ValidationMessageType.Info,
                                       ModelAPValidationMessages.ProjectTitleIsBlank);

            ctx.ValidateStringNotEmpty(entry.ProjectID, "ProjectID", ValidationMessageType.Info,
                                       ModelAPValidationMessages.ProjectIDIsBlank);

            // Description is the only text field whose absence is an Error; the other text fields
            // here raise suggestions.
            ctx.ValidateStringNotEmpty(entry.Description, "Description", ValidationMessageType.Error,
                                       ModelAPValidationMessages.DescriptionIsBlank);

            ctx.ValidateStringNotEmpty(entry.Objectives, "Objectives", ValidationMessageType.Info,
                                       ModelAPValidationMessages.ObjectivesIsBlank);

            ctx.ValidateStringNotEmpty(entry.DegreeToWhichObjectivesMet, "DegreeToWhichObjectivesMet", ValidationMessageType.Info,
                                       ModelAPValidationMessages.DegreeMetIsBlank);

            ctx.ValidateStringNotEmpty(entry.IntendedApplication, "IntendedApplication", ValidationMessageType.Info,
                                       ModelAPValidationMessages.IntendedApplicationIsBlank);

            //If the FinalEntry checkbox is checked, then the ProjectEndDate must also be valid
            ProjectEndDateAndFinalEntry(entry, ctx);

            //The following are EXPECTED, but not REQUIRED
            //Project Start Date
            ctx.ValidateConditionIsTrue(entry.ProjectStartPeriod != null && entry.ProjectStartPeriod.IsValidDate, "ProjectStartPeriod", ValidationMessageType.Info,
                                        ModelAPValidationMessages.ProjectStartDateIsBlank);

            //Project End Date
            ctx.ValidateConditionIsTrue(entry.ProjectEndPeriod != null && entry.ProjectEndPeriod.IsValidDate, "ProjectEndPeriod", ValidationMessageType.Info,
                                        ModelAPValidationMessages.ProjectEndDateIsBlank);

            // For a final entry with no valid end date, ProjectEndPeriod collects both the Error
            // from the helper and the Suggestion from the end-date check above.
            ctx.ValidateDateWithinReasonableRange(entry.ProjectStartPeriod, "ProjectStartPeriod");
            ctx.ValidateDateWithinReasonableRange(entry.ProjectEndPeriod, "ProjectEndPeriod");

            // A start date after the end date is only a Warning, and it is reported on
            // ProjectStartPeriod.
            ctx.ValidateValidDateRange(entry.ProjectStartPeriod, entry.ProjectEndPeriod, "ProjectStartPeriod", ValidationMessageType.Warning,
                                       ModelAPValidationMessages.ProjectStartDateAfterProjectEndDate);
        }
    }
}
