using System;
using System.Linq;
using System.Text.RegularExpressions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
	public static class AgencyRequestFieldsValidator
	{
		private static readonly Regex[] AgencyRequestRegexes = new Regex[]
		{
			// Standard format
			new Regex("^MC-[A-Za-z]{3}-[0-9]{2}$", RegexOptions.IgnoreCase), 
			// U.B. format
			new Regex("^MC-[A-Za-z]{3}-[0-9]{2}\\.[0-9]$", RegexOptions.IgnoreCase)
		};

		/// <summary>
		/// Returns whether the formatting of the ARN is standard
		/// </summary>
		/// <param name="agencyRequestNumber"></param>
		/// <returns></returns>
		private static bool ValidFormat(string agencyRequestNumber)
		{
			foreach (Regex format in AgencyRequestRegexes)
			{
				if (format.IsMatch(agencyRequestNumber))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Validates an Agency Request Number (e.g. submitted with a declaration) and adds a validation result if any problem is found
		/// </summary>
		/// <param name="agencyRequestNumber"></param>
		public static void ValidateAgencyRequestNumberField(string agencyRequestNumber, ValidationContext ctx)
		{
			if (string.IsNullOrWhiteSpace(agencyRequestNumber))
			{
				ctx.AddResult("AgencyRequestNumber", ValidationMessageType.Error, ValidationMessages.AgencyRequestNumberIsBlank);
				return;
			}
			if (!ValidFormat(agencyRequestNumber))
			{
				ctx.AddResult("AgencyRequestNumber", ValidationMessageType.Warning, ValidationMessages.AgencyRequestNumberBadFormat);
			}
		}

		/// <summary>
		/// Validates an Agency Request Date, and adds a validation result if any problem is found
		/// </summary>
		/// <param name="agencyRequestDate"></param>
		public static void ValidateAgencyRequestDateField(DateTime? agencyRequestDate, ValidationContext ctx)
		{
			ctx.ValidateConditionIsTrue(agencyRequestDate.HasValue, "AgencyRequestDate", ValidationMessageType.Info, ValidationMessages.AgencyRequestDateIsBlank);
			if (agencyRequestDate.HasValue)
			{
				ctx.ValidateConditionIsFalse(agencyRequestDate.Value > DateTime.Today, "AgencyRequestDate", ValidationMessageType.Warning, ValidationMessages.AgencyRequestDateFuture);
				ctx.ValidateDateWithinReasonableRange(agencyRequestDate, "AgencyRequestDate");
			}
		}

		/// <summary>
		/// Validates the attachment references in a declaration -- warning if there is no attachment at declaration-level and
		/// some entry has no attachment (on messages that do not normally require an attachment)
		/// </summary>
		/// <param name="declaration"></param>
		public static void ValidateAttachment(PR3Declaration declaration, ValidationContext ctx)
		{
			if (declaration == null || declaration.DocumentReferences.Any())
			{
				return;
			}
			if (declaration.Entries != null)
			{
				if (!declaration.Entries.Any(e => e.DocumentReferences == null || !e.DocumentReferences.Any()))
				{
					return;
				}
			}
			ctx.AddResult("DocumentReferences", ValidationMessageType.Warning, ValidationMessages.RequestHasNoAttachments);
		}

		/// <summary>
		/// Validates the attachments for a given AP Article are given in the declaration (adds a warning if not)
		/// </summary>
		/// <param name="declaration"></param>
		public static void ValidateAttachment(PR3Declaration declaration, string apArticle, ValidationContext ctx)
		{
			if (declaration == null || declaration.DocumentReferences.Any())
			{
				return;
			}
			if (declaration.Entries != null &&
				!declaration.Entries.Any(e => e.APArticle == apArticle && (e.DocumentReferences == null || !e.DocumentReferences.Any())))
			{
				return;
			}
			ctx.AddResult("DocumentReferences", ValidationMessageType.Warning, string.Format(ValidationMessages.RequestHasNoAttachments2, apArticle));
		}

	}
}
