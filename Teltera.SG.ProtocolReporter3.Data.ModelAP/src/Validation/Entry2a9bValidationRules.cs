/*
 * Checks one import entry for a listed item. It follows the export checks but adds locations of
 * intended use, the agency request rules, origin details and the import date. All results go to
 * the same ValidationContext, and the country of origin is matched against the States lookup last.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    public static class Entry2a9bValidationRules
    {
        public static void ExecuteRuleSet(Entry2a9b entry, ValidationContext ctx)
        {
            ctx.ValidateStringNotEmpty(entry.ItemIdentity, "ItemIdentity", ValidationMessageType.Error,
                                       ModelAPValidationMessages.ItemIdentityIsBlank);

            ctx.ValidateConditionIsFalse(GroupedLookupValidationRules.IsEmpty(entry.AnnexII), "AnnexII", ValidationMessageType.Error,
                                         ModelAPValidationMessages.AnnexIIIsBlank);

            ctx.ValidateObject(entry.Quantity, PR3QuantityValidationRules.ExecuteRuleSet, PR3QuantityValidationRules.IsEmpty,
                               "Quantity", FormLabels.Quantity, ValidationMessageType.Error,
                               ModelAPValidationMessages.QuantityIsBlank);

            // Having no intended-use locations at all is an Error, while a single blank location
            // in the list is only a Warning.
            ctx.ValidateCollection(entry.LocationsOfIntendedUse, LocationValidationRules.ExecuteRuleSet, LocationValidationRules.IsEmpty, "LocationsOfIntendedUse",
                                   FormLabels.Location, ValidationMessageType.Warning, ValidationMessages.LocationIsBlank,
                                   ValidationMessageType.Error, ModelAPValidationMessages.LocationsOfIntendedUseIsBlank);

            // Hands the agency request fields to their own rule set, which adds its results to
            // this same context.
            AgencyRequestValidationRules.ExecuteRuleSet(entry, ctx);
            ctx.ValidateStringNotEmpty(entry.CountryOfOrigin, "CountryOfOrigin", ValidationMessageType.Error,
                                       ModelAPValidationMessages.CountryOfOriginIsBlank);

            // The sender's address and organization are only warnings, unlike the country of
            // origin, which is an error when blank.
            ctx.ValidateStringNotEmpty(entry.ExportedFromAddress, "ExportedFromAddress", ValidationMessageType.Warning,
                                       ModelAPValidationMessages.ExportAddressIsBlank);

            ctx.ValidateStringNotEmpty(entry.ExportedFromOrganization, "ExportedFromOrganization", ValidationMessageType.Warning,
                                       ModelAPValidationMessages.ExportOrganizationIsBlank);

            // The import date gets the same handling as the export date: the plausibility check
            // always runs, and the reporting-period check runs only when ExpectedDate is false.
            ctx.ValidateDateWithinReasonableRange(entry.ImportDate, "ImportDate");

            if (!entry.ExpectedDate)
            {
                ctx.ValidateDateWithinRange(entry.ImportDate, entry.ReportingPeriodStart, entry.ReportingPeriodEnd, "ImportDate",
                    ValidationMessageType.Warning, ModelAPValidationMessages.ImportDateIsOutsideReportingPeriod);
            }

            // An origin name not found under Name in States is a Warning; a blank one is already
            // an Error from the check above.
            ctx.ValidateLookupData(entry.CountryOfOrigin, "CountryOfOrigin", "States",
                "Name", ValidationMessageType.Warning, ModelAPValidationMessages.CountryOfOriginNotFoundInLookup);
        }
    }
}
