/*
 * Validates one entry that records waste moved between locations. Plain fields are required at
 * Error level, except ConditionedForm, which only warns. Four optional quantities, one per
 * material, are each checked with the shared quantity rules. A combined rule then demands at least
 * one of them. Finally the previous and new locations go through the shared location rules, with
 * every check adding to the same ValidationContext.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
	public static class Entry2a8LocationChangeValidationRules
	{
		public static void ExecuteRuleSet(Entry2a8Location entry, Common.Validation.ValidationContext ctx)
		{
			ctx.ValidateStringNotEmpty(entry.WasteType, "WasteType", ValidationMessageType.Error, ModelAPValidationMessages.WasteTypeIsBlank);
			// Only presence is checked, so zero items counts as given.
			ctx.ValidateConditionIsTrue(entry.NumberOfItems.HasValue, "NumberOfItems", ValidationMessageType.Error, ModelAPValidationMessages.NumberOfItemsIsBlank);
			ctx.ValidateStringNotEmpty(entry.TypeOfItems, "TypeOfItems", ValidationMessageType.Error, ModelAPValidationMessages.TypeOfItemsIsBlank);
			ctx.ValidateStringNotEmpty(entry.ConditionedForm, "ConditionedForm", ValidationMessageType.Warning, ModelAPValidationMessages.ConditionedFormIsBlank);
            // A blank quantity only gets a Suggestion because any one of the four may be left out;
            // the rule that at least one must be given is enforced by the combined check below.
            ctx.ValidateObject(entry.QuantityPu, Common.Validation.PR3QuantityValidationRules.ExecuteRuleSet, Common.Validation.PR3QuantityValidationRules.IsEmpty,
                "QuantityPu", Controls.FormLabels.QuantityPu, ValidationMessageType.Info, ModelAPValidationMessages.QuantityPuIsBlank, null);
            ctx.ValidateObject(entry.QuantityHEU, Common.Validation.PR3QuantityValidationRules.ExecuteRuleSet, Common.Validation.PR3QuantityValidationRules.IsEmpty,
                "QuantityHEU", Controls.FormLabels.QuantityHEU, ValidationMessageType.Info, ModelAPValidationMessages.QuantityHEUIsBlank, null);
            ctx.ValidateObject(entry.QuantityU233, Common.Validation.PR3QuantityValidationRules.ExecuteRuleSet, Common.Validation.PR3QuantityValidationRules.IsEmpty,
                "QuantityU233", Controls.FormLabels.QuantityU233, ValidationMessageType.Info, ModelAPValidationMessages.QuantityU233IsBlank, null);
            ctx.ValidateObject(entry.QuantityNpAm, Common.Validation.PR3QuantityValidationRules.ExecuteRuleSet, Common.Validation.PR3QuantityValidationRules.IsEmpty,
                "QuantityNpAm", Controls.FormLabels.QuantityNpAm, ValidationMessageType.Info, ModelAPValidationMessages.QuantityNpAmIsBlank, null);

            // Raises an error only when all four quantities are empty by IsEmpty, and files it
            // under the combined key "Quantities" rather than one field. Example: with only
            // QuantityHEU filled the condition is false, so nothing is added.
            ctx.ValidateConditionIsFalse(Common.Validation.PR3QuantityValidationRules.IsEmpty(entry.QuantityPu) && Common.Validation.PR3QuantityValidationRules.IsEmpty(entry.QuantityHEU)
                && Common.Validation.PR3QuantityValidationRules.IsEmpty(entry.QuantityU233) && Common.Validation.PR3QuantityValidationRules.IsEmpty(entry.QuantityNpAm), 
                "Quantities", ValidationMessageType.Error, ModelAPValidationMessages.AllQuantityFieldsAreBlank);
            // Both locations use the same location rules and are passed Error level with their own
            // blank message, so either side of the move can be reported separately.
            ctx.ValidateObject(entry.PreviousLocation, Common.Validation.LocationValidationRules.ExecuteRuleSet, Common.Validation.LocationValidationRules.IsEmpty,
                "PreviousLocation", Controls.FormLabels.PreviousLocation, ValidationMessageType.Error, ModelAPValidationMessages.PreviousLocationIsBlank, null);
            ctx.ValidateObject(entry.NewLocation, Common.Validation.LocationValidationRules.ExecuteRuleSet, Common.Validation.LocationValidationRules.IsEmpty,
                "NewLocation", Controls.FormLabels.NewLocation, ValidationMessageType.Error, ModelAPValidationMessages.NewLocationIsBlank, null);
        }
    }
}
