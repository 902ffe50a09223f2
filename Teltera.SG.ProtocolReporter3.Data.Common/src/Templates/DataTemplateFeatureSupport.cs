using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Indicates different advanced DataTemplate functionality support
    /// </summary>
    public static class DataTemplateFeatureSupport
    {
        private const string COMPLETE_SUBMISSION_REPORT_METHOD = "GetCompleteSubmissionDetailsReport";
        private const string ENTRY_SUBREPORT_METHOD = "GetEntrySubreports";
        private const string DUE_DATE_REPORT_METHOD = "GetDueDateInfo";
        private static Dictionary<string, bool> DetailReportSupport = new Dictionary<string, bool>();
        private static Dictionary<string, bool> DueDateReportSupport = new Dictionary<string, bool>();
        private static Dictionary<string, bool> LegacyImportSupport = new Dictionary<string, bool>();
        private static Dictionary<string, bool> UpdateProcessSupport = new Dictionary<string, bool>();
        /// <summary>
        /// Indicates if the specified DataTemplate supports the advanced data entry process that displays a wizard to capture important qualitative information which later
        /// impacts Validation and Reporting Processes.
        /// </summary>
        /// <param name="dataTemplateId">the ID of the DataTemplate to query</param>
        /// <returns><c>true</c> if the DataTemplate supports the new entry wizard; otherwise <c>false</c></returns>
        public static bool SupportsNewEntryWizard(string dataTemplateId)
        {
            try
            {
                var cc = PluginManager.Current.GetPlugin(dataTemplateId).ComponentConfiguration;
                return cc != null && cc.GetEntriesThatAllowAsOfDate() != null && cc.GetEntriesThatAllowFinalReport() != null 
                    && cc.GetEntriesThatCanBeUpdated() != null;
            }
            catch
            {
                return false;
            }
        }

        private static bool ImplementsOwnMethod(Type t, string methodName)
        {
            try
            {
                //check if a method is implemented by testing if the concrete or abstract type declares it
                return !t.GetMethod(methodName).DeclaringType.IsAbstract;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Indicates if the specified DataTemplate supports complex detail reporting capabilities (submission reports, subreports)
        /// </summary>
        /// <param name="dataTemplateId">the DataTemplate to query</param>
        /// <returns><c>true</c> if the DataTemplate supports detail reporting; otherwise <c>false</c></returns>
        public static bool SupportsDetailReports(string dataTemplateId)
        {
            if (!DetailReportSupport.ContainsKey(dataTemplateId))
            {
                try
                {
                    var plugin = PluginManager.Current.GetPlugin(dataTemplateId);
                    if (plugin.ReportConfiguration == null)
                        DetailReportSupport[dataTemplateId] = false;
                    else
                    {
                        var t = plugin.ReportConfiguration.GetType();
                        DetailReportSupport[dataTemplateId] =
                            ImplementsOwnMethod(t, COMPLETE_SUBMISSION_REPORT_METHOD) || ImplementsOwnMethod(t, ENTRY_SUBREPORT_METHOD);
                    }
                }
                catch
                {
                    DetailReportSupport[dataTemplateId] = false;
                }
            }
            return DetailReportSupport[dataTemplateId];
        }
        /// <summary>
        /// Indicates if the specified DataTemplate supports custom due date reporting.
        /// </summary>
        /// <param name="dataTemplateId">the DataTemplate to query</param>
        /// <returns><c>true</c> if the DataTemplate supports due date reporting; otherwise <c>false</c></returns>
        public static bool SupportsDueDateReport(string dataTemplateId)
        {
            if (!DueDateReportSupport.ContainsKey(dataTemplateId))
            {
                try
                {
                    var plugin = PluginManager.Current.GetPlugin(dataTemplateId);
                    if (plugin.ReportConfiguration == null)
                        DueDateReportSupport[dataTemplateId] = false;
                    else
                    {
                        var t = plugin.ReportConfiguration.GetType();
                        DueDateReportSupport[dataTemplateId] =
                            ImplementsOwnMethod(t, DUE_DATE_REPORT_METHOD);
                    }
                }
                catch
                {
                    DueDateReportSupport[dataTemplateId] = false;
                }
            }
            return DueDateReportSupport[dataTemplateId];
        }

        public static bool SupportsLegacyImport(string dataTemplateId)
        {
            if (!LegacyImportSupport.ContainsKey(dataTemplateId))
            {
                try
                {
                    var plugin = PluginManager.Current.GetPlugin(dataTemplateId);
                    LegacyImportSupport[dataTemplateId] = plugin.LegacyDataObjectFactory != null
                        && plugin.LegacyDataObjectFactory.LegacyImport != null
                        && plugin.LegacyDataObjectFactory.LegacyTransform != null
                        && plugin.LegacyDataObjectFactory.LegacyImport.SupportedFileSpecs != null
                        && plugin.LegacyDataObjectFactory.LegacyImport.SupportedFileSpecs.Any();
                }
                catch
                {
                    LegacyImportSupport[dataTemplateId] = false;
                }
            }
            return LegacyImportSupport[dataTemplateId];
        }
        /// <summary>
        /// Indicates if a data template supports the update process reporting.
        /// </summary>
        /// <param name="dataTemplateId">the data template ID</param>
        /// <returns><c>true</c> if the data template supports the update process reporting; otherwise <c>false</c></returns>
        public static bool SupportsUpdateProcess(string dataTemplateId)
        {
            if (!UpdateProcessSupport.ContainsKey(dataTemplateId))
            {
                try
                {
                    var plugin = PluginManager.Current.GetPlugin(dataTemplateId);
                    var submissionArticles = plugin.ComponentConfiguration.GetSubmissionsThatAreUpdates();
                    var entryArticles = plugin.ComponentConfiguration.GetEntriesThatCanBeUpdated();

                    UpdateProcessSupport[dataTemplateId] = submissionArticles != null && submissionArticles.Any()
                        && entryArticles != null && entryArticles.Any();
                }
                catch
                {
                    UpdateProcessSupport[dataTemplateId] = false;
                }
            }
            return UpdateProcessSupport[dataTemplateId];
        }
    }
}
