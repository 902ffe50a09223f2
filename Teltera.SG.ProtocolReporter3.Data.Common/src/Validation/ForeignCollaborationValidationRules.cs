using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class ForeignCollaborationValidationRules
    {
        /// <summary>
        /// Determines whether the specified ForeignCollaboration object is empty.
        /// </summary>
        /// <param name="obj">The ForeignCollaboration object to check.</param>
        public static bool IsEmpty(ForeignCollaboration obj)
        {
            if (obj == null)
            {
                return true;
            }

            return ((string.IsNullOrWhiteSpace(obj.State))
                && (string.IsNullOrWhiteSpace(obj.Organization))
                && (string.IsNullOrWhiteSpace(obj.Address))
                && (string.IsNullOrWhiteSpace(obj.Involvement)));
        }

        /// <summary>
        /// Executes rules against the specified ForeignCollaboration parameter.
        /// </summary>
        /// <param name="obj">The ForeignCollaboration to validate.</param>
        /// <param name="ctx">The validation context in which the condition(s) will be evaluated.</param>
        public static void ExecuteRuleSet(ForeignCollaboration obj, ValidationContext ctx)
        {
            ctx.ValidateLookupData(obj.State, "State", "States", "Name",
                ValidationMessageType.Warning, ValidationMessages.StateNotFoundInLookup);
            ctx.ValidateStringNotEmpty(obj.State, "State", ValidationMessageType.Error, ValidationMessages.ForeignCollabStateIsBlank);
            ctx.ValidateStringNotEmpty(obj.Organization, "Organization", ValidationMessageType.Error, ValidationMessages.ForeignCollabOrgIsBlank);
            ctx.ValidateStringNotEmpty(obj.Address, "Address", ValidationMessageType.Error, ValidationMessages.ForeignCollabAddressIsBlank);
            ctx.ValidateStringNotEmpty(obj.Involvement, "Involvement", ValidationMessageType.Warning, ValidationMessages.ForeignCollabInvolvementIsBlank);
        }
    }
}
