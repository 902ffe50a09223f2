/*
 * Checks an Entry2a10: its fuel cycle stages, foreign collaborations, in-state organizations, plan
 * type and plan description. The stage check is done here, while the two collections go through
 * the context with their own item rule sets and emptiness tests. All results go to the same
 * context under the entry's property names.
 */
using System.Linq;

using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    public static class Entry2a10ValidationRules
    {
        private static void FuelCycleStagesIsBlank(Entry2a10 entry, ValidationContext ctx)
        {
            // The stages count as blank when the list is null, empty or holds only blank strings.
            // For example, {"", " "} is an error but {"", "A"} is not.
            if (entry.FuelCycleStages == null || !entry.FuelCycleStages.Any(fcs => !string.IsNullOrWhiteSpace(fcs))) {
                ctx.AddResult(nameof(Entry2a10.FuelCycleStages), ValidationMessageType.Error, ModelAPValidationMessages.FuelCycleStagesIsBlank);
            }
        }

        public static void ExecuteRuleSet(Entry2a10 entry, ValidationContext ctx)
        {
			FuelCycleStagesIsBlank(entry, ctx);
			// The context receives the collaboration rule set, its IsEmpty test and two gradings.
			// One is a Warning with ForeignCollabIsBlank and the other an Information with
			// ForeignCollabsIsBlank.
			ctx.ValidateCollection(
				entry.Collaboration, 
				ForeignCollaborationValidationRules.ExecuteRuleSet, 
				ForeignCollaborationValidationRules.IsEmpty, 
				nameof(Entry2a10.Collaboration), 
				FormLabels.ForeignCollaboration, 
				ValidationMessageType.Warning, Common.Validation.ValidationMessages.ForeignCollabIsBlank, 
				ValidationMessageType.Info, Common.Validation.ValidationMessages.ForeignCollabsIsBlank);

			// Organizations follow the same pattern, except that the collection-level message
			// comes from ModelAPValidationMessages rather than from the common messages.
			ctx.ValidateCollection(
				entry.Organizations, 
				OrganizationInvolvementValidationRules.ExecuteRuleSet, 
				OrganizationInvolvementValidationRules.IsEmpty, 
				nameof(Entry2a10.Organizations), 
				FormLabels.InStateOrganizations, 
				ValidationMessageType.Warning, Common.Validation.ValidationMessages.OrgInvolvementIsBlank,
				ValidationMessageType.Info, ModelAPValidationMessages.InstateOrganizationsIsBlank);

			// An empty plan type or plan description is an error, a stricter grade than the
			// Warning and Information passed for the collections above.
			ctx.ValidateStringNotEmpty(entry.PlanType, nameof(Entry2a10.PlanType), ValidationMessageType.Error, ModelAPValidationMessages.PlanTypeIsBlank);
			ctx.ValidateStringNotEmpty(entry.PlanDescription, nameof(Entry2a10.PlanDescription), ValidationMessageType.Error, ModelAPValidationMessages.PlanDescriptionIsBlank);
		}
    }
}
