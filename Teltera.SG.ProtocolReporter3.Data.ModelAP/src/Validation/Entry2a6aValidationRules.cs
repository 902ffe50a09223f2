/*
 * Validates source material entries one at a time and across a whole declaration. The per-entry
 * set checks locations, required composition, quantity and intended-use fields, an
 * other-description when the chosen composition is flagged as other, and lookup membership. The
 * declaration-level pass sums quantities per material type, taken from the composition lookup. It
 * then warns for each type whose total stays under the threshold read from the declarability
 * lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    public static class Entry2a6aValidationRules
    {

        /// <summary>
        /// Reads the IsOther flag of the composition's lookup row, with a null flag counting as not
        /// other. When other is chosen and OtherChemicalComposition is blank, an Information result
        /// is added; a blank composition skips this rule, since the required-field Error already
        /// covers it.
        /// </summary>
        public static void ValidateOtherOption(Entry2a6a entry, ValidationContext ctx)
        {
            if (!string.IsNullOrWhiteSpace(entry.ChemicalComposition))
            {
                var isOther = LookupHelpers.GetBoolValueForQuery("Model ChemicalCompositions", "IsOther", new Dictionary<string, object>()
                {
                    {"Value", entry.ChemicalComposition}
                });
                bool hasOtherDescription = !string.IsNullOrWhiteSpace(entry.OtherChemicalComposition);
                bool otherSelected = isOther.HasValue && isOther.Value;

                ctx.ValidateConditionIsTrue(hasOtherDescription || !otherSelected,
                    "OtherChemicalComposition", ValidationMessageType.Info, ModelAPValidationMessages.Entry2a6OtherRequired);
            }
        }

        /// <summary>
        /// validation for declaration level tests
        /// </summary>
        public static void ValidateQuantityThreshold(PR3Declaration dec, ValidationContext ctx)
        {
            if (dec.Entries != null)
            {
                // Keys are material types as returned by the lookup, compared with the default
                // case-sensitive string comparer; values are running quantity totals.
                var dict = new Dictionary<string, decimal>();

                foreach (var ent in dec.Entries.OfType<Entry2a6a>())
                {
                    if (ent.Quantity != null)
                    {
                        string materialType;
                        // Entries without a quantity value or a composition, or whose composition
                        // has no MaterialType in the lookup, add nothing to any total.
                        if (ent.Quantity.Value.HasValue && !string.IsNullOrWhiteSpace(ent.ChemicalComposition))
                        {
                            materialType = LookupHelpers.GetStringValueForQuery(
                                "Model ChemicalCompositions", "MaterialType",
                                new Dictionary<string, object>() { { "Value", ent.ChemicalComposition } });

                            if (!string.IsNullOrWhiteSpace(materialType))
                            {
                                if (!dict.ContainsKey(materialType))
                                    dict[materialType] = 0;
                                dict[materialType] += ent.Quantity.Value.Value;
                            }
                        }
                    }
                }

                // Material types with no threshold in the lookup are skipped.
                foreach (var k in dict.Keys)
                {
                    var thresholdString =
                        LookupHelpers.GetStringValueForQuery("Model MaterialDeclarability", "SourceMaterialThreshold",
                            new Dictionary<string, object>() { { "MaterialType", k } });

                    if (!string.IsNullOrWhiteSpace(thresholdString))
                    {
                        decimal threshold = 0;
                        // The total must be strictly below the parsed threshold. For example,
                        // quantities 3 and 4 of one type total 7, and a threshold of "10" gives a
                        // warning showing the type, "10" and 7; a total of exactly 10, or a
                        // threshold that does not parse, gives none.
                        if (decimal.TryParse(thresholdString, out threshold)
                            && dict[k] < threshold)
                        {
                            ctx.AddResult("Entries", ValidationMessageType.Warning,
                                string.Format(ModelAPValidationMessages.Entry2a6aQuantityBelowThreshold, k, thresholdString, dict[k]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rules run in order: locations, composition, the other-description rule, quantity, both
        /// intended-use fields, then the two lookups. Each adds its own result and none stops the
        /// rest.
        /// </summary>
        public static void ExecuteRuleSet(Entry2a6a entry, ValidationContext ctx)
        {
            ctx.ValidateCollection<PR3Location>(
                entry.Locations, LocationValidationRules.ExecuteRuleSet, LocationValidationRules.IsEmpty,
                "Locations",
                FormLabels.Location, ValidationMessageType.Warning, ValidationMessages.LocationIsBlank,
                ValidationMessageType.Error, ValidationMessages.LocationsIsBlank
                );

            ctx.ValidateStringNotEmpty(
                entry.ChemicalComposition, "ChemicalComposition",
                ValidationMessageType.Error,
                ModelAPValidationMessages.SourceMaterialIsBlank);

            ValidateOtherOption(entry, ctx);

            ctx.ValidateConditionIsTrue(
                entry.Quantity != null && entry.Quantity.Value.HasValue,
                "Quantity",
                ValidationMessageType.Error,
                ModelAPValidationMessages.QuantityIsBlank);


            ctx.ValidateStringNotEmpty(
                entry.IntendedUseCode, "IntendedUseCode",
                ValidationMessageType.Error,
                ModelAPValidationMessages.IntendedUseCodeIsBlank);

            ctx.ValidateStringNotEmpty(
                entry.IntendedUse, "IntendedUse",
                ValidationMessageType.Error,
                ModelAPValidationMessages.IntendedUseIsBlank);

            // A composition missing from the lookup is only Information, while an unknown
            // intended-use code is a Warning.
            ctx.ValidateLookupKey(entry.ChemicalComposition, "ChemicalComposition", "Model ChemicalCompositions",
                ValidationMessageType.Info,
                ModelAPValidationMessages.ChemicalCompositionNotFoundInLookup);

            ctx.ValidateLookupKey(entry.IntendedUseCode, "IntendedUseCode", "Model IntendedUseCodes",
                ValidationMessageType.Warning,
                ModelAPValidationMessages.IntendedUseCodeNotFoundInLookup);
        }
    }
}
