/*
 * Validates one exempted-material entry field by field and adds every finding to the shared
 * ValidationContext. Required fields come first, then a conditional uranium percentage, the nested
 * weight and finally lookup membership. Each check runs whatever earlier ones found, so one entry
 * can collect several messages.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using System.Collections.Generic;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
	public static class Entry2a7ValidationRules
	{
		public static void ExecuteRuleSet(Entry2a7 entry, Common.Validation.ValidationContext ctx)
		{
			// Locations use the shared location rules. Unlike the import entry rules, the
			// collection-level message here is the common LocationsIsBlank.
			ctx.ValidateCollection(entry.Locations, Common.Validation.LocationValidationRules.ExecuteRuleSet, Common.Validation.LocationValidationRules.IsEmpty,
				"Locations", Controls.FormLabels.Location, ValidationMessageType.Warning, Common.Validation.ValidationMessages.LocationIsBlank,
				ValidationMessageType.Error, Common.Validation.ValidationMessages.LocationsIsBlank);

			ctx.ValidateStringNotEmpty(entry.Exemption, "Exemption", ValidationMessageType.Error, ModelAPValidationMessages.ExemptionIsBlank);
			ctx.ValidateStringNotEmpty(entry.Material, "Material", ValidationMessageType.Error, ModelAPValidationMessages.MaterialIsBlank);

			// Asks whether a "Model Materials" row exists with this Code and IsUranium false, and
			// gets back a nullable bool.
			bool ? isUranium = Common.Validation.ValidationHelpers.HasLookupRow("Model Materials", new Dictionary<string, object>()
			{
				{ "Code", entry.Material },
				{ "IsUranium", false }
			}, null);

			// The percentage is demanded whenever that answer is null or false, so a code with no
			// such row, including an unknown code, gets the check. A code whose row has IsUranium
			// false skips it. Example: PercentUranium 0 warns, while 0.5 passes.
			if (!isUranium.HasValue || !isUranium.Value) 
			{
				ctx.ValidateConditionIsTrue(entry.PercentUranium > 0, "PercentUranium", Common.Validation.ValidationMessageType.Warning,
					ModelAPValidationMessages.PercentUraniumIsRequiredAndBlank);
			}

            // Weight goes through the shared quantity rules, and IsEmpty decides when the
            // ElementWeightIsBlank error applies.
            ctx.ValidateObject(entry.Weight, Common.Validation.PR3QuantityValidationRules.ExecuteRuleSet, Common.Validation.PR3QuantityValidationRules.IsEmpty,
                "Weight", Controls.FormLabels.ElementWeight, ValidationMessageType.Error, ModelAPValidationMessages.ElementWeightIsBlank, null);
            ctx.ValidateStringNotEmpty(entry.IntendedUseCode, "IntendedUseCode", ValidationMessageType.Error, ModelAPValidationMessages.IntendedUseCodeIsBlank);
			ctx.ValidateStringNotEmpty(entry.IntendedUse, "IntendedUse", ValidationMessageType.Error, ModelAPValidationMessages.IntendedUseIsBlank);
	
			
			// Lookup mismatches are only warnings, while blank values above are errors.
			ctx.ValidateLookupKey(entry.Exemption, "Exemption", "Model Exemptions", Common.Validation.ValidationMessageType.Warning, ModelAPValidationMessages.ExemptionNotFoundInLookup);
			ctx.ValidateLookupKey(entry.Material, "Material", "Model Materials", Common.Validation.ValidationMessageType.Warning, ModelAPValidationMessages.MaterialNotFoundInLookup);
			ctx.ValidateLookupKey(entry.IntendedUseCode, "IntendedUseCode", "Model IntendedUseCodes-Exemptions", Common.Validation.ValidationMessageType.Warning, ModelAPValidationMessages.IntendedUseCodeNotFoundInLookup);
		}
	}
}
