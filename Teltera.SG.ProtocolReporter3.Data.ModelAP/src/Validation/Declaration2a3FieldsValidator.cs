/*
 * Checks the site fields of a Declaration2a3 and records each finding on the shared
 * ValidationContext. Each finding is filed under the property it concerns and graded as an error,
 * a warning or information. CanValidate decides whether any check applies, and
 * Declaration2a3ValidationRules then calls the field checks one after another on the same context,
 * so findings pile up. The site name and code are checked against the SiteNames lookup, first each
 * on its own and then as a pair. Building IDs are compared across all entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
	public static class Declaration2a3FieldsValidator
	{
		/// <summary>
		/// Applications are always checked, but an additional protocol report is checked only when
		/// it has at least one entry. An empty report therefore gets no site findings at all.
		/// </summary>
		public static bool CanValidate(Declaration2a3 declaration)
		{
			return declaration.DeclarationType == PR3DeclarationType.NewInformation 
				|| (declaration.DeclarationType == PR3DeclarationType.NoChange && declaration.Entries.Any());
			
		}

		public static void ValidateSiteNameField(string value, ValidationContext ctx)
		{
			// A blank name is an error, and the early return means the lookup check never runs on
			// blank input.
			if (string.IsNullOrWhiteSpace(value)) {
				ctx.AddResult(nameof(Declaration2a3.SiteName), ValidationMessageType.Error, ModelAPValidationMessages.SiteNameIsBlank);
				return;
			}

			// A name that is present but is not a key in SiteNames is only a warning, so such
			// names can still be submitted.
			if (!ValidationHelpers.IsLookupKey("SiteNames", value)) {
				ctx.AddResult(nameof(Declaration2a3.SiteName), ValidationMessageType.Warning, ModelAPValidationMessages.SiteNameNotFoundInLookup);
			}
		}

		public static void ValidateSiteCodeField(string value, ValidationContext ctx)
		{
			// Unlike the name, a blank code is only a warning, and the return again skips the
			// lookup check.
			if (string.IsNullOrWhiteSpace(value)) {
				ctx.AddResult(nameof(Declaration2a3.SiteCode), ValidationMessageType.Warning, ModelAPValidationMessages.SiteCodeIsBlank);
				return;
			}

			// The code is looked up in the SiteCode column on its own, whatever name was entered.
			// ValidateMatchingSiteNameAndCode checks whether the two belong together.
			if (!ValidationHelpers.IsLookupData("SiteNames", "SiteCode", value)) {
				ctx.AddResult(nameof(Declaration2a3.SiteCode), ValidationMessageType.Warning, ModelAPValidationMessages.SiteCodeNotFoundInLookup);
			}
		}

		public static void ValidateWorkingHoursField(string value, ValidationContext ctx)
		{
			// Working hours, holidays and address are optional, so a blank value gives only an
			// Information result and nothing else is checked.
			if (string.IsNullOrWhiteSpace(value)) {
				ctx.AddResult(nameof(Declaration2a3.WorkingHours), ValidationMessageType.Info, ModelAPValidationMessages.WorkingHoursIsBlank);
			}
		}

		public static void ValidateSiteHolidaysField(string value, ValidationContext ctx)
		{
			if (string.IsNullOrWhiteSpace(value)) {
				ctx.AddResult(nameof(Declaration2a3.SiteHolidays), ValidationMessageType.Info, ModelAPValidationMessages.SiteHolidaysIsBlank);
			}
		}

		public static void ValidateSiteAddressField(string value, ValidationContext ctx)
		{
			if (string.IsNullOrWhiteSpace(value)) {
				ctx.AddResult(nameof(Declaration2a3.SiteAddress), ValidationMessageType.Info, ModelAPValidationMessages.SiteAddressIsBlank);
			}
		}

		public static void ValidateCoordinatesField(GeoCoordinates value, ValidationContext ctx)
		{
		    // The coordinates rule set and its emptiness test go to the context together with a
		    // Warning and the blank-coordinates message. Any results are filed under Coordinates.
		    ctx.ValidateObject<GeoCoordinates>(
		        value,
                GeoCoordinatesValidationRules.ExecuteRuleSet,
                GeoCoordinatesValidationRules.IsEmpty,
                nameof(Declaration2a3.Coordinates),
                FormLabels.Coordinates,
                ValidationMessageType.Warning, ModelAPValidationMessages.SiteCoordinatesIsBlank);
		}

		public static void ValidateDuplicateBuildingIDs(Declaration2a3 declaration, ValidationContext ctx)
		{
			var entries = declaration.Entries.OfType<Entry2a3>();
			// OfType skips entries that are not Entry2a3. Each distinct non-blank BuildingID is
			// then counted across all entries. For example, the IDs B1, B2, B1, blank, blank give
			// only B1, because repeated blanks are never reported.
			var duplicateIds = entries.Select(ent => ent.BuildingID).Distinct().Where(id => !string.IsNullOrWhiteSpace(id) && entries.Count(ent => ent.BuildingID == id) > 1);
			if (duplicateIds.Any()) {
				// All duplicates go into one warning as a comma-separated list, for example "B1,
				// B7".
				ctx.AddResult(nameof(Declaration2a3.Entries), ValidationMessageType.Warning,
					string.Format(ModelAPValidationMessages.DuplicateBuildingIDs, string.Join(", ", duplicateIds.ToArray())));
			}
		}

		public static void ValidateMatchingSiteNameAndCode(Declaration2a3 declaration, ValidationContext ctx) {

			// The pair is checked only when both values are present, because a blank name or code
			// already has its own result above.
			if (!string.IsNullOrWhiteSpace(declaration.SiteName) && !string.IsNullOrWhiteSpace(declaration.SiteCode)) {
				// site name and site code are not blank, check that they belong to same row in lookup
				DataRow lkup_row = Data.Common.Lookups.LookupHelpers.GetRowByQuery("SiteNames", new Dictionary<string, object> {
						{ "SiteName", declaration.SiteName },
						{ "SiteCode", declaration.SiteCode },
					});

				// No SiteNames row holds both values, although each may exist in a different row.
				// The warning names both values and is filed under SiteName.
				if (lkup_row == null) {
					ctx.AddResult(nameof(Declaration2a3.SiteName), ValidationMessageType.Warning,
						string.Format(ModelAPValidationMessages.Declaration2a3SiteNameAndCodeDoNotMatch, declaration.SiteName, declaration.SiteCode));
				}
			}
		}
	}
}
