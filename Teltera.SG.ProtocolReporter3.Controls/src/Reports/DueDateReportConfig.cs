/*
 * Sets up the due dates report: the constructor builds six prompts whose defaults come from
 * settings, the plugin list and the States lookup table, and points the report at an embedded RDLC
 * layout. Once the prompts hold values, ValidateParameters checks the order of the four dates and
 * returns the joined messages, or null when all checks pass. UpdateMainDataSources then reads the
 * template code and dates back out of the prompts, runs a DueDateCalculator with them, and
 * replaces the DueDates and DueDateWarnings entries in Data. Data starts empty and is filled only
 * by that update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

using Teltera.SG.ProtocolReporter3.Controls.Common;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    /// <summary>
    /// Configures the Due Dates Report for generation
    /// </summary>
    public class DueDateReportConfig : ReportConfig
    {
        /// <summary>
        /// Topic key returned by HelpTopic; the per-prompt help topics in the constructor are
        /// separate strings.
        /// </summary>
        private const string HELPTOPIC = "DueDatesReport";

        /// <summary>
        /// Returns the help topic associated with this report
        /// </summary>
        public override string HelpTopic
        {
            get
            {
                return HELPTOPIC;
            }
        }

        // ******************************************************************

        private string GetDefaultTemplateCode()
        {
            string defaultTemplateCode = SettingsManager.Current.DataTemplateSettings.Default;

            // Falls back to the first loaded plugin when the saved default is blank or names a
            // plugin that is not loaded; with no plugins at all, the saved value, possibly blank,
            // is returned unchanged.
            if (string.IsNullOrWhiteSpace(defaultTemplateCode) || 
                !PluginManager.Current.IsPluginAvailable(defaultTemplateCode))
            {
                DataTemplatePluginBase firstPlugin = PluginManager.Current.Plugins.FirstOrDefault();
                if (firstPlugin != null)
                {
                    defaultTemplateCode = firstPlugin.Info.ID;
                }
                
            }
            return defaultTemplateCode;

        }

        /// <summary>
        /// Lists only plugins that support the due date report, as ID and display-name pairs; the
        /// query is not materialized here, so what it yields depends on the plugin list at the time
        /// it is enumerated.
        /// </summary>
        private IEnumerable<ReportParameterOption> GetTemplateCodes()
        {
            return (from p in PluginManager.Current.Plugins
                    where DataTemplateFeatureSupport.SupportsDueDateReport(p.Info.ID)
                    select new ReportParameterOption( p.Info.ID, p.Info.DisplayName) );
        }


        /// <summary>
        /// Both this and the as-of default may be null when the settings hold no date, leaving the
        /// prompt without a default.
        /// </summary>
        private DateTime? GetDefaultEIFDate()
        {
            return SettingsManager.Current.GeneralSettings.DefaultEIFDate;
        }

        private DateTime? GetDefaultAsOfDate()
        {
            return SettingsManager.Current.GeneralSettings.DefaultAsOfDate;
        }

        /// <summary>
        /// Returns null rather than an empty list when lookups are not initialized, or when the
        /// States table or its data is missing, so the prompt then gets no options.
        /// </summary>
        private IEnumerable<ReportParameterOption> GetStates()
        {
            if (!LookupManager.IsInitialized)
                return null;

            LookupTable dtStates = LookupManager.Current.Data.Contains("States") ? LookupManager.Current.Data["States"] : null;

            if (dtStates == null || dtStates.Data == null)
                return null;

            // Skips rows whose table has no Name column or whose name is null, blank or not a
            // string; the name is passed as the value with null as the second argument, where
            // template options pass a display name. ToList fixes the result at call time.
            return (from row in dtStates.Data.AsEnumerable()
                    where row.Table.Columns.Contains("Name") && !string.IsNullOrWhiteSpace(row["Name"] as string)
                    select new ReportParameterOption(row["Name"] as string, null)).ToList();

        }

        /// <summary>
        /// The start date default is always today's date at midnight.
        /// </summary>
        private DateTime GetDefaultStartDate()
        {
            DateTime? date = GetDefaultEIFDate();

            return DateTime.Today;
        }

        // ********************************************************************

        /// <summary>
        /// Constructor method.
        /// </summary>
        public DueDateReportConfig()
        {
            Title = ReportResources.DueDatesReportTitle;
            Data = new List<ReportData>();    // data is provided by calling UpdateMainDataSources()
            // The layout is loaded by full resource name from this assembly's embedded resources,
            // so renaming the file or its folder namespace breaks the lookup.
            MainReport = new ReportFile(Assembly.GetExecutingAssembly(),
                                        "Teltera.SG.ProtocolReporter3.Controls.Reports.DueDateReport.rdlc",
                                        typeof(ReportResources));
            // Prompt names are the keys that GetParameterDate, UpdateMainDataSources and
            // ValidateParameters look up; ValidateParameters uses First and would throw if a date
            // prompt were renamed or removed. Defaults are evaluated once, here, and EndDate
            // defaults to two years after today.
            Parameters = new ReportParameterPrompt[]
            {
                new ReportParameterPrompt(
                        name: "DataTemplate",
                        label: Controls.Common.FormLabels.DataTemplate,
                        type: ReportParameterPrompt.ParameterType.ComboBox,
                        defaultValue: GetDefaultTemplateCode(),
                        options: GetTemplateCodes(),
                        clickHelpTopic: "#DueDatesParameters_DataTemplate",
                        hoverHelpTopic: "DueDatesParameters_DataTemplate"
                ),
                new ReportParameterPrompt(
                        name: "StartDate",
                        label: ReportResources.DueDatesStartingAfter,
                        type: ReportParameterPrompt.ParameterType.Date,
                        defaultValue: GetDefaultStartDate(),
                        options: null,
                        clickHelpTopic: "#DueDatesParameters_DateStart",
                        hoverHelpTopic: "DueDatesParameters_DateStart"
                ),
                new ReportParameterPrompt(
                        name: "EndDate",
                        label: ReportResources.DueDatesEndingBefore,
                        type: ReportParameterPrompt.ParameterType.Date,
                        defaultValue: DateTime.Today.AddYears(2),
                        options: null,
                        clickHelpTopic: "#DueDatesParameters_DateEnd",
                        hoverHelpTopic: "DueDatesParameters_DateEnd"
                ),
                new ReportParameterPrompt(
                        name: "EIFDate",
                        label: ReportResources.DueDatesEIF,
                        type: ReportParameterPrompt.ParameterType.Date,
                        defaultValue: GetDefaultEIFDate(),
                        options: null,
                        clickHelpTopic: "#DueDatesParameters_EIFDate",
                        hoverHelpTopic: "DueDatesParameters_EIFDate"
                ),
                new ReportParameterPrompt(
                        name: "AsOfDate",
                        label: ReportResources.DueDatesAsOf,
                        type: ReportParameterPrompt.ParameterType.Date,
                        defaultValue: GetDefaultAsOfDate(),
                        options: null,
                        clickHelpTopic: "#DueDatesParameters_AsOfDate",
                        hoverHelpTopic: "DueDatesParameters_AsOfDate"
                ),
                new ReportParameterPrompt(
                        name: "State",
                        label: Controls.Common.FormLabels.State,
                        type: ReportParameterPrompt.ParameterType.ComboBox,
                        defaultValue: SettingsManager.Current.GeneralSettings.DefaultState,
                        options: GetStates(),
                        clickHelpTopic: "#DueDatesParameters_State",
                        hoverHelpTopic: "DueDatesParameters_State"
                )
            };
        }

        // ************************************************************************

        /// <summary>
        /// Gets a collection of datasources for a subreport
        /// </summary>
        /// <param name="name">Name of the subreport for which to get datasources</param>
        /// <param name="parameters">Report parameters</param>
        /// <returns>A collection of report datasources</returns>
        public override IEnumerable<ReportData> GetDataSourcesForSubreport(string name, Dictionary<string, Object> parameters)
        {
            // No subreport data sources are supplied for any name.
            return null;
        }

        /// <summary>
        /// Returns the value of the first prompt with this name, or null when no prompt matches or
        /// the value is not a boxed DateTime; a date held as a string, for example, yields null.
        /// </summary>
        public DateTime? GetParameterDate(string name)
        {
            return (from p in Parameters
             where p.Name == name
             select p.Value).FirstOrDefault() as DateTime?;
        }

        public override void UpdateMainDataSources()
        {   
            // Remove any old data 
            Data.RemoveAll(rd => rd.Name.Equals("DueDates"));
            // Removing both entries first keeps repeated updates from stacking duplicate data
            // sets.
            Data.RemoveAll(rd => rd.Name.Equals("DueDateWarnings"));
            // The calculator gets the selected template code, or null if no DataTemplate prompt
            // exists or its value is not a string.
            DueDateCalculator dd = new DueDateCalculator((from p in Parameters
                       where p.Name == "DataTemplate"
                       select p.Value as string).FirstOrDefault());
            
            IEnumerable<DueDate> dueDates = dd.GenerateDueDates(
                    GetParameterDate("StartDate"),
                    GetParameterDate("EndDate"),
                    GetParameterDate("AsOfDate"),
                    GetParameterDate("EIFDate") );
            // When the calculator returns null, no DueDates entry is added, so Data holds only the
            // warnings set.
            if (dueDates != null)
            {
                Data.Add(new ReportData("DueDates", dueDates));
            }

            // Each warning is wrapped in its own ReportData named Warning, and the list is added
            // even when empty, so DueDateWarnings is present after every update that completes.
            List<ReportData> templateWarnings = new List<ReportData>();
            templateWarnings.AddRange(from w in dd.GenerateDueDateReportWarnings(
                    GetParameterDate("StartDate"),
                    GetParameterDate("EndDate"),
                    GetParameterDate("AsOfDate"),
                    GetParameterDate("EIFDate") )
                                      select new ReportData("Warning", w));
            Data.Add(new ReportData("DueDateWarnings", templateWarnings));
        }

        public override string ValidateParameters()
        {
            // The constructor always creates all four prompts, so First finds them. A value that
            // is not a DateTime becomes null and skips every check that involves it.
            DateTime? startDate = Parameters.First(p => p.Name == "StartDate").Value as DateTime?;
            DateTime? endDate = Parameters.First(p => p.Name == "EndDate").Value as DateTime?;
            DateTime? asOfDate = Parameters.First(p => p.Name == "AsOfDate").Value as DateTime?;
            DateTime? eifDate = Parameters.First(p => p.Name == "EIFDate").Value as DateTime?;

            List<string> messages = new List<string>();

            if (startDate.HasValue && endDate.HasValue && endDate.Value < startDate.Value)
            {
                messages.Add(ReportResources.EndDateBeforeStartDate);
            }
            // The end date comparisons include the time of day.
            if (endDate.HasValue && asOfDate.HasValue && endDate.Value < asOfDate.Value)
            {
                messages.Add(ReportResources.EndDateBeforeAsOfDate);
            }
            if (endDate.HasValue && eifDate.HasValue && endDate.Value < eifDate.Value)
            {
                messages.Add(ReportResources.EndDateBeforeEIFDate);
            }
            if (asOfDate.HasValue && eifDate.HasValue)
            {
                // Only this check compares calendar dates alone, so an as-of time of 09:00 and an
                // EIF time of 17:00 on the same day produce no message.
                if (asOfDate.Value.Date < eifDate.Value.Date)
                {
                    messages.Add(ReportResources.AsOfDateBeforeEIFDate);
                }
            }
            if (!messages.Any())
            {
                return null;
            }
            else
            {
                // Messages are separated by a blank line (two newlines); for example, an end date
                // before the start plus an as-of date before the EIF date yields the two resource
                // texts with one empty line between them.
                return String.Join(String.Format("{0}{0}",System.Environment.NewLine),messages.ToArray());
            }
        }
    
    }
}
