using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation {
    public static class Entry2a4ValidationRules {
        public static void ExecuteRuleSet(Entry2a4 entry, ValidationContext ctx) {
            ctx.ValidateConditionIsFalse(GroupedLookupValidationRules.IsEmpty(entry.AnnexI), "AnnexI", ValidationMessageType.Error, ModelAPValidationMessages.AnnexIIsBlank);
            // Unlike Entry2a1, this uses the full location rule set rather than the
            // address-not-required variant. A blank item is a Warning and an empty list an Error.
            ctx.ValidateCollection(entry.Locations, LocationValidationRules.ExecuteRuleSet, LocationValidationRules.IsEmpty, "Locations", FormLabels.Locations,
                ValidationMessageType.Warning, ValidationMessages.LocationIsBlank, ValidationMessageType.Error, ValidationMessages.LocationsIsBlank);

            ctx.ValidateStringNotEmpty(entry.BriefDescription, "BriefDescription", ValidationMessageType.Info, ModelAPValidationMessages.BriefDescriptionIsBlank);
            ctx.ValidateObject(entry.Capacity, PR3QuantityValidationRules.ExecuteRuleSet, PR3QuantityValidationRules.IsEmpty, "Capacity",
                FormLabels.Capacity, ValidationMessageType.Error, ModelAPValidationMessages.CapacityIsBlank, null);
            // Only null is checked here: any non-null ExtentUsed passes, and its content is not
            // validated.
            ctx.ValidateConditionIsTrue(entry.ExtentUsed != null, "ExtentUsed", ValidationMessageType.Info, ModelAPValidationMessages.ExtentUsedIsBlank);
        }
        
    }
}
