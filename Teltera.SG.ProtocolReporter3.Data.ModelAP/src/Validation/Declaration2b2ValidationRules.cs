/*
 * Requires a related site name on a Declaration2b2 and checks it against the SiteName column of
 * the SiteNames lookup.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
	public static class Declaration2b2ValidationRules
    {
        public static void ExecuteRuleSet(Declaration2b2 dec, ValidationContext ctx)
        {
			ctx.ValidateStringNotEmpty(dec.RelatedSiteName, nameof(Declaration2b2.RelatedSiteName), ValidationMessageType.Error, ModelAPValidationMessages.RelatedSiteNameIsBlank);
			// Both calls always run, since nothing returns between them. An empty name is graded
			// as an error, and a name not found in the lookup is graded as a warning.
			ctx.ValidateLookupData(dec.RelatedSiteName, nameof(Declaration2b2.RelatedSiteName), "SiteNames", "SiteName", ValidationMessageType.Warning, ModelAPValidationMessages.RelatedSiteNameNotInLookup);
        }
    }
}
