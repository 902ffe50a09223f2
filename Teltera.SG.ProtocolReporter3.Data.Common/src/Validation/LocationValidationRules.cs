/*
 * Validates a PR3Location that carries building details. Required and optional text fields are
 * checked at fixed severities, coordinates are handed to GeoCoordinatesValidationRules, and a
 * building name and ID that are both filled in are matched against the Buildings lookup. The two
 * public rule sets differ only in how a blank address is graded: Error in one, Info in the other.
 * IsEmpty lets callers tell an untouched location from a partly entered one.
 */
using System.Collections.Generic;
using System.Data;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class LocationValidationRules
    {
        #region // Private Methods //

        /// <summary>
        /// Runs after the field checks in both rule sets and adds at most one warning.
        /// </summary>
        private static void ValidateMatchingBuildingNameAndID(PR3Location location, ValidationContext ctx)
        {
            if (!LookupManager.IsInitialized)
            {
                //don't attempt to verify things when the lookup manager is not initialized.  This means
                //  that we don't have any lookups available - some books and estab reports don't capture lookups
                return;
            }

            //if both name and id are populated, they have to match
            if ((!string.IsNullOrWhiteSpace(location.Building)) && (!string.IsNullOrWhiteSpace(location.BuildingID)))
            {
                // Both values go into one query, so a row must carry this ID and this name
                // together. A valid ID paired with another building's name finds no row.
                var criteria = new Dictionary<string, object> {
                        { "BuildingID", location.BuildingID },
                        { "BuildingName", location.Building }
                    };
                DataRow buildingRow = LookupHelpers.GetRowByQuery("Buildings", criteria);

                // A null row means the name and ID do not form a pair in the lookup. The message
                // is formatted with the building name first and then the ID.
                ctx.ValidateConditionIsTrue(buildingRow != null, "Building", ValidationMessageType.Warning,
                    string.Format(ValidationMessages.LocationBuildingNameDoesNotMatchBuildingID, location.Building, location.BuildingID));
            }
        }

        #endregion


        /// <summary>
        /// Executes rules against the specified PR3Location parameter.
        /// </summary>
        /// <param name="location">The PR3Location to validate.</param>
        /// <param name="ctx">The validation context in which the condition(s) will be evaluated.</param>
        public static void ExecuteRuleSet(PR3Location location, ValidationContext ctx)
        {
            // A blank Name or Address is an error, a blank Building is a warning, and the
            // remaining text fields are only informational.
            ctx.ValidateStringNotEmpty(location.Name, "Name", ValidationMessageType.Error, ValidationMessages.LocationNameIsBlank);
            ctx.ValidateStringNotEmpty(location.Address, "Address", ValidationMessageType.Error, ValidationMessages.LocationAddressIsBlank);
            ctx.ValidateStringNotEmpty(location.Building, "Building", ValidationMessageType.Warning, ValidationMessages.LocationBuildingIsBlank);
            ctx.ValidateStringNotEmpty(location.BuildingID, "BuildingID", ValidationMessageType.Info, ValidationMessages.LocationBuildingIDIsBlank);
            ctx.ValidateStringNotEmpty(location.Room, "Room", ValidationMessageType.Info, ValidationMessages.LocationRoomIsBlank);
            ctx.ValidateStringNotEmpty(location.Subarea, "Subarea", ValidationMessageType.Info, ValidationMessages.LocationSubareaIsBlank);
            ctx.ValidateStringNotEmpty(location.FacilityLofCode, "FacilityLofCode", ValidationMessageType.Info, 
                ValidationMessages.LocationFacilityLOFIsBlank);
            // Coordinates go to ValidateObject with the GeoCoordinates rule set and emptiness test
            // passed as delegates, and a blank pair is graded as a warning here.
            ctx.ValidateObject(location.Coordinates, GeoCoordinatesValidationRules.ExecuteRuleSet, GeoCoordinatesValidationRules.IsEmpty,
                "Coordinates", ValidationMessages.LocationCoordinates, ValidationMessageType.Warning, ValidationMessages.LocationCoordinatesIsBlank);

            // The building cross-check does nothing when either building field is blank, so it
            // never repeats the blank-field messages above.
            ValidateMatchingBuildingNameAndID(location, ctx);
        }
        /// <summary>
        /// Runs the same checks as ExecuteRuleSet, except that a blank Address drops from Error to
        /// Info. Keep the two lists in step when adding a rule.
        /// </summary>
        public static void ExecuteRuleSet_AddressNotRequired(PR3Location location, ValidationContext ctx)
        {
            ctx.ValidateStringNotEmpty(location.Name, "Name", ValidationMessageType.Error, ValidationMessages.LocationNameIsBlank);
            ctx.ValidateStringNotEmpty(location.Address, "Address", ValidationMessageType.Info, ValidationMessages.LocationAddressIsBlank);
            ctx.ValidateStringNotEmpty(location.Building, "Building", ValidationMessageType.Warning, ValidationMessages.LocationBuildingIsBlank);
            ctx.ValidateStringNotEmpty(location.BuildingID, "BuildingID", ValidationMessageType.Info, ValidationMessages.LocationBuildingIDIsBlank);
            ctx.ValidateStringNotEmpty(location.Room, "Room", ValidationMessageType.Info, ValidationMessages.LocationRoomIsBlank);
            ctx.ValidateStringNotEmpty(location.Subarea, "Subarea", ValidationMessageType.Info, ValidationMessages.LocationSubareaIsBlank);
            ctx.ValidateStringNotEmpty(location.FacilityLofCode, "FacilityLofCode", ValidationMessageType.Info, 
                ValidationMessages.LocationFacilityLOFIsBlank);
            ctx.ValidateObject(location.Coordinates, GeoCoordinatesValidationRules.ExecuteRuleSet, GeoCoordinatesValidationRules.IsEmpty,
                "Coordinates", ValidationMessages.LocationCoordinates, ValidationMessageType.Warning, ValidationMessages.LocationCoordinatesIsBlank);

            ValidateMatchingBuildingNameAndID(location, ctx);
        }

        /// <summary>
        /// Determines whether the specified PR3Location is empty.
        /// </summary>
        /// <param name="validationObject">PR3Location being validated.</param>
        public static bool IsEmpty(PR3Location validationObject)
        {
            // Null is empty. Otherwise all seven text fields must be blank and the coordinates
            // empty under GeoCoordinatesValidationRules.IsEmpty, so a hemisphere on its own makes
            // the location non-empty.
            if (validationObject == null)
            {
                return true;
            }

            //NOTE: The location identifier is intentionally ignored here.  It is an internally used ID, and provides no clues as to whether the
            //      user actually entered any information.

            return ((string.IsNullOrWhiteSpace(validationObject.Address))
                && (string.IsNullOrWhiteSpace(validationObject.Building))
                && (string.IsNullOrWhiteSpace(validationObject.BuildingID))
                && (string.IsNullOrWhiteSpace(validationObject.Room))
                && (string.IsNullOrWhiteSpace(validationObject.Subarea))
                && (string.IsNullOrWhiteSpace(validationObject.FacilityLofCode))
                && (string.IsNullOrWhiteSpace(validationObject.Name))
                && (GeoCoordinatesValidationRules.IsEmpty(validationObject.Coordinates)));
        }
    }
}
