/*
 * Works out a default reporting period for a declaration as a two-element start/end DateTime?
 * array, or null when no default can be found. Initialize must run first, because the Annual and
 * Quarterly paths build a SubmissionReader on the repository it stores in shared static state.
 * Dates already on the containing submission are reused first. Otherwise the plugin's
 * configuration chooses the date type: AsOf takes a date from template defaults or settings, while
 * Annual and Quarterly roll the last matching submission's period forward. Lookup and read
 * failures are logged and end in null rather than throwing.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    public static class DefaultDateInitializer
    {
        /// <summary>
        /// Calendar quarter of a year, numbered 1 to 4, used to step from the last quarterly period
        /// to the next one.
        /// </summary>
        private struct Quarter
        {
            public int QuarterNumber { get; set; }
            public int Year { get; set; }

            /// <summary>
            /// The month maps to its quarter by rounding month/3 up, so May gives Ceiling(5/3.0) =
            /// Ceiling(1.67) = 2.
            /// </summary>
            public static Quarter GetQuarter(DateTime date)
            {
                return new Quarter()
                {
                    Year = date.Year,
                    QuarterNumber = (int)Math.Ceiling((1.0 * date.Month) / 3.0)
                };
            }

            /// <summary>
            /// Numbers above 4 are carried into later years before mapping, so quarter 5 of 2023
            /// becomes quarter 1 of 2024. Numbers below 1 hit the default case and give null. The
            /// normalisation changes this struct's own fields.
            /// </summary>
            public DateTime?[] ToDateRange()
            {
                while (QuarterNumber > 4)
                {
                    QuarterNumber -= 4;
                    Year++;
                }
                switch (QuarterNumber)
                {
                    case 1:
                        return new DateTime?[] { new DateTime(Year, 1, 1), new DateTime(Year, 3, 31) };
                    case 2:
                        return new DateTime?[] { new DateTime(Year, 4, 1), new DateTime(Year, 6, 30) };
                    case 3:
                        return new DateTime?[] { new DateTime(Year, 7, 1), new DateTime(Year, 9, 30) };
                    case 4:
                        return new DateTime?[] { new DateTime(Year, 10, 1), new DateTime(Year, 12, 31) };
                    default:
                        return null;
                }
            }
        }


        /// <summary>
        /// Repository set by Initialize and used for every last-submission lookup; it stays null
        /// until Initialize is called.
        /// </summary>
        private static DataRepository defaultValuesRepo;

        public static void Initialize(DataRepository repo)
        {
            defaultValuesRepo = repo;
        }

        /// <summary>
        /// Returns the declaration's default start and end, or null. defaultValues feeds only the
        /// AsOf case, and declarationArticle only the Annual and Quarterly cases.
        /// </summary>
        public static DateTime?[] GetDefaultReportingPeriod(string declarationArticle, PR3Submission containingSubmission, DataTemplatePluginBase plugin, StateTemplateDefaults defaultValues)
        {
            // Dates already entered on any declaration of the same submission win over every
            // configured default. The first such declaration's start and end are copied as they
            // stand, so one of the two may be null.
            if (containingSubmission.Declarations != null && containingSubmission.Declarations.Any(d => d.ReportingPeriodStart.HasValue || d.ReportingPeriodEnd.HasValue))
            {
                var firstDeclWithDate = containingSubmission.Declarations.Where(d => d.ReportingPeriodStart.HasValue || d.ReportingPeriodEnd.HasValue).FirstOrDefault();
                if (firstDeclWithDate != null)
                {
                    return new DateTime?[] { firstDeclWithDate.ReportingPeriodStart, firstDeclWithDate.ReportingPeriodEnd };
                }
            }

            // Stays null if the plugin lookup throws, which skips the switch and returns null.
            DefaultDateConfiguration? config = null;
            try
            {
                config = plugin.ComponentConfiguration.GetSubmissionDefaultDateConfiguration(containingSubmission.APArticle);
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error(string.Format("Could not get default reporting period for {0} submission in {1} plugin", containingSubmission?.APArticle, containingSubmission?.DataTemplateCode), ex);
            }

            if (config.HasValue)
            {
                switch (config.Value.DateType)
                {
                    // An as-of period is a single day, so the same date is used as both start and
                    // end.
                    case DefaultDateType.AsOf:
                        DateTime? asOfDate = GetDefaultAsOfDate(defaultValues);
                        if (asOfDate.HasValue)
                        {
                            return new DateTime?[] { asOfDate, asOfDate };
                        }
                        else
                        {
                            return null;
                        }
                    // The last submission is matched on template code, state, state code and the
                    // configuration's article codes. If the read fails it stays null, and the
                    // annual calculation then returns null.
                    case DefaultDateType.Annual:
                        PR3Submission lastSubmission = null;
                        try
                        {
                            using (var reader = new SubmissionReader(defaultValuesRepo))
                            {
                                lastSubmission = reader.GetLastSubmissionForType(containingSubmission.DataTemplateCode, containingSubmission.State, containingSubmission.StateCode, config.Value.SubmissionArticleCodes);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingWrapper.Error("Failed to retrieve last submission from data repo", ex);
                        }
                        return GetDefaultAnnualReportingPeriod(declarationArticle, lastSubmission, plugin);
                    // Same lookup as the annual case, but the result is stepped forward by one
                    // quarter instead of one year.
                    case DefaultDateType.Quarterly:
                        PR3Submission lastQuarterlySubmission = null;
                        try
                        {
                            using (var reader = new SubmissionReader(defaultValuesRepo))
                            {
                                lastQuarterlySubmission = reader.GetLastSubmissionForType(containingSubmission.DataTemplateCode, containingSubmission.State, containingSubmission.StateCode, config.Value.SubmissionArticleCodes);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingWrapper.Error("Failed to retrieve last submission from data repo", ex);
                        }
                        return GetDefaultQuarterlyReportingPeriod(declarationArticle, lastQuarterlySubmission);
                    default:
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// Precedence is the template defaults' AsOfDate, then the settings' DefaultAsOfDate, then
        /// DefaultEIFDate. Settings are read only when SettingsManager is initialized and has
        /// general settings; otherwise the result is null.
        /// </summary>
        private static DateTime? GetDefaultAsOfDate(StateTemplateDefaults defaultValues)
        {
            DateTime? result;
            if (defaultValues != null)
            {
                result = defaultValues.AsOfDate;
                if (result.HasValue)
                {
                    return defaultValues.AsOfDate;
                }
            }
            if (SettingsManager.IsInitialized && SettingsManager.Current.GeneralSettings != null)
            {
                result = SettingsManager.Current.GeneralSettings.DefaultAsOfDate;
                if (result.HasValue)
                {
                    result = SettingsManager.Current.GeneralSettings.DefaultAsOfDate;
                    return new DateTime?(result.Value);
                }
                result = SettingsManager.Current.GeneralSettings.DefaultEIFDate;
                if (result.HasValue)
                {
                    result = SettingsManager.Current.GeneralSettings.DefaultEIFDate;
                    return new DateTime?(result.Value);
                }
            }
            return null;
        }

        /// <summary>
        /// Prefers the declaration whose APArticle matches; if there is none, or it has no dates,
        /// it takes the first declaration with a start or end. The result is therefore either null
        /// or a declaration with at least one date, which callers rely on when they read
        /// ReportingPeriodStart.Value.
        /// </summary>
        private static PR3Declaration GetLastMatchingDeclaration(string declarationArticle, PR3Submission lastSubmission)
        {
            if (lastSubmission == null || lastSubmission.Declarations == null)
                return null;

            var decl = lastSubmission.Declarations.FirstOrDefault(d => d.APArticle == declarationArticle);

            if (decl == null || (!decl.ReportingPeriodStart.HasValue && !decl.ReportingPeriodEnd.HasValue))
                decl = lastSubmission.Declarations.FirstOrDefault(d => d.ReportingPeriodStart.HasValue || d.ReportingPeriodEnd.HasValue); //If no declaration with a matching article, or if the found declaration's start and end are empty, move on to the next declaration.

            return decl;
        }

        /// <summary>
        /// Rolls a last submission's period forward. The date type is looked up for that
        /// submission's own article, and a failed lookup falls through to the calendar-year
        /// default.
        /// </summary>
        public static DateTime?[] GetDefaultAnnualReportingPeriod(string declarationArticle, PR3Submission lastSubmission, DataTemplatePluginBase plugin)
        {
            PR3Declaration decl = GetLastMatchingDeclaration(declarationArticle, lastSubmission);

            //If no declaration with a matching article, or if the found declaration's start and end are empty, move on to the next declaration.
            if (decl == null || (!decl.ReportingPeriodStart.HasValue && !decl.ReportingPeriodEnd.HasValue))
                return null;

            if (lastSubmission == null)
                return null;

            DefaultDateConfiguration? config = null;
            try
            {
                config = plugin.ComponentConfiguration.GetSubmissionDefaultDateConfiguration(lastSubmission.APArticle);
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error(string.Format("Could not get default reporting period for {0} submission in {1} plugin", lastSubmission?.APArticle, plugin?.GetType().FullName), ex);
            }

            if (config.HasValue)
            {
                switch (config.Value.DateType)
                {
                    case DefaultDateType.AsOf:
                        //For AsOf dates, the period starts the day after the last one ended and runs to the end of that year.
                        var twophaseasofrepstart = (decl.ReportingPeriodEnd.HasValue ? decl.ReportingPeriodEnd.Value : decl.ReportingPeriodStart.Value).AddDays(1);
                        // An end date (or a start, when there is no end) of 30 June 2023 gives 1
                        // July to 31 December 2023, while 31 December 2023 gives the whole of
                        // 2024.
                        var twophaserepend = new DateTime(twophaseasofrepstart.Year, 12, 31);
                        return new DateTime?[] { twophaseasofrepstart, twophaserepend };
                    default:
                        break;
                }
            }

            //Else we default... use whichever is not null between the end/beginning, to compute reporting period for 1/1-12/31 of the following year...
            var reportingPeriodYear = decl.ReportingPeriodEnd.HasValue ? decl.ReportingPeriodEnd.Value.Year : decl.ReportingPeriodStart.Value.Year;

            // A last end of 31 December 2023, or a start in 2023 with no end, gives 1 January to
            // 31 December 2024.
            var repstart = new DateTime(reportingPeriodYear + 1, 1, 1);
            var repend = new DateTime(reportingPeriodYear + 1, 12, 31);

            return new DateTime?[] { repstart, repend };
        }

        private static DateTime?[] GetDefaultQuarterlyReportingPeriod(string declarationArticle, PR3Submission lastSubmission)
        {
            PR3Declaration decl = GetLastMatchingDeclaration(declarationArticle, lastSubmission);

            //If no declaration with a matching article, or if the found declaration's start and end are empty, move on to the next declaration.
            if (decl == null)
                return null;

            // The end date, or the start when there is no end, fixes the quarter that is advanced;
            // an end of 31 December 2023 leads to 1 January to 31 March 2024.
            var currentQuarter = Quarter.GetQuarter(decl.ReportingPeriodEnd.HasValue ? decl.ReportingPeriodEnd.Value : decl.ReportingPeriodStart.Value);
            currentQuarter.QuarterNumber++;
            return currentQuarter.ToDateRange();
        }
    }
}
