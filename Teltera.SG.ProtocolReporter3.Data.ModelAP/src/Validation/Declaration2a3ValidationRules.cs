/*
 * Runs the Declaration2a3 field checks in a fixed order against one context, but only when
 * CanValidate allows it.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
	public static class Declaration2a3ValidationRules
    {
        public static void ExecuteRuleSet(Declaration2a3 dec, ValidationContext ctx)
        {
			// Every check runs even after an earlier one reports an error, so one declaration can
			// collect several findings. These can include separate lookup and pairing warnings for
			// the same site.
			if (Declaration2a3FieldsValidator.CanValidate(dec)) {
				Declaration2a3FieldsValidator.ValidateSiteNameField(dec.SiteName, ctx);
				Declaration2a3FieldsValidator.ValidateSiteCodeField(dec.SiteCode, ctx);
				Declaration2a3FieldsValidator.ValidateWorkingHoursField(dec.WorkingHours, ctx);
				Declaration2a3FieldsValidator.ValidateSiteHolidaysField(dec.SiteHolidays, ctx);
				Declaration2a3FieldsValidator.ValidateSiteAddressField(dec.SiteAddress, ctx);
				Declaration2a3FieldsValidator.ValidateCoordinatesField(dec.Coordinates, ctx);
				Declaration2a3FieldsValidator.ValidateDuplicateBuildingIDs(dec, ctx);
				Declaration2a3FieldsValidator.ValidateMatchingSiteNameAndCode(dec, ctx);
			}
		}
	}
}
