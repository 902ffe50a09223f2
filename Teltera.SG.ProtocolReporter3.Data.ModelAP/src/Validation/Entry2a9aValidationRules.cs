/*
 * Checks one export entry for a listed item: its identity, Annex II classification, quantity,
 * destination details and export date, each adding a result to the shared context. The date is
 * checked for presence and plausibility and, unless it is marked as expected, for falling inside
 * the reporting period. The destination state is then matched against the States lookup.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    public static class Entry2a9aValidationRules
    {
        public static void ExecuteRuleSet(Entry2a9a entry, ValidationContext ctx)
        {
            ctx.ValidateStringNotEmpty(entry.ItemIdentity, "ItemIdentity", ValidationMessageType.Error,
                                       ModelAPValidationMessages.ItemIdentityIsBlank);

            ctx.ValidateConditionIsFalse(GroupedLookupValidationRules.IsEmpty(entry.AnnexII), "AnnexII", ValidationMessageType.Error,
                                        ModelAPValidationMessages.AnnexIIIsBlank);

            ctx.ValidateObject(entry.Quantity, PR3QuantityValidationRules.ExecuteRuleSet, PR3QuantityValidationRules.IsEmpty,
                               "Quantity", FormLabels.Quantity, ValidationMessageType.Error,
                               ModelAPValidationMessages.QuantityIsBlank);

            ctx.ValidateStringNotEmpty(entry.ExportDestinationState, "ExportDestinationState", ValidationMessageType.Error,
                                       ModelAPValidationMessages.ExportDestinationStateIsBlank);

            ctx.ValidateStringNotEmpty(entry.ExportDestinationOrganization, "ExportDestinationOrganization", ValidationMessageType.Error,
                                       ModelAPValidationMessages.ExportDestinationOrgIsBlank);

            ctx.ValidateStringNotEmpty(entry.ExportDestinationAddress, "ExportDestinationAddress", ValidationMessageType.Error,
                                       ModelAPValidationMessages.ExportDestinationAddressIsBlank);

            // ExportDate is tested for null before IsValidDate, so a missing date yields this
            // error rather than a null dereference; a date that is present but invalid gets the
            // same message.
            ctx.ValidateConditionIsTrue(entry.ExportDate != null && entry.ExportDate.IsValidDate, "ExportDate", ValidationMessageType.Error,
                                       ModelAPValidationMessages.ExportDateIsBlank);

            ctx.ValidateDateWithinReasonableRange(entry.ExportDate, "ExportDate");

            // When ExpectedDate is set, the date does not have to fall inside the reporting
            // period, so an out-of-period date raises no warning.
            if (!entry.ExpectedDate)
            {
                ctx.ValidateDateWithinRange(entry.ExportDate, entry.ReportingPeriodStart, entry.ReportingPeriodEnd, "ExportDate",
                    ValidationMessageType.Warning, ModelAPValidationMessages.ExportDateIsOutsideReportingPeriod);
            }

            // A name absent from the Name column of the States lookup is only a Warning, while a
            // blank name is already an Error from the check above.
            ctx.ValidateLookupData(entry.ExportDestinationState, "ExportDestinationState", "States",
                "Name", ValidationMessageType.Warning, ModelAPValidationMessages.ExportDestinationStateNotFoundInLookup);
        }
    }
}
