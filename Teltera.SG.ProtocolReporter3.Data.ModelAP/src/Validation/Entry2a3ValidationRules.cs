/*
 * Checks a site-building entry (Entry2a3) and adds errors, warnings and infos to the shared
 * ValidationContext. Several results depend on where the entry sits. ctx.ContainingDeclaration and
 * ctx.ContainingSubmission decide whether missing attachments are tolerated and how severe they
 * are. A Declaration2a3 container can also supply coordinates when the entry has none.
 * entry.PreviousEntry is used to spot attachments left unchanged from the previous entry. The site
 * name and building ID are also checked against the "SiteNames" and "Buildings" lookups.
 */
using System;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Controls;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation {
    public static class Entry2a3ValidationRules {
        public static void ExecuteRuleSet(Entry2a3 entry, ValidationContext ctx) {
            
            // A site name is required as an Error only when DeclarationID is blank, so an entry
            // that carries a DeclarationID may leave SiteName empty.
            if (string.IsNullOrWhiteSpace(entry.DeclarationID)) {
                ctx.ValidateStringNotEmpty(entry.SiteName, "SiteName", ValidationMessageType.Error, ModelAPValidationMessages.SiteNameIsBlank);
            }
            
            // For facility LOF codes, both a blank item and an empty list are only warnings.
            ctx.ValidateCollection(entry.FacilityLofCodes, FacilityLofIdentifierValidationRules.ExecuteRuleSet, FacilityLofIdentifierValidationRules.IsEmpty,
                "FacilityLofCodes", FormLabels.FacilityLOFInformation, ValidationMessageType.Warning, ModelAPValidationMessages.FacilityLOFIdentifierIsBlank, ValidationMessageType.Warning, ModelAPValidationMessages.FacilityLOFIdentifersIsEmpty);
            
            ctx.ValidateStringNotEmpty(entry.BuildingID, "BuildingID", ValidationMessageType.Warning, ModelAPValidationMessages.BuildingIDIsBlank);
            // Zero floors is treated the same as missing: a null or 0 NumberOfFloors adds an Info.
            ctx.ValidateConditionIsFalse(entry.NumberOfFloors == null || entry.NumberOfFloors.Value == 0, "NumberOfFloors", ValidationMessageType.Info, ModelAPValidationMessages.BuildingNumberOfFloorsIsBlank);
            // BuildingSize is checked with the PR3Quantity rule set, and a blank size yields only
            // Info.
            ctx.ValidateObject(entry.BuildingSize, PR3QuantityValidationRules.ExecuteRuleSet, PR3QuantityValidationRules.IsEmpty, "BuildingSize",
                FormLabels.BuildingSize, ValidationMessageType.Info, ModelAPValidationMessages.BuildingSizeIsBlank, null);
            
            ctx.ValidateStringNotEmpty(entry.Use, "Use", ValidationMessageType.Error, ModelAPValidationMessages.BuildingUseIsBlank);
            ctx.ValidateStringNotEmpty(entry.PreviousUse, "PreviousUse", ValidationMessageType.Info, ModelAPValidationMessages.BuildingPrevUseIsBlank);
            ctx.ValidateStringNotEmpty(entry.Contents, "Contents", ValidationMessageType.Warning, ModelAPValidationMessages.BuildingContentsIsBlank);
            ctx.ValidateStringNotEmpty(entry.PhysicalDescription, "PhysicalDescription", ValidationMessageType.Info, ModelAPValidationMessages.DimensionsAndPhysicalDescriptionIsBlank);

            // If a site name is given, check that it exists in the site name lookup
            if (!string.IsNullOrWhiteSpace(entry.SiteName)) {
                // The site name is inserted into the message text so the user sees which name was
                // not found.
                ctx.ValidateConditionIsTrue(ValidationHelpers.HasLookupKey("SiteNames", entry.SiteName, null), "SiteName", ValidationMessageType.Warning,
                    string.Format(ModelAPValidationMessages.EntrySiteNameNotInLookup, entry.SiteName));
            }
            
            // True only when DocumentReferences is non-null and holds at least one item.
            bool hasAttachedDocs = entry.DocumentReferences != null && entry.DocumentReferences.Any();
            // A standalone entry with no containing declaration gets a Warning when it has no
            // attachments. Inside a declaration, attachments on the declaration also satisfy the
            // rule. In that case ctx.ContainingSubmission is dereferenced.
            if (ctx.ContainingDeclaration == null) {
                ctx.ValidateConditionIsTrue(hasAttachedDocs, "DocumentReferences", ValidationMessageType.Warning , ModelAPValidationMessages.Attachments2a3AreEmptyEntryOnly);    
            } else {
                // Example: if APArticle is "3.a" and neither the entry nor the declaration has
                // references, the result is an Error with the Initial message. Any other article
                // gives a Warning with the Included message.
                var error = ctx.ContainingSubmission.APArticle == "3.a"
                    ? ValidationMessageType.Error
                    : ValidationMessageType.Warning;
                var msg = ctx.ContainingSubmission.APArticle == "3.a"
                    ? ModelAPValidationMessages.Attachments2a3AreEmptyDeclarationIncludedInitial
                    : ModelAPValidationMessages.Attachments2a3AreEmptyDeclarationIncluded;
                ctx.ValidateConditionIsTrue(hasAttachedDocs || (ctx.ContainingDeclaration.DocumentReferences != null &&
                                                                ctx.ContainingDeclaration.DocumentReferences.Any()), "DocumentReferences", error, msg);
            }

            // Compares non-blank AttachedDataID values with those of the previous entry. It passes
            // if either side has no IDs or the entry has at least one ID the previous entry lacks.
            // Example: current {A, B} against previous {A, B, C} warns, because every current ID
            // is old, while current {A, D} passes because D is new.
            if (hasAttachedDocs) {
                // When editing, warn if the attachments are the same as those of the previous entry
                if (entry.DocumentReferences.Any() && entry.PreviousEntry != null && entry.PreviousEntry.DocumentReferences != null) {
                    // Both queries are deferred and are evaluated inside the condition. Contains
                    // re-runs the previous-entry filter for each current ID.
                    var myAttachIds = entry.DocumentReferences.Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID);
                    var previousAttachIds = entry.PreviousEntry.DocumentReferences.Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID);
                    ctx.ValidateConditionIsTrue(!myAttachIds.Any() || !previousAttachIds.Any() || myAttachIds.Any(id => !previousAttachIds.Contains(id)), "DocumentReferences", ValidationMessageType.Warning,
                        ModelAPValidationMessages.Attachments2a3NotUpdated);
                }
                
            }

            ctx.ValidateLookupKey(entry.SiteName, "SiteName", "SiteNames", ValidationMessageType.Warning, ModelAPValidationMessages.SiteNameNotFoundInLookup);
            // An unknown building ID is only Info, while an unknown site name is a Warning.
            ctx.ValidateLookupKey(entry.BuildingID, "BuildingID", "Buildings", ValidationMessageType.Info, ModelAPValidationMessages.BuildingIDNotFoundInLookup);
            ctx.ValidateStringNotEmpty(entry.Address, "Address", ValidationMessageType.Warning, ModelAPValidationMessages.BuildingAddressIsBlank);
            
            
            // The as-cast yields null when there is no containing declaration or it is another
            // declaration type.
            var declaration = ctx.ContainingDeclaration as Declaration2a3;
            // The declaration's coordinates are checked only when the entry's own coordinates are
            // empty and the container is a Declaration2a3. In every other case the entry's
            // coordinates are checked, so empty coordinates there produce the blank Warning.
            if (GeoCoordinatesValidationRules.IsEmpty(entry.Coordinates) && declaration != null) {
                ctx.ValidateObject(declaration.Coordinates, GeoCoordinatesValidationRules.ExecuteRuleSet, GeoCoordinatesValidationRules.IsEmpty,
                    "Coordinates", FormLabels.Coordinates, ValidationMessageType.Warning, ModelAPValidationMessages.BuildingCoordinatesIsBlank, null);
            }
            else {
                ctx.ValidateObject(entry.Coordinates, GeoCoordinatesValidationRules.ExecuteRuleSet, GeoCoordinatesValidationRules.IsEmpty,
                    "Coordinates", FormLabels.Coordinates, ValidationMessageType.Warning, ModelAPValidationMessages.BuildingCoordinatesIsBlank, null);
            }
        }
    }
}
