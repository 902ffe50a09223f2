/*
 * Grades a missing reporting period for declarations in a General submission. It is an error
 * unless the entries include 2.a.(ix)(b) without any 2.a.(ix)(a), in which case it is only
 * information. Declarations with no containing submission, or in any other submission, are not
 * checked.
 */
using System.Linq;

using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;


namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Validation
{
    internal class Declaration2a9ValidationRules
    {
		public static void ValidateReportingPeriodForGeneralSubmission(PR3Declaration declaration, ValidationContext ctx)
		{
			if (declaration == null || declaration.Entries == null || ctx.ContainingSubmission == null 
				|| ctx.ContainingSubmission.APArticle != "General")
				return;

			bool includes_2aix_decl_initial = declaration.Entries.Any(e => e.APArticle == "2.a.(ix)(a)");
			bool includes_2aix_final = declaration.Entries.Any(e => e.APArticle == "2.a.(ix)(b)");
			// For example, the entries {(ix)(b)} give Information, while {(ix)(a), (ix)(b)} or an
			// empty list give Error.
			bool includes_2aix_final_without_initial = includes_2aix_final && !includes_2aix_decl_initial;
			ValidationMessageType reporting_period_required = includes_2aix_final_without_initial ? ValidationMessageType.Info : ValidationMessageType.Error;

			// A single result is filed under the start field if the start is missing, otherwise
			// under the end field.
			ctx.ValidateConditionIsTrue(declaration.ReportingPeriodStart.HasValue && declaration.ReportingPeriodEnd.HasValue,
				!declaration.ReportingPeriodStart.HasValue ? nameof(PR3Declaration.ReportingPeriodStart) : nameof(PR3Declaration.ReportingPeriodEnd),
				reporting_period_required, 
				ModelAPValidationMessages.Declaration2a9ReportingPeriodBlank);
		}
	}
}
