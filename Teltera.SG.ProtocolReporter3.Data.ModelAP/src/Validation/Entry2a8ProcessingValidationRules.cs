/*
 * Runs every check for one waste-processing entry against a shared ValidationContext, and each
 * call adds its own result under the named property with the stated severity. Text fields and the
 * item count are checked first, then the four nuclear-material quantities, the original locations
 * and the processing location. The dates come last: each one alone, then against each other, then
 * against the entry's reporting period. No check stops the others, so one entry can collect
 * several results, including per-quantity suggestions alongside the combined quantity error.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    public static class Entry2a8ProcessingValidationRules
    {
        public static void ExecuteRuleSet(Entry2a8Processing entry, ValidationContext ctx)
        {
            ctx.ValidateStringNotEmpty(entry.WasteType, "WasteType", ValidationMessageType.Error,
                                       ModelAPValidationMessages.WasteTypeIsBlank);

            // NumberOfItems is nullable, so only its absence is tested here; a value of zero
            // passes this check.
            ctx.ValidateConditionIsTrue(entry.NumberOfItems.HasValue, "NumberOfItems", ValidationMessageType.Error,
                                       ModelAPValidationMessages.NumberOfItemsIsBlank);

            ctx.ValidateStringNotEmpty(entry.TypeOfItems, "TypeOfItems", ValidationMessageType.Error,
                                       ModelAPValidationMessages.TypeOfItemsIsBlank);

            ctx.ValidateStringNotEmpty(entry.ConditionedForm, "ConditionedForm", ValidationMessageType.Warning,
                                       ModelAPValidationMessages.ConditionedFormIsBlank);

            ctx.ValidateStringNotEmpty(entry.ProcessingPurpose, "ProcessingPurpose", ValidationMessageType.Warning,
                                       ModelAPValidationMessages.ProcessingPurposeIsBlank);

            // A blank quantity only gets a Suggestion because any one of the four may be left out;
            // the rule that at least one must be given is enforced by the combined check further
            // down.
            ctx.ValidateObject(entry.QuantityPu, PR3QuantityValidationRules.ExecuteRuleSet, PR3QuantityValidationRules.IsEmpty,
                               "QuantityPu", FormLabels.QuantityPu, ValidationMessageType.Info,
                               ModelAPValidationMessages.QuantityPuIsBlank);

            ctx.ValidateObject(entry.QuantityHEU, PR3QuantityValidationRules.ExecuteRuleSet, PR3QuantityValidationRules.IsEmpty,
                               "QuantityHEU", FormLabels.QuantityHEU, ValidationMessageType.Info,
                               ModelAPValidationMessages.QuantityHEUIsBlank);

            ctx.ValidateObject(entry.QuantityU233, PR3QuantityValidationRules.ExecuteRuleSet, PR3QuantityValidationRules.IsEmpty,
                               "QuantityU233", FormLabels.QuantityU233, ValidationMessageType.Info,
                               ModelAPValidationMessages.QuantityU233IsBlank);

            ctx.ValidateObject(entry.QuantityNpAm, PR3QuantityValidationRules.ExecuteRuleSet, PR3QuantityValidationRules.IsEmpty,
                               "QuantityNpAm", FormLabels.QuantityNpAm, ValidationMessageType.Info,
                               ModelAPValidationMessages.QuantityNpAmIsBlank);

            // Two severities are passed in order: Warning with LocationIsBlank for a single blank
            // location, and Error with OriginalLocationsIsBlank for the list as a whole.
            ctx.ValidateCollection(entry.Locations, LocationValidationRules.ExecuteRuleSet, LocationValidationRules.IsEmpty, "Locations",
                                   FormLabels.OriginalLocation, ValidationMessageType.Warning, ValidationMessages.LocationIsBlank,
                                   ValidationMessageType.Error, ModelAPValidationMessages.OriginalLocationsIsBlank);

            // Uses the same IsEmpty test as the individual quantity checks. With all four blank,
            // the entry gets four suggestions plus this Error under the grouped key Quantities,
            // and filling any one quantity clears it.
            ctx.ValidateConditionIsFalse(
                PR3QuantityValidationRules.IsEmpty(entry.QuantityPu) && PR3QuantityValidationRules.IsEmpty(entry.QuantityHEU) &&
                PR3QuantityValidationRules.IsEmpty(entry.QuantityU233) && PR3QuantityValidationRules.IsEmpty(entry.QuantityNpAm),
                "Quantities", ValidationMessageType.Error, ModelAPValidationMessages.AllQuantityFieldsAreBlank);

            ctx.ValidateObject(entry.ProcessingLocation, LocationValidationRules.ExecuteRuleSet, LocationValidationRules.IsEmpty,
                               "ProcessingLocation", FormLabels.ProcessingLocation, ValidationMessageType.Error,
                               ModelAPValidationMessages.ProcessingLocationIsBlank);

            // A missing start or end date is only a Suggestion, and the range checks below receive
            // the same nullable values whether or not they are set.
            ctx.ValidateConditionIsTrue(entry.StartDate.HasValue, "StartDate", ValidationMessageType.Info,
                                        ModelAPValidationMessages.ProcessingStartDateIsBlank);

            ctx.ValidateConditionIsTrue(entry.EndDate.HasValue, "EndDate", ValidationMessageType.Info,
                                        ModelAPValidationMessages.ProcessingEndDateIsBlank);

            ctx.ValidateDateWithinReasonableRange(entry.StartDate, "StartDate");
            ctx.ValidateDateWithinReasonableRange(entry.EndDate, "EndDate");
            // Compares start against end and reports the Warning on StartDate only.
            ctx.ValidateValidDateRange(entry.StartDate, entry.EndDate, "StartDate", ValidationMessageType.Warning,
                                        ModelAPValidationMessages.ProcessingStartDateIsGreaterThanEndDate);

            // Checks the processing period against the reporting period. A start after the period
            // and an end before it get separate messages, reported on StartDate and EndDate
            // respectively.
            ctx.ValidateDateRangesOverlap(entry.StartDate, entry.EndDate, entry.ReportingPeriodStart, entry.ReportingPeriodEnd,
                                          "StartDate", "EndDate",
                                          ValidationMessageType.Warning, ModelAPValidationMessages.ProcessingStartDateAfterReportingPeriod,
                                          ModelAPValidationMessages.ProcessingEndDateBeforeReportingPeriod);
        }
    }
}
