/*
 * Builds report configurations for the settings, entry details and submission details reports,
 * along with lookup tables that turn stored enum values and per-submission flags into display
 * rows. For detail reports, the plugin of the first item's data template is fetched. Its report
 * configuration may return a complete report, which then only gets the shared lookup datasets
 * appended. Otherwise a generic declaration data container is built and given subreports that the
 * plugin picks by distinct article codes. The settings report gathers named datasets from the
 * current settings, plugin and lookup managers, with per-plugin article rows flattened by
 * SettingsArticlesReportData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    public static class ReportBuilder
    {
        /// <summary>
        /// Returns a new instance on each call; no data or parameters are attached here.
        /// </summary>
        public static ReportConfig CreateDueDatesReport()
        {
            return new DueDateReportConfig();
        }

        public static ReportConfig CreateSubmissionHistoryReport()
        {
            return new SubmissionHistoryReportConfig();
        }

        /// <summary>
        /// Builds the settings report from an embedded rdlc definition plus datasets read from the
        /// current manager singletons at call time.
        /// </summary>
        public static ReportConfig CreateSettingsReport()
        {
            // The embedded resource is looked up by this exact manifest name (namespace plus file
            // name), so moving or renaming the rdlc file requires changing this string.
            var report = new SettingsReportFile(System.Reflection.Assembly.GetExecutingAssembly(), "Teltera.SG.ProtocolReporter3.Controls.Reports.SettingsReport.rdlc", typeof(ReportResources));
            // Dataset names are what the report definition binds to, so each must match a dataset
            // name in the rdlc. The Templates and LookupFiles rows are lazy LINQ queries,
            // enumerated only when the report reads them.
            var data = new List<ReportData>()
            {
                new ReportData("GeneralSettings", SettingsManager.Current.GeneralSettings),
                new ReportData("DatabaseSettings", SettingsManager.Current.DatabaseSettings),
                new ReportData("Templates", PluginManager.Current.Plugins.Select((p) => new TemplateReportRow(p))),
                new ReportData("LookupFiles", LookupManager.Current.LookupFileData.Select((f) => new LookupFileReportRow(f))),
                new ReportData("Articles", SettingsArticlesReportData.CreateFromPluginManager(PluginManager.Current))
            };
            // Datasets supplied by the report file itself are appended after the manager-based
            // ones.
            data.AddRange(report.GetDataSets());

            // Only 1 report so no subreports for now prompts only 
            var prompts = new ReportParameterPrompt[] { 
                new ReportParameterPrompt("ShowHide", "Show Sections", ReportParameterPrompt.ParameterType.CheckboxList, new string[] {"General","Database","Templates","LookupFiles","LookupData","Articles" }, new ReportParameterOption[]
                { 
                    new ReportParameterOption("General", "General"), 
                    new ReportParameterOption("Database", "Database") ,
                    new ReportParameterOption("Templates", "Templates") ,
                    new ReportParameterOption("Articles", "Template Articles") ,
                    new ReportParameterOption("LookupFiles", "Lookup Files") ,
                    new ReportParameterOption("LookupData", "Lookup Data") 
                }, null, null) };

            // No subreports and no fixed parameters are passed, matching the single-report setup.
            return new SettingsReportConfig(ReportResources.SettingsReportTitle, report, data, null, prompts, null);
        }

        /// <summary>
        /// Produces ID and display text rows so a report can show text for integer enum values
        /// stored in its data. A non-enum T is logged and yields an empty list rather than an
        /// exception.
        /// </summary>
        public static IEnumerable<ReportEnumLookup> CreateEnumLookup<T>()
        {
            var result = new List<ReportEnumLookup>();
            // The runtime check stands in for a generic constraint, so any T compiles and the
            // mismatch is only caught here.
            if (!typeof(Enum).IsAssignableFrom(typeof(T)))
            {
                LoggingWrapper.Warn("Cannot create report lookup value from non-enum type {0}", typeof(T).FullName);
                return result;
            }
            foreach (var item in Enum.GetValues(typeof(T)))
            {
                var value = 0;
                try
                {
                    // Convert.ToInt32 converts through the enum's underlying type. A long-backed
                    // member of 5000000000 throws OverflowException and is skipped, so the result
                    // can hold fewer rows than the enum has values.
                    value = Convert.ToInt32(item);
                }
                catch (OverflowException)
                {
                    LoggingWrapper.Warn("Could not convert {0} from enum {1} to Int32", item, typeof(T).FullName);
                    continue;
                }
                var desc = "";
                // A localized description wins; GetDescription is the fallback when none is found.
                if (!((Enum)item).TryGetLocalizedDescription(out desc))
                    desc = ((Enum)item).GetDescription();
                result.Add(new ReportEnumLookup() { ID = value, DisplayText = desc});
            }
            return result;
        }

        /// <summary>
        /// The same four enum lookup datasets are appended on both detail report paths, whether the
        /// plugin or the generic container built the report.
        /// </summary>
        private static IEnumerable<ReportData> CreateDetailEnumLookups()
        {
            return new ReportData[] 
            {
                new ReportData("EntryStatusLookup", ReportBuilder.CreateEnumLookup<PR3EntryStatus>()),
                new ReportData("SubmissionStatusLookup", ReportBuilder.CreateEnumLookup<PR3SubmissionStatus>()),
                new ReportData("EntryTypeLookup", ReportBuilder.CreateEnumLookup<PR3EntryType>()),
                new ReportData("DeclarationTypeLookup", ReportBuilder.CreateEnumLookup<PR3DeclarationType>())
            };
        }

        /// <summary>
        /// Yields one row per submission keyed by InternalID. Flag is true only when the editor
        /// configuration for that submission's article uses an as-of-date reporting period. A
        /// missing plugin, component configuration or editor configuration gives false.
        /// </summary>
        private static IEnumerable<ReportData> CreateIsInitialLookups(IEnumerable<PR3Submission> submissions)
        {
            var isInitialRows = new List<ReportBoolLookup>();
            foreach (var s in submissions)
            {
                // The plugin is looked up per submission here, whereas the report itself is built
                // with the first submission's plugin only.
                var plugin = GetPlugin(s.DataTemplateCode);
                var config = plugin?.ComponentConfiguration?.GetSubmissionEditorConfiguration(s.APArticle);
                isInitialRows.Add(new ReportBoolLookup() { ID = s.InternalID, Flag = config == null ? false : config.Value.ReportingPeriod == SubmissionEditorConfiguration.ReportingPeriodType.AsOfDate});

            }
            return new ReportData[] { new ReportData("IsInitialLookup", isInitialRows) };
        }

        /// <summary>
        /// Returns null for null or empty input, or when the plugin or either of its configurations
        /// is missing, so callers must handle a null report.
        /// </summary>
        public static ReportConfig CreateEntryDetailsReport(IEnumerable<PR3Entry> entries)
        {
            if (entries == null || !entries.Any())
                return null;

            //update all entries to contain a reference to their parent submission
            ReferenceDataCache.Current.UpdateReferencesTemporary(entries);

            // Only the first entry's template selects the plugin; all other entries are reported
            // through that same plugin.
            var plugin = GetPlugin(entries.First().DataTemplateCode);
            var reportPlugin = plugin?.ReportConfiguration;
            var componentPlugin = plugin?.ComponentConfiguration;

            if (plugin == null || reportPlugin == null || componentPlugin == null)
                return null;
            // Check for a full report config
            ReportConfig result = reportPlugin.GetCompleteEntryDetailsReport(entries, true, true);
            // A complete report from the plugin is used as is apart from the added lookups; no
            // subreports are built for it.
            if (result != null)
            {
                result.Data.AddRange(ReportBuilder.CreateDetailEnumLookups());
                return result;
            }

            //build report using the generic declaration data container
            var config = new DeclarationDataReportConfig(entries, ReportResources.EntryDetailsReportTitle, false, typeof(ReportResources));
            config.Data.AddRange(ReportBuilder.CreateDetailEnumLookups());
            
            // Subreports are chosen from the distinct articles of the given entries.
            config.ApplyDetailReports(CreateSubreports(entries, reportPlugin));

            return config;
        }

        /// <summary>
        /// isAgencyExport is inverted into both plugin flags and passed unchanged to the generic
        /// container.
        /// </summary>
        public static ReportConfig CreateSubmissionDetailsReport(IEnumerable<PR3Submission> submissions, bool isAgencyExport)
        {
            if (submissions == null || !submissions.Any())
                return null;

            var plugin = GetPlugin(submissions.First().DataTemplateCode);
           
            var reportPlugin = plugin?.ReportConfiguration;
            var componentPlugin = plugin?.ComponentConfiguration;

            if (plugin == null || reportPlugin == null || componentPlugin == null)
                return null;

            ReportConfig result = reportPlugin.GetCompleteSubmissionDetailsReport(submissions, !isAgencyExport, !isAgencyExport);
            if (result != null)
            {
                result.Data.AddRange(ReportBuilder.CreateDetailEnumLookups());
                // The IsInitial lookup is added on both submission paths but never for entry
                // reports.
                result.Data.AddRange(ReportBuilder.CreateIsInitialLookups(submissions));
                return result;
            }

            // Runs only on the fallback path and mutates the passed submissions: parent references
            // are set on those with declarations, and missing checksums are filled in.
            foreach (var s in submissions)
            {
                if (s.Declarations != null)
                {
                    // update all entries to contain a reference to their parent submission
                    ReferenceDataCache.Current.UpdateReferencesTemporary(s);
                }
                // An existing checksum is kept; only a null, empty or whitespace value triggers a
                // new calculation.
                if (string.IsNullOrWhiteSpace(s.REPORT_ChecksumValue))
                {
                    var checksum = new PR3Checksum(s, DataRepository.Current, ReferenceDataCache.Current);
                    s.REPORT_ChecksumValue = checksum.Value;
                }
            }

            //build report using the generic declaration data container
            var config = new DeclarationDataReportConfig(submissions, ReportResources.SubmissionDetailsReportTitle, isAgencyExport, typeof(ReportResources));
            config.Data.AddRange(ReportBuilder.CreateDetailEnumLookups());
            config.Data.AddRange(ReportBuilder.CreateIsInitialLookups(submissions));
            
            config.ApplyDetailReports(CreateSubreports(submissions, reportPlugin));

            return config;
        }

        /// <summary>
        /// Callers treat a null result as having no plugin and return no report.
        /// </summary>
        static DataTemplatePluginBase GetPlugin(string dataTemplate)
        {
            return PluginManager.Current.GetPlugin(dataTemplate);
        }

        /// <summary>
        /// Entry reports only get entry-level subreports; a null list from the plugin is treated as
        /// none.
        /// </summary>
        private static List<SubreportFile> CreateSubreports(IEnumerable<PR3Entry> entries, ReportConfigurationBase reportPlugin)
        {
            var entryArticles = entries.Select(e => e.APArticle).Distinct();

            var result = new List<SubreportFile>();

            var entryReports = reportPlugin.GetEntrySubreports(entryArticles);
            if (entryReports != null)
                result.AddRange(entryReports);

            return result;
        }

        /// <summary>
        /// Collects subreports in a fixed order: entry, declaration and submission level, then the
        /// summary subreport from this assembly.
        /// </summary>
        private static List<SubreportFile> CreateSubreports(IEnumerable<PR3Submission> submissions, ReportConfigurationBase reportPlugin)
        { 
            var submissionArticles = submissions.Select(s => s.APArticle).Distinct();
            // Submissions without declarations are skipped. The query is deferred and enumerated
            // separately by each of the two selects below.
            var declarations = submissions.Where(s => s.Declarations != null).SelectMany(s => s.Declarations);
            var declArticles = declarations.Select(d => d.APArticle).Distinct();
            var entryArticles = declarations.SelectMany(d => d.Entries).Select(e => e.APArticle).Distinct();

            var result = new List<SubreportFile>();

            var entryReports = reportPlugin.GetEntrySubreports(entryArticles);
            if (entryReports != null)
                result.AddRange(entryReports);

            var declReports = reportPlugin.GetDeclarationSubreports(declArticles);
            if (declReports != null)
                result.AddRange(declReports);

            var submissionReports = reportPlugin.GetSubmissionSubreports(submissionArticles);
            if (submissionReports != null)
                result.AddRange(submissionReports);

            // Always appended, so the list returned for submission reports is never empty.
            result.Add(new SubreportFile(
                "SubmissionDeclarationSummary",
                System.Reflection.Assembly.GetAssembly(typeof(ReportBuilder)),
                "Teltera.SG.ProtocolReporter3.Controls.Reports.SubmissionDeclarationSummary.rdlc",
                null));

            return result;
        }
    }

    /// <summary>
    /// One row per article of a plugin, used as the Articles dataset of the settings report.
    /// </summary>
    [Serializable]
    public class SettingsArticlesReportData
    {
        private const string SUBMISSION = "Submission";
        private const string DECLARATION = "Declaration";
        private const string ENTRY = "Entry";

        public string DataTemplateCode { get; set; }
        public string ArticleCode { get; set; }
        public string Description { get; set; } 
        public string DataType { get; set; }

        /// <summary>
        /// Maps the article's ID to ArticleCode and its DisplayName to Description, tagging the row
        /// with the template code and the article level.
        /// </summary>
        public static SettingsArticlesReportData CreateFromArticleInfo(string templateCode, ArticleInfo ai, string dataType)
        {
            return new SettingsArticlesReportData() { DataTemplateCode = templateCode, DataType = dataType, Description = ai.DisplayName, ArticleCode = ai.ID };
        }

        /// <summary>
        /// Each article level is fetched in its own try block, so a failure in one still returns
        /// rows from the others. AddRange enumerates the query immediately, so exceptions raised
        /// while building rows are caught as well.
        /// </summary>
        public static IEnumerable<SettingsArticlesReportData> CreateFromPlugin(DataTemplatePluginBase plugin)
        {
            var result = new List<SettingsArticlesReportData>();
            try
            {
                result.AddRange(plugin.ObjectFactory.GetSubmissionArticles().Select((ai) => CreateFromArticleInfo(plugin.Info.ID, ai, SUBMISSION)));
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error(string.Format("Error getting submission articles from {0}", plugin.GetType().FullName), ex);
            }
            try
            {
                result.AddRange(plugin.ObjectFactory.GetDeclarationArticles().Select((ai) => CreateFromArticleInfo(plugin.Info.ID, ai, DECLARATION)));
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error(string.Format("Error getting declaration articles from {0}", plugin.GetType().FullName), ex);
            }
            try
            {
                result.AddRange(plugin.ObjectFactory.GetEntryArticles().Select((ai) => CreateFromArticleInfo(plugin.Info.ID, ai, ENTRY)));
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error(string.Format("Error getting entry articles from {0}", plugin.GetType().FullName), ex);
            }
            return result;
        }

        /// <summary>
        /// Concatenates the rows of every plugin in the order the manager lists them.
        /// </summary>
        public static IEnumerable<SettingsArticlesReportData> CreateFromPluginManager(PluginManager plugins)
        {
            var result = new List<SettingsArticlesReportData>();
            foreach (var plugin in plugins.Plugins)
                result.AddRange(CreateFromPlugin(plugin));
            return result;
        }
    }

    /// <summary>
    /// Settings report config with a fixed help topic and no subreport data.
    /// </summary>
    public class SettingsReportConfig : ReportConfig
    {
        const string HELPTOPIC = "SettingsReport";
        public override string HelpTopic
        {
            get
            {
                return HELPTOPIC;
            }
        }

        public SettingsReportConfig(string title, ReportFile mainReport, List<ReportData> data, IEnumerable<SubreportFile> subreports, IEnumerable<ReportParameterPrompt> parameters, Dictionary<string, object> fixedParameters) : base(title, mainReport, data, subreports, parameters, fixedParameters)
        {
        }

        /// <summary>
        /// Returns null rather than an empty sequence because the settings report has no
        /// subreports.
        /// </summary>
        public override IEnumerable<ReportData> GetDataSourcesForSubreport(string name, Dictionary<string, object> parameters)
        {
            return null;
        }
       
        /// <summary>
        /// No-op, so the datasets gathered when the report was created are never refreshed.
        /// </summary>
        public override void UpdateMainDataSources()
        {
            return;
        }
    }
}
