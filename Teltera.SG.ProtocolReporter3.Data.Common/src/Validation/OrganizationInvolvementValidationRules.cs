using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class OrganizationInvolvementValidationRules
    {
        /// <summary>
        /// Determines whether the specified OrganizationInvolvement object is empty.
        /// </summary>
        /// <param name="obj">The OrganizationInvolvement object to check.</param>
        public static bool IsEmpty(OrganizationInvolvement obj)
        {
            if (obj == null)
            {
                return true;
            }

            //NOTE: The parent entry property is ignored here - it is an internal ID that will always be set.
            return ((string.IsNullOrWhiteSpace(obj.BriefDescription)) && (string.IsNullOrWhiteSpace(obj.Organization)));
        }

        /// <summary>
        /// Executes rules against the specified OrganizationInvolvement parameter.
        /// </summary>
        /// <param name="obj">The OrganizationInvolvement to validate.</param>
        /// <param name="ctx">The validation context in which the condition(s) will be evaluated.</param>
        public static void ExecuteRuleSet(OrganizationInvolvement obj, ValidationContext ctx)
        {
            ctx.ValidateStringNotEmpty(obj.Organization, "Organization", ValidationMessageType.Error, ValidationMessages.OrgInvolvementOrgIsBlank);
            ctx.ValidateStringNotEmpty(obj.BriefDescription, "BriefDescription", ValidationMessageType.Error, ValidationMessages.OrgInvolvementInvolvementIsBlank);
        }
    }
}
