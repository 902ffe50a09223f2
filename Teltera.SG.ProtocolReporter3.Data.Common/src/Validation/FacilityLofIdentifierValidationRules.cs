/*
 * Validates a facility/LOF identifier, which holds either a facility code on its own or a
 * hierarchy of LOF, MBA, KMP and LOCID codes. IsEmpty decides whether the object has any content,
 * and ExecuteRuleSet records problems in the given ValidationContext. When a facility code is set,
 * each LOF field that is also filled in is flagged, and the code is checked against the Facilities
 * lookup. Otherwise the hierarchy is checked for gaps, and a consistent set of supplied codes is
 * then matched as one row of the LOFs lookup.
 */
using System.Collections.Generic;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class FacilityLofIdentifierValidationRules
    {
        /// <summary>
        /// Determines whether the specified FacilityLofIdentifier object is empty. Ignores the location identifier.
        /// </summary>
        /// <param name="obj">The FacilityLofIdentifier object to check.</param>
        public static bool IsEmpty(FacilityLofIdentifier obj)
        {
            // A null identifier counts as empty, so callers can treat an absent object and a blank
            // one alike.
            if (obj == null)
            {
                return true;
            }

            // Whitespace-only strings count as blank, and all six text fields, including LOCID and
            // Notes, must be blank for the object to be empty.
            return ((string.IsNullOrWhiteSpace(obj.FacilityCode))
                && (string.IsNullOrWhiteSpace(obj.LOFCode))
                && (string.IsNullOrWhiteSpace(obj.MBACode))
                && (string.IsNullOrWhiteSpace(obj.KMPCode))
                && (string.IsNullOrWhiteSpace(obj.LOCID))
                && (string.IsNullOrWhiteSpace(obj.Notes)));
        }

        /// <summary>
        /// Executes rules against the specified FacilityLofIdentifier parameter.
        /// </summary>
        /// <param name="obj">The FacilityLofIdentifier to validate.</param>
        /// <param name="ctx">The validation context in which the condition(s) will be evaluated.</param>
        public static void ExecuteRuleSet(FacilityLofIdentifier obj, ValidationContext ctx)
        {
            //cannot mix facility code with LOF identification rules
            if (!string.IsNullOrWhiteSpace(obj.FacilityCode)) 
            {
                // Each of these four checks looks at one LOF field that is filled in alongside a
                // facility code, and reports it as an error against that field's name.
                ctx.ValidateConditionIsFalse(!string.IsNullOrWhiteSpace(obj.LOFCode), "LOFCode", ValidationMessageType.Error,
                    ValidationMessages.FacilityLOFIdentifierLOFCodeProvidedOnFacility);
                ctx.ValidateConditionIsFalse(!string.IsNullOrWhiteSpace(obj.MBACode), "MBACode", ValidationMessageType.Error,
                    ValidationMessages.FacilityLOFIdentifierMBACodeProvidedOnFacility);
                ctx.ValidateConditionIsFalse(!string.IsNullOrWhiteSpace(obj.KMPCode), "KMPCode", ValidationMessageType.Error,
                    ValidationMessages.FacilityLOFIdentifierKMPCodeProvidedOnFacility);
                ctx.ValidateConditionIsFalse(!string.IsNullOrWhiteSpace(obj.LOCID), "LOCID", ValidationMessageType.Error, 
                    ValidationMessages.FacilityLOFIdentifierLOCIDProvidedOnFacility);

                //validate facility code against lookups
                ctx.ValidateConditionIsTrue(ValidationHelpers.HasLookupKey("Facilities", obj.FacilityCode), "FacilityCode", ValidationMessageType.Warning,
                    ValidationMessages.FacilityCodeNotFoundInLookups);
            }
            else //validate LOF identifier against lookups 
            {
                // These flags use the same whitespace rule as IsEmpty, so a value of "  " counts
                // as not supplied.
                bool hasLofCode = !string.IsNullOrWhiteSpace(obj.LOFCode);
                bool hasMbaCode = !string.IsNullOrWhiteSpace(obj.MBACode);
                bool hasKmpCode = !string.IsNullOrWhiteSpace(obj.KMPCode);
                bool hasLocID = !string.IsNullOrWhiteSpace(obj.LOCID);

                // When no part of the hierarchy is supplied, a single error with no field name is
                // recorded and no further checks run.
                if (!(hasLofCode || hasMbaCode || hasKmpCode || hasLocID))
                {
                    ctx.AddResult(null, ValidationMessageType.Error, ValidationMessages.FacilityLOFIdentifierIsBlank);
                    return;
                }

                // The hierarchy has two gap rules: KMP needs MBA, and LOCID needs both MBA and
                // KMP. Each gap returns early, so at most one gap error is recorded and the lookup
                // checks below are skipped.
                if (!hasMbaCode)
                {
                    // KMP is tested before LOCID. With KMP and LOCID set but no MBA, only the
                    // KMP-without-MBA error is reported, against MBACode.
                    if (hasKmpCode)
                    {
                        ctx.AddResult("MBACode", ValidationMessageType.Error, ValidationMessages.FacilityLOFIdentifierKMPWithoutMBA);
                        return;
                    }

                    if (hasLocID)
                    {
                        ctx.AddResult("MBACode", ValidationMessageType.Error, ValidationMessages.FacilityLOFIdentifierLOCIDWithoutMBAOrKMP);
                        return;
                    }
                }
                else
                {
                    // For example, MBA "M" with a blank KMP and LOCID "L" reports the LOCID error
                    // against KMPCode, the missing level.
                    if ((!hasKmpCode) && hasLocID)
                    {
                        ctx.AddResult("KMPCode", ValidationMessageType.Error, ValidationMessages.FacilityLOFIdentifierLOCIDWithoutMBAOrKMP);
                        return;
                    }
                }

                //LOF Code is excluded in ADE-1, therefore it will not exist in most declarations
                ctx.ValidateConditionIsTrue(hasLofCode, "LOFCode", ValidationMessageType.Warning, 
                    ValidationMessages.FacilityLOFIdentifierLOFCodeIsBlank);

                //build a dictionary for validating against lookups
                var lookupColumns = new Dictionary<string, object>();
                // Only supplied codes become criteria. MBA "M" and KMP "K" alone yield the
                // two-entry dictionary {MBACode: M, KMPCode: K}.
                if (hasLofCode)
                {
                    lookupColumns.Add("LOFCode", obj.LOFCode);
                }
                if (hasMbaCode)
                {
                    lookupColumns.Add("MBACode", obj.MBACode);
                }
                if (hasKmpCode)
                {
                    lookupColumns.Add("KMPCode", obj.KMPCode);
                }
                if (hasLocID)
                {
                    lookupColumns.Add("LOCID", obj.LOCID);
                }

                // A failed row match is a warning reported on LOFCode, whichever column caused it.
                ctx.ValidateConditionIsTrue(ValidationHelpers.HasLookupRow("LOFs", lookupColumns), "LOFCode", ValidationMessageType.Warning,
                    ValidationMessages.LOFIdentificationNotFoundInLookups);
            }
        }
    }
}
