using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class GpsLocationValidationRules
    {
        /// <summary>
        /// Executes rules against the specified PR3Location parameter.
        /// </summary>
        /// <param name="location">The PR3Location to validate.</param>
        /// <param name="ctx">The validation context in which the condition(s) will be evaluated.</param>
        public static void ExecuteRuleSet(PR3Location location, ValidationContext ctx)
        {
            ctx.ValidateStringNotEmpty(location.Name, "Name", ValidationMessageType.Error, ValidationMessages.LocationNameIsBlank);
            ctx.ValidateStringNotEmpty(location.Address, "Address", ValidationMessageType.Warning, ValidationMessages.LocationAddressIsBlank);
            ctx.ValidateStringNotEmpty(location.FacilityLofCode, "FacilityLofCode", ValidationMessageType.Info,
                ValidationMessages.LocationFacilityLOFIsBlank);
            ctx.ValidateObject(location.Coordinates, GeoCoordinatesValidationRules.ExecuteRuleSet, GeoCoordinatesValidationRules.IsEmpty,
                "Coordinates", ValidationMessages.LocationCoordinates, ValidationMessageType.Error, ValidationMessages.LocationCoordinatesIsBlank);
        }

        /// <summary>
        /// Determines whether the specified PR3Location is empty.
        /// </summary>
        /// <param name="validationObject">PR3Location being validated.</param>
        public static bool IsEmpty(PR3Location validationObject)
        {
            if (validationObject == null)
            {
                return true;
            }

            //NOTE: The location identifier is intentionally ignored here.  It is an internally used ID, and provides no clues as to whether the
            //      user actually entered any information.

            return ((string.IsNullOrWhiteSpace(validationObject.Address))
                && (string.IsNullOrWhiteSpace(validationObject.FacilityLofCode))
                && (string.IsNullOrWhiteSpace(validationObject.Name))
                && (GeoCoordinatesValidationRules.IsEmpty(validationObject.Coordinates)));
        }
    }
}
