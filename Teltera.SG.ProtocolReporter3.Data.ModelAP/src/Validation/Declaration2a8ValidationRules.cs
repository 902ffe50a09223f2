/*
 * Grades a missing reporting period by the declaration's entry articles. It is normally an error,
 * but only information when the entries include the processing article and none of them is a
 * location change.
 */
using System.Linq;

using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;


namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{

	public static class Declaration2a8ValidationRules
	{
		public static void ExecuteRuleSet(PR3Declaration declaration, ValidationContext ctx)
		{
			// A null declaration or a null entry list produces no result at all.
			if (declaration == null || declaration.Entries == null)
				return;

			bool includes_2aviii_location_change = declaration.Entries.Any(e => e.APArticle == "2.a.(viii) Location Change");
			// For example, the entries {Processing} give Information, while {Processing, Location
			// Change} or no entries give Error.
			bool includes_just_processing_article = declaration.Entries.Any(e => e.APArticle == "2.a.(viii) Processing") && !includes_2aviii_location_change;
			ValidationMessageType reporting_period_required = includes_just_processing_article
				? ValidationMessageType.Info
				: ValidationMessageType.Error ;
			
			// One result covers both dates. It is filed under the start field when the start is
			// missing, otherwise under the end field.
			ctx.ValidateConditionIsTrue(declaration.ReportingPeriodStart.HasValue && declaration.ReportingPeriodEnd.HasValue,
				!declaration.ReportingPeriodStart.HasValue ? nameof(PR3Declaration.ReportingPeriodStart) : nameof(PR3Declaration.ReportingPeriodEnd), 
				reporting_period_required, 
				ModelAPValidationMessages.Declaration2a8ReportingPeriodBlank);
		}
	}
}
