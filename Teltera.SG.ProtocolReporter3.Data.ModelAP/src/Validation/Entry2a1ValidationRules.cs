/*
 * Checks a research-project entry (Entry2a1) by running a fixed sequence of rules, each of which
 * adds its findings to the shared ValidationContext rather than returning them. ExecuteRuleSet is
 * the only entry point. It calls two private helpers for rules that need branching and hands the
 * rest to ctx helpers and to the rule sets of the nested location, foreign-collaboration and
 * organization collections. Severities differ by field: blank fuel-cycle stages, a blank
 * description and missing locations are errors, while most other blank text is only informational.
 */
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation {
    public static class Entry2a1ValidationRules {
        /// <summary>
        /// Passes only when FuelCycleStages holds at least one entry that is not null, empty or
        /// whitespace. A null list, an empty list or a list such as {"", "  "} each add one Error
        /// on "FuelCycleStages".
        /// </summary>
        private static void FuelCycleStagesIsBlank(Entry2a1 entry, ValidationContext ctx) {
            // At least one non empty stage must be defined
            if (entry.FuelCycleStages == null || !entry.FuelCycleStages.Any(fcs => !string.IsNullOrWhiteSpace(fcs))) {
                ctx.AddResult("FuelCycleStages", ValidationMessageType.Error, ModelAPValidationMessages.FuelCycleStagesIsBlank);
            }
            
        }

        /// <summary>
        /// Runs only for entries marked as the final report. A missing or invalid end period is an
        /// Error. Otherwise an end date later than ReportingPeriodEnd is an Error. Equal dates pass
        /// because the comparison is strict, and a null ReportingPeriodEnd skips the comparison.
        /// </summary>
        private static void ProjectEndDateAndFinalEntry(Entry2a1 entry, ValidationContext ctx) {
            if (!entry.FinalReport) {
                return;
            }

            if (entry.ProjectEndPeriod == null || !entry.ProjectEndPeriod.IsValidDate) {
                ctx.AddResult("ProjectEndPeriod", ValidationMessageType.Error, ModelAPValidationMessages.FinalEntryWithNoProjectEndDate);
                // Returning here keeps ToDateTime from being called on a null or invalid period.
                return;
            }

            if (entry.ReportingPeriodEnd != null) { 

                if (entry.ProjectEndPeriod.ToDateTime() > entry.ReportingPeriodEnd.Value) {
                    ctx.AddResult("ProjectEndPeriod", ValidationMessageType.Error, ModelAPValidationMessages.ProjectEndDateOfFinalEntryAfterReportingPeriodEnd);
                }
            }
        }
        
        public static void ExecuteRuleSet(Entry2a1 entry, ValidationContext ctx) {
            FuelCycleStagesIsBlank(entry, ctx);
            // Locations use the address-not-required variant of the location rules. The first
            // severity and message pair goes with a blank item (Warning) and the second with a
            // blank collection (Error), so at least one location is expected.
            ctx.ValidateCollection(entry.Locations, LocationValidationRules.ExecuteRuleSet_AddressNotRequired, LocationValidationRules.IsEmpty, "Locations",
                FormLabels.Location, ValidationMessageType.Warning, ValidationMessages.LocationIsBlank, ValidationMessageType.Error, ValidationMessages.LocationsIsBlank);
            
            // Foreign collaboration and organizations are optional. An empty collection yields
            // only Info, while a blank item inside it is a Warning.
            ctx.ValidateCollection(entry.ForeignCollaboration, ForeignCollaborationValidationRules.ExecuteRuleSet, ForeignCollaborationValidationRules.IsEmpty, "ForeignCollaboration",
                FormLabels.ForeignCollaboration, ValidationMessageType.Warning, ValidationMessages.ForeignCollabIsBlank, ValidationMessageType.Info, ValidationMessages.ForeignCollabsIsBlank);
            
            ctx.ValidateCollection(entry.Organizations, OrganizationInvolvementValidationRules.ExecuteRuleSet, OrganizationInvolvementValidationRules.IsEmpty, "Organizations",
                FormLabels.InStateOrganizations, ValidationMessageType.Warning, ValidationMessages.OrgInvolvementIsBlank, ValidationMessageType.Info,
                ValidationMessages.OrgInvolvementsIsBlank);

            ctx.ValidateStringNotEmpty(entry.ProjectTitle, "ProjectTitle", ValidationMessageType.Info, ModelAPValidationMessages.ProjectTitleIsBlank);
            ctx.ValidateStringNotEmpty(entry.ProjectID, "ProjectID", ValidationMessageType.Info, ModelAPValidationMessages.ProjectIDIsBlank);
            ctx.ValidateStringNotEmpty(entry.RelationshipOfActivityToState, "RelationshipOfActivityToState", ValidationMessageType.Info, ModelAPValidationMessages.RelationshipOfActivityToStateIsBlank);
            
            // Description is the only free-text field here whose absence is an Error.
            ctx.ValidateStringNotEmpty(entry.Description, "Description", ValidationMessageType.Error, ModelAPValidationMessages.DescriptionIsBlank);
            ctx.ValidateStringNotEmpty(entry.Objectives, "Objectives", ValidationMessageType.Info, ModelAPValidationMessages.ObjectivesIsBlank);
            ctx.ValidateStringNotEmpty(entry.DegreeToWhichObjectivesMet, "DegreeToWhichObjectivesMet", ValidationMessageType.Info, ModelAPValidationMessages.DegreeMetIsBlank);
            ctx.ValidateStringNotEmpty(entry.IntendedApplication, "IntendedApplication", ValidationMessageType.Info, ModelAPValidationMessages.IntendedApplicationIsBlank);
            
            // For a final entry with no valid end period, this adds an Error on
            // "ProjectEndPeriod", and the check below adds an Info on the same field, so both can
            // appear together.
            ProjectEndDateAndFinalEntry(entry, ctx);

            ctx.ValidateConditionIsTrue(entry.ProjectStartPeriod != null && entry.ProjectStartPeriod.IsValidDate, "ProjectStartPeriod", ValidationMessageType.Info, ModelAPValidationMessages.ProjectStartDateIsBlank);
            ctx.ValidateConditionIsTrue(entry.ProjectEndPeriod != null && entry.ProjectEndPeriod.IsValidDate, "ProjectEndPeriod", ValidationMessageType.Info, ModelAPValidationMessages.ProjectEndDateIsBlank);
            // Both periods are passed even when null or invalid. How those cases are treated is
            // decided inside ValidationContext.
            ctx.ValidateDateWithinReasonableRange(entry.ProjectStartPeriod, "ProjectStartPeriod");
            ctx.ValidateDateWithinReasonableRange(entry.ProjectEndPeriod, "ProjectEndPeriod");
            // A start period later than the end period is reported as a Warning against
            // "ProjectStartPeriod".
            ctx.ValidateValidDateRange(entry.ProjectStartPeriod, entry.ProjectEndPeriod, "ProjectStartPeriod", ValidationMessageType.Warning, ModelAPValidationMessages.ProjectStartDateAfterProjectEndDate);
        }
    }
}
