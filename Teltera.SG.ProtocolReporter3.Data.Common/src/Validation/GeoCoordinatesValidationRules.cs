/*
 * Checks a latitude/longitude pair: each side needs both a value and a hemisphere, and each parsed
 * value must lie within its degree range. ExecuteRuleSet runs the two presence checks and then the
 * two range checks, all writing into the shared ValidationContext. IsEmpty lets callers skip a
 * pair that is entirely blank.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class GeoCoordinatesValidationRules
    {
    
        #region // Private Methods //

        /// <summary>
        /// Records separate errors for a blank latitude string and an unset hemisphere, so both can
        /// appear together.
        /// </summary>
        private static void LatitudeIsBlankOrIncomplete(GeoCoordinates coord, ValidationContext ctx)
        {
            ctx.ValidateConditionIsTrue(!String.IsNullOrWhiteSpace(coord.Latitude),
                "Latitude", ValidationMessageType.Error, ValidationMessages.GeoCoordinatesLatIsBlank);
            ctx.ValidateConditionIsTrue(coord.LatitudeHemisphere.HasValue,
                "LatitudeHemisphere", ValidationMessageType.Error, ValidationMessages.GeoCoordinatesLatHemisphereIsBlank);
        }
        private static void LongitudeIsBlankOrIncomplete(GeoCoordinates coord, ValidationContext ctx)
        {
            ctx.ValidateConditionIsTrue(!String.IsNullOrWhiteSpace(coord.Longitude),
                "Longitude", ValidationMessageType.Error, ValidationMessages.GeoCoordinatesLonIsBlank);                
            ctx.ValidateConditionIsTrue(coord.LongitudeHemisphere.HasValue,
                "LongitudeHemisphere", ValidationMessageType.Error, ValidationMessages.GeoCoordinatesLonHemisphereIsBlank);
        }
        /// <summary>
        /// Only the parsed Degrees are tested, and the range 0 to 90 is inclusive, so 90 passes and
        /// 90.5 fails with LatitudeGreaterThan90.
        /// </summary>
        private static void LatitudeMustBeWithinRange(GeoCoordinates coord, ValidationContext ctx)
        {
            int latitudeMaxDegrees = 90;  //semantic rule for latitude
            GeoCoordinates.CoordinateParseResult? parsedLat = GeoCoordinates.ParseCoordinate(coord.Latitude);
            // When parsing yields no value, the range checks are skipped, and this method adds no
            // message.
            if (!parsedLat.HasValue)
                return;

            // A sign is not accepted: degrees of -10 fail with LatitudeLessThanZero.
            ctx.ValidateConditionIsFalse(parsedLat.Value.Degrees < 0M,
                "Latitude", ValidationMessageType.Error, ValidationMessages.LatitudeLessThanZero);
            ctx.ValidateConditionIsFalse(parsedLat.Value.Degrees > latitudeMaxDegrees,
                "Latitude", ValidationMessageType.Error, ValidationMessages.LatitudeGreaterThan90);
        }
        /// <summary>
        /// Same shape as the latitude check, with an inclusive range of 0 to 180, so 180 passes and
        /// 181 fails.
        /// </summary>
        private static void LongitudeMustBeWithinRange(GeoCoordinates coord, ValidationContext ctx)
        {
            int longitudeMaxDegrees = 180;
            GeoCoordinates.CoordinateParseResult? parsedLon = GeoCoordinates.ParseCoordinate(coord.Longitude);
            if (!parsedLon.HasValue)
                return;

            ctx.ValidateConditionIsFalse(parsedLon.Value.Degrees < 0M, 
                "Longitude", ValidationMessageType.Error, ValidationMessages.LongitudeLessThanZero);
            ctx.ValidateConditionIsFalse(parsedLon.Value.Degrees > longitudeMaxDegrees, 
                "Longitude", ValidationMessageType.Error, ValidationMessages.LongitudeGreaterThan180);
        }

        #endregion // /Private Methods //

        #region // Public Methods //

        /// <summary>
        /// Determines whether the specified GeoCoordinates object is empty.
        /// </summary>
        /// <param name="validationObject">The GeoCoordinates object to check.</param>
        public static bool IsEmpty(GeoCoordinates validationObject)
        {
            // Null counts as empty, which lets the location IsEmpty checks pass a missing
            // Coordinates object straight through.
            if (validationObject == null)
            {
                return true;
            }

            // The object is empty only when both strings are blank and neither hemisphere has a
            // value, so a hemisphere on its own makes it non-empty.
            return ((string.IsNullOrWhiteSpace(validationObject.Latitude))
                    && (string.IsNullOrWhiteSpace(validationObject.Longitude))
                    && (validationObject.LatitudeHemisphere == null)
                    && (validationObject.LongitudeHemisphere == null));
        }

        /// <summary>
        /// Executes rules against the specified GeoCoordinates parameter.
        /// </summary>
        /// <param name="coord">The GeoCoordinates to validate.</param>
        /// <param name="ctx">The validation context in which the condition(s) will be evaluated.</param>
        public static void ExecuteRuleSet(GeoCoordinates coord, ValidationContext ctx)
        {
            // All four checks always run without stopping early. A latitude whose parsed degrees
            // are 95 and that has no hemisphere therefore gets both a hemisphere error and an
            // out-of-range error.
            LatitudeIsBlankOrIncomplete(coord, ctx);
            LongitudeIsBlankOrIncomplete(coord, ctx);
            LatitudeMustBeWithinRange(coord, ctx);
            LongitudeMustBeWithinRange(coord, ctx);            
        }

        #endregion // /Public Methods //
    }
}
