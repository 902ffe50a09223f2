using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
	public static class SubmissionValidationRules
	{

		/// <summary>
		/// Execute a rule set for a PR3Submission Object.
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="ctx"></param>
		/// <param name="plugin">The plugin that is in use.</param>
		public static void ExecuteRuleSet(PR3Submission submission,
									ValidationContext ctx,
									DataTemplatePluginBase plugin)
		{
			// Validate some fields
			ctx.ValidateStringNotEmpty(submission.ObjectTitle,
									"SubmissionTitle",
									 ValidationMessageType.Warning,
									 ValidationMessages.SubmissionTitleIsBlank);
			ctx.ValidateStringNotEmpty(submission.State,
									"State",
									 ValidationMessageType.Error,
									 ValidationMessages.StateIsBlank);
			ctx.ValidateStringNotEmpty(submission.DeclarableComments,
									"DeclarableComments",
							   ValidationMessageType.Info,
							   ValidationMessages.DeclarableCommentsIsBlank);
			ctx.ValidateConditionIsTrue(submission.SubmissionDate != null,
								"SubmissionDate",
								 ValidationMessageType.Warning,
								 ValidationMessages.SubmissionDateIsBlank);

			ctx.ValidateLookupData(submission.State,
									"State",
									"States",
									"Name",
									 ValidationMessageType.Warning,
									 ValidationMessages.StateNotFoundInLookup);
			if (submission.SubmissionDate!=null)
			{
				ctx.ValidateConditionIsTrue(submission.SubmissionDate.Value >= DateTime.Today,
									"SubmissionDate",
									 ValidationMessageType.Info,
									 ValidationMessages.SubmissionDateInThePast);
				ctx.ValidateDateWithinReasonableRange(submission.SubmissionDate,
												"SubmissionDate");
			}

			// a submission has to have at least one declaration in it.
			ctx.ValidateConditionIsFalse(submission.Declarations == null || submission.Declarations.Count == 0,
											"Declarations",
											 ValidationMessageType.Error,
											 ValidationMessages.SubmissionContainsNoDeclarations);

			// to be able to validate the declarations we to verify that the submission has the required array of declarations as defined
			// by the plugin's object factory.
			ValidDeclarationArticles(submission, ctx, plugin);

			// validate the document references
			ctx.ValidateCollection(submission.DocumentReferences,
								DocumentReferenceValidationRules.ExecuteRuleSet,
								DocumentReferenceValidationRules.IsEmpty,
								"DocumentReferences",
								 ValidationMessages.DocumentReferences,
								 ValidationMessageType.Warning,
								 ValidationMessages.DocumentRefIsBlank,
								 ValidationMessageType.Info,
								 ValidationMessages.DocumentRefsAreBlank);

			// validate the initial declaration number
			ctx.ValidateConditionIsTrue(submission.InitialDeclarationNumber > 0,
									"Declarations",
									 ValidationMessageType.Error,
									 ValidationMessages.DeclarationNumberZeroOrNegative);


            // Validate the declaration numbers against other submissions
            ValidateDeclarationNumbersAgainstOtherSubmissions(submission, ctx);

			// Validate the reporting period dates against other submissions
			ValidateReportingPeriodsAgainstOtherSubmissions(submission,
															ctx,
															plugin);

			// Validate the INFCIRCNumbers
			ValidateConsistentINFCIRCNumbers(submission, ctx);

			// Validate the reporting period within the submission itself
			ValidateConsistentReportingPeriods(submission, ctx);

			// Validate the articles that can have multiple declarations
			ValidateArticlesThatCanHaveMultipleDeclarations(submission, ctx);

			// Validate the status of the entries
			CheckEntryStatuses(submission, ctx);
		}

		/// <summary>
		/// Checks the statuses of each entry.
		/// </summary>
		/// <param name="submission">The submission.</param>
		/// <param name="ctx">The CTX.</param>
		private static void CheckEntryStatuses(PR3Submission submission,
												ValidationContext ctx)
		{
			if (submission.Declarations == null)
			{ return; }
			// Do not allow cancelled entries
			var cancelledEntryStatus =
				submission.Declarations.SelectMany(d => d.Entries)
										.Select(e => e.Status)
										.Distinct()
										.Where(s => CANCELLED_ENTRY_STATUSES.Contains(s));
			if (cancelledEntryStatus.Any())
			{
				// produce a warning
				string cancelledMsg =
					string.Format(ValidationMessages.SubmissionContainsCancelledEntries,
								  string.Join(", ", cancelledEntryStatus.Select(s => s.GetDescription()).ToArray()));
				ctx.AddResult("Status", ValidationMessageType.Warning, cancelledMsg);
			}

			// If the status of the submission is anything approaching submitted all the entries should be ready for submission
			if (!COMPLETE_SUBMISSION_STATUSES.Contains(submission.Status))
			{
				return;
			}

			var draftEntryStatus =
				submission.Declarations.SelectMany(d => d.Entries)
										.Select(e => e.Status)
										.Distinct()
										.Where(s => DRAFT_ENTRY_STATUSES.Contains(s));
			if (draftEntryStatus.Any())
			{
				// produce a warning
				string draftMsg = string.Format(ValidationMessages.NonDraftSubmissionContainsDraftEntries,
												 submission.Status.GetDescription(),
												 string.Join(", ", draftEntryStatus.Select(s => s.GetDescription()).ToArray()));
				ctx.AddResult("Status", ValidationMessageType.Warning, draftMsg);
			}
		}

		/// <summary>
		/// Validates the declaration articles for submission.
		/// </summary>
		/// <param name="submission">The submission.</param>
		/// <param name="ctx">The CTX.</param>
		/// <param name="plugin">The plugin.</param>
		private static void ValidDeclarationArticles(PR3Submission submission,
													ValidationContext ctx,
													DataTemplatePluginBase plugin)
		{
			if (plugin == null || plugin.ObjectFactory == null)
			{ return; }
			if (submission.Declarations == null || submission.Declarations.Count == 0)
			{ return; }

			try
			{
				List<string> RequaredDeclarationNotFoundList = new List<string>();
				List<string> RedundantDeclarationFoundList = new List<string>();
				DeclarationArticleInfo[] _requiredDeclarations = plugin
					.ObjectFactory
					.GetDeclarationArticlesForSubmission(submission.APArticle);

				foreach (var da in _requiredDeclarations)
				{
					int _count = submission.Declarations
						.Where(d => d.APArticle.Equals(da.ID))
						.Count();

					if (_count < da.MinimumRequired)
					{ RequaredDeclarationNotFoundList.Add(da.ID); }

					if (da.MaximumAllowable.HasValue)
					{
						if (_count > da.MaximumAllowable.Value)
						{ RedundantDeclarationFoundList.Add(da.ID); }
					}
				}

				// are any declarations not part of the allowed list (e.g. declaring something other than Main Article 2)
				var disallowedDeclarations = submission.Declarations
					.Where(d => !_requiredDeclarations.Any(da => d.APArticle.Equals(da.ID)))
					.Select(d => d.APArticle);

				if (RequaredDeclarationNotFoundList.Any())
				{
					ctx.AddResult("Declarations",
	ValidationMessageType.Error,
	string.Format(ValidationMessages.SubmissionDoesNotContainRequiredDeclarations,
		submission.APArticle,
		string.Join(", ", RequaredDeclarationNotFoundList.Distinct().ToArray())));
				}

				if (RedundantDeclarationFoundList.Any())
				{
					ctx.AddResult("Declarations",
	ValidationMessageType.Error,
	string.Format(ValidationMessages.SubmissionContainsMoreThanOneDeclaration,
		submission.APArticle,
		string.Join(", ", RedundantDeclarationFoundList.Distinct().ToArray())));
				}

				if (disallowedDeclarations.Any())
				{
					ctx.AddResult("Declarations",
						ValidationMessageType.Error,
						string.Format(ValidationMessages.SubmissionContainsInvalidDeclaration,
							submission.APArticle,
							string.Join(", ", disallowedDeclarations.Distinct().ToArray()))
						);
				}
			}
			catch
			{
				ctx.AddResult(string.Empty,
							ValidationMessageType.Error,
							string.Format(ValidationMessages.SubmissionTypeNotRecognized, submission.APArticle));
			}
		}

		/// <summary>
		/// Validates the articles that can have multiple declarations.
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="ctx"></param>
		private static void ValidateArticlesThatCanHaveMultipleDeclarations(PR3Submission submission,
																			ValidationContext ctx)
		{
			if (submission.Declarations == null)
			{ return; }
			var articleCodes = submission.Declarations.Select(d => d.APArticle).Distinct();
			foreach (string article in articleCodes)
			{

				IEnumerable<PR3Declaration> thisArticelsDeclarations = submission
					.Declarations
					.Where(d => d.APArticle == article);
				bool isNTD = thisArticelsDeclarations.Where(d => d.DeclarationType == PR3DeclarationType.NothingToDeclare).Any();
				//if it is NTD only 1
				ctx.ValidateConditionIsFalse(isNTD && thisArticelsDeclarations.Count() > 1,
					"Declarations",
						ValidationMessageType.Warning,
						string.Format(ValidationMessages.SubmissionNothingToDeclareMultipleDeclarations, article));
			}
		}

		/// <summary>
		/// Validates the consistent reporting periods.
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="ctx"></param>
		private static void ValidateConsistentReportingPeriods(PR3Submission submission,
																ValidationContext ctx)
		{
			if (submission.Declarations == null)
			{ return; }
			IEnumerable<DateTime> startDates = submission.Declarations
				.Where(d => d.ReportingPeriodStart != null)
				.Select(d => d.ReportingPeriodStart.Value.Date)
				.Distinct();
			IEnumerable<DateTime> endDates = submission.Declarations
				.Where(d => d.ReportingPeriodEnd != null)
				.Select(d => d.ReportingPeriodEnd.Value.Date)
				.Distinct();
			ctx.ValidateConditionIsTrue(startDates.Count() <= 1 && endDates.Count() <= 1,
										 "Declarations",
										 ValidationMessageType.Warning,
										 ValidationMessages.SubmissionMultipleReportingPeriods);
		}

		/// <summary>
		/// Validates the I n f c i r c numbers.
		/// </summary>
		/// <param name="submission"></param>
		/// <param name="ctx"></param>
		private static void ValidateConsistentINFCIRCNumbers(PR3Submission submission,
																ValidationContext ctx)
		{
			if (submission.Declarations == null)
			{ return; }
			IEnumerable<string> inf2icircs = submission.Declarations
																	.Select(d => d.INFCIRC)
																	.Where(i => !string.IsNullOrWhiteSpace(i))
																	.Distinct();
			ctx.ValidateConditionIsTrue(inf2icircs.Count() <= 1,
									 "Declarations",
									 ValidationMessageType.Warning,
									 string.Format(ValidationMessages.SubmissionMultipleINFCIRCs,
													string.Join(", ", inf2icircs.ToArray())));
		}

		/// <summary>
		/// Validates the reporting period overlaps.
		/// </summary>
		/// <param name="submission">The submission.</param>
		/// <param name="ctx">The CTX.</param>
		/// <param name="plugin">The plugin.</param>
		private static void ValidateReportingPeriodsAgainstOtherSubmissions(PR3Submission submission,
																			ValidationContext ctx,
																			DataTemplatePluginBase plugin)
		{
			if (ctx.DataReader != null &&
				plugin != null &&
				plugin.ComponentConfiguration != null)
			{
				var dateConfig = plugin.ComponentConfiguration
									.GetSubmissionDefaultDateConfiguration(submission.APArticle);
				string[] articleCodes =
					(dateConfig != null
						&& dateConfig.Value.SubmissionArticleCodes != null
						&& dateConfig.Value.SubmissionArticleCodes.Any()
					) ? (dateConfig.Value.SubmissionArticleCodes.ToArray())
						: (new string[] { submission.APArticle });

				// get the last submission of the same type from the db
				PR3Submission lastSubmission =
					ctx.DataReader.GetLastSubmissionForType(submission.DataTemplateCode,
															submission.State,
															submission.StateCode,
															articleCodes);
				// if there was no last submission return
				if (lastSubmission == null || lastSubmission.Declarations == null || submission.Declarations == null)
				{ return; }

				// loop through the declarations
				foreach (PR3Declaration dec in submission.Declarations)
				{
					// skip NTDs
					if (dec.ReportingPeriodStart == null
						&& dec.ReportingPeriodEnd == null)
					{ continue; }

					DateTime startDate = (dec.ReportingPeriodStart == null) ?
												(dec.ReportingPeriodEnd.Value)
												: (dec.ReportingPeriodStart.Value);

					string decTypeCode = articleCodes.CombineWithOrConjunction();

					// find the corresponding the declaration in the last submission
					PR3Declaration lastDecBase =
						lastSubmission.Declarations
									.OrderByDescending(d => ((d.ReportingPeriodEnd == null) ?
																	(d.ReportingPeriodStart)
																	: (d.ReportingPeriodEnd.Value))
										)
									.FirstOrDefault(d => d.APArticle == dec.APArticle);

					// get a validation context for the current declaration (and the state) for the reporting period field
					ValidationContext decCtx = ctx.GetContextForSubfield("Declarations",
															ValidationMessages.Declaration,
															dec.InternalID,
															dec.DeclarationNumber,
															null,
															dec,
															null);
					if (lastDecBase == null)
					{
						decCtx.AddResult("ReportingPeriodStart",
							 ValidationMessageType.Warning,
							 string.Format(ValidationMessages.MatchingReportingPeriod_NotFound,
							 decTypeCode,
							 dec.APArticle
							 )
						);
					}
					else
					{
						if (lastDecBase.ReportingPeriodStart == null &&
							lastDecBase.ReportingPeriodEnd == null)
						{
							decCtx.AddResult("ReportingPeriodStart",
								 ValidationMessageType.Warning,
								 string.Format(ValidationMessages.MatchingReportingPeriod_NullDate,
												decTypeCode,
												dec.APArticle
								 )
							);
							continue;
						}

						DateTime EndDate = (lastDecBase.ReportingPeriodEnd == null) ? (lastDecBase.ReportingPeriodStart.Value) : (lastDecBase.ReportingPeriodEnd.Value);

						// check the dates
						if (startDate.Date <= EndDate.Date)
						{
							decCtx.AddResult("ReportingPeriodStart",
								 ValidationMessageType.Warning,
								 string.Format(ValidationMessages.MatchingReportingPeriod_Overlap,
												decTypeCode,
												dec.APArticle,
												EndDate.ToString("yyyy-MMM-dd"))
							);
						}
						if (startDate.Date > EndDate.Date.AddDays(1))
						{
							decCtx.AddResult("ReportingPeriodStart",
								 ValidationMessageType.Warning,
								 string.Format(ValidationMessages.MatchingReportingPeriod_Gap,
												decTypeCode,
												dec.APArticle,
												EndDate.ToString("yyyy-MMM-dd"))
							);
						}
					}
				}
			}
		}

		/// <summary>
		/// Validates the declaration numbers against other submissions.
		/// </summary>
		/// <param name="submission">The submission.</param>
		/// <param name="ctx">The CTX.</param>
		private static void ValidateDeclarationNumbersAgainstOtherSubmissions(PR3Submission submission,
															ValidationContext ctx)
		{
			if (ctx.DataReader != null)
			{
				// check if the declaration numbers overlap
				bool? numbersValid = ctx.DataReader.AreDeclarationNumbersValid(submission.DataTemplateCode,
																			submission.State,
																			submission.StateCode,
																			submission.InternalID,
																			submission.InitialDeclarationNumber ?? 1,
																			submission.Declarations == null ? 0 : submission.Declarations.Count);

				if (numbersValid != null && numbersValid == false)
				{
					// declaration numbers overlap. Get next valid declaration number.
					int nextDecNumber = ctx.DataReader.GetNextDeclarationNumber(submission.DataTemplateCode,
																				submission.State,
																				submission.StateCode,
																				submission.InternalID);

					string msg = (!string.IsNullOrWhiteSpace(submission.State)) ?
						(string.Format(ValidationMessages.DeclarationNumberOverlap_WithState, submission.State, submission.StateCode, nextDecNumber))
						: (string.Format(ValidationMessages.DeclarationNumberOverlap, nextDecNumber));

					ctx.AddResult("Declarations",
								 ValidationMessageType.Warning,
								 msg);
					// no need to continue with other validations
					// since the validation above will trigger another save with a proposal
					// which will be rechecked again.
					// also duplicated Declaration Numbers cause irregularity in the following checks
					return;
				}

				// check if there are gaps in the declaration numbering
				int? gapDecNumber = ctx.DataReader.ValidateDeclarationNumberGap(submission.DataTemplateCode,
																				submission.State,
																				submission.StateCode,
																				submission.InternalID,
																				submission.InitialDeclarationNumber ?? 1,
																				submission.DeclarationCount);

				if (gapDecNumber != null)
				{
					string msg = (!string.IsNullOrWhiteSpace(submission.State)) ?
						(string.Format(ValidationMessages.DeclarationNumberGap_WithState,
							submission.InitialDeclarationNumber,
							(gapDecNumber.Value - 1), gapDecNumber.Value, submission.State
							))
						: (string.Format(ValidationMessages.DeclarationNumberGap,
							submission.InitialDeclarationNumber,
							(gapDecNumber.Value - 1),
							gapDecNumber.Value
						));

					ctx.ValidateConditionIsFalse(gapDecNumber != null,
						"Declarations",
						ValidationMessageType.Warning,
						msg);
				}
			}
		}

		/// <summary>
		/// Entry statuses considered to be cancelled.
		/// </summary>
		private static readonly PR3EntryStatus[] CANCELLED_ENTRY_STATUSES =
		new[]
		{
		PR3EntryStatus.Cancelled
	};

		/// <summary>
		/// Entry statuses considered to be in draft, i.e. not ready for Agency consumption.
		/// </summary>
		private static readonly PR3EntryStatus[] DRAFT_ENTRY_STATUSES =
		new[]
		{
		PR3EntryStatus.Draft,
		PR3EntryStatus.ReadyForSRA,
		PR3EntryStatus.RevisionRequired,
		PR3EntryStatus.SRAReview,
		PR3EntryStatus.UpdateRequired
	};

		/// <summary>
		/// Submission statuses considered to be nearing the end of the preparation process.
		/// </summary>
		private static readonly PR3SubmissionStatus[] COMPLETE_SUBMISSION_STATUSES =
		new[]
		{
		PR3SubmissionStatus.AcceptedByAgency,
		PR3SubmissionStatus.ReadyForAgency,
		PR3SubmissionStatus.SubmittedToAgency
	};

	}
}
