using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
  using Common = Teltera.SG.ProtocolReporter3.Data.Common; // inside the namespace, so it is found before the Controls.Common namespace
  public class SubmissionHistoryReportConfig : Common.Reports.ReportConfig
  {
    #region Constants

    private const string HELPTOPIC    = "SubmissionHistoryReport";
    private const string STATUS_SUBMITTED = "SUBMITTED";

    #endregion

    #region Properties

    /// <summary>
    /// Get topic within the help 
    /// </summary>
    public override string HelpTopic
    {
      get
      {
        return HELPTOPIC;
      }
    }
    #endregion

    #region Methods

    private string GetDefaultTemplateCode()
    {
      string result = SettingsManager.Current.DataTemplateSettings.Default;

      // Ensure supplied code does not reference a deleted or unavailable template 
      if (String.IsNullOrWhiteSpace(result) ||
          !PluginManager.Current.IsPluginAvailable(result))
      {
        // Otherwise, use any available plugin's default 
        DataTemplatePluginBase item = PluginManager.Current.Plugins.FirstOrDefault();
        if (item != null)
        {
          result = item.Info.ID;
        }
      }

      return result;
    }

    private IEnumerable<Common.Reports.ReportParameterOption> GetTemplateCodes()
    {
      return PluginManager.Current.Plugins
        .Where(p => DataTemplateFeatureSupport.SupportsDueDateReport(p.Info.ID))
        .Select(p => new Common.Reports.ReportParameterOption(p.Info.ID, p.Info.DisplayName));
    }

    private DateTime? GetDefaultEIFDate()
    {
      return SettingsManager.Current.GeneralSettings.DefaultEIFDate;
    }

    #endregion

    #region Constructor

    public SubmissionHistoryReportConfig()
    {
      Title = ReportResources.SubmissionHistoryReportTitle;

      // Create the (empty) the dataset 
      Data = new List<Common.Reports.ReportData>();
      Data.Add(new Common.Reports.ReportData("SubmissionStatusLookup", ReportBuilder.CreateEnumLookup<Common.DataTypes.PR3SubmissionStatus>()));

      // Store report file to use 
      MainReport = new Common.Reports.ReportFile(Assembly.GetExecutingAssembly(),
                                                 "Teltera.SG.ProtocolReporter3.Controls.Reports.SubmissionHistoryReport.rdlc",
                                                 typeof(ReportResources));

      // Get a list of states that have been used for submissions 
      IEnumerable<string> states = null;
      using (var reader = new SubmissionReader(DataRepository.Current))
      {
        var allStates = reader.GetSubmissionStates(null);
        states = allStates != null ? allStates.Select(s => s.Description).ToList() : new List<string>();
      }

      Parameters = new Common.Reports.ReportParameterPrompt[]
                    {
                      new Common.Reports.ReportParameterPrompt("DataTemplate",         // Name 
                                                               Teltera.SG.ProtocolReporter3.Controls.Common.FormLabels.DataTemplate, // Display 
                                                               Common.Reports.ReportParameterPrompt.ParameterType.ComboBox,  // Type 
                                                               GetDefaultTemplateCode(),          // Default 
                                                               GetTemplateCodes(),                // Choices 
                                                               "#SubmissionHistoryParameters_DataTemplate",    // Help anchor 
                                                               "SubmissionHistoryParameters_DataTemplate"),    // Key 

                      new Common.Reports.ReportParameterPrompt("StartDate",            // Name 
                                                               ReportResources.SubmissionDatesStartingAfter, // Display 
                                                               Common.Reports.ReportParameterPrompt.ParameterType.Date,  // Type 
                                                               DateTime.Today.AddYears(-10),        // Default 
                                                               null,                           // Choices 
                                                               "#SubmissionHistoryParameters_DateStart",    // Help anchor 
                                                               "SubmissionHistoryParameters_DateStart"),    // Key 

                      new Common.Reports.ReportParameterPrompt("EndDate",              // Name 
                                                               ReportResources.SubmissionDatesEndingBefore,   // Display name
                                                               Common.Reports.ReportParameterPrompt.ParameterType.Date,   // Type 
                                                               DateTime.Today,                   // Default 
                                                               null,                           // Choices 
                                                               "#SubmissionHistoryParameters_DateEnd",      // Help anchor 
                                                               "SubmissionHistoryParameters_DateEnd"),      // Key 

                      new Common.Reports.ReportParameterPrompt("Statuses",             // Name 
                                                               ReportResources.Statuses,        // Display 
                                                               Common.Reports.ReportParameterPrompt.ParameterType.ComboBox,  // Type 
                                                               STATUS_SUBMITTED,      // Default 
                                                                new Common.Reports.ReportParameterOption[] { 
                                                                  new Common.Reports.ReportParameterOption(STATUS_SUBMITTED, ReportResources.Statuses_SubmittedOrAcceptedByAgency), 
                                                                  new Common.Reports.ReportParameterOption(String.Empty, ReportResources.Statuses_All)},   
                                                               "#SubmissionHistoryParameters_Statuses",     // Help anchor 
                                                               "SubmissionHistoryParameters_Statuses"),     // Key 
                      
                      new Common.Reports.ReportParameterPrompt("States",               // Name 
                                                               ReportResources.State,     // Display 
                                                               Common.Reports.ReportParameterPrompt.ParameterType.SelectBox,  // Type 
                                                               new string[]{},          // Default 
                                                               states.Select(s => new Common.Reports.ReportParameterOption(s, null)),   // Choices 
                                                               "#SubmissionHistoryParameters_State",        // Help anchor 
                                                               "SubmissionHistoryParameters_State"),        // Key 
                      new Common.Reports.ReportParameterPrompt("EIFDate",              // Name 
                                                               ReportResources.DueDatesEIF, // Display 
                                                               Common.Reports.ReportParameterPrompt.ParameterType.Date,   // Type 
                                                               GetDefaultEIFDate(),        // Default 
                                                               null,                           // Choices 
                                                               "#SubmissionHistoryParameters_EIFDate",      // Help anchor 
                                                               "SubmissionHistoryParameters_EIFDate")       // Key 
                    };
    }

    #endregion

    #region Reporting Overrides

    /// <summary>
    /// Returns an enumerable collection of data sources in addition 
    /// to the main report for use when rendering a subreport 
    /// </summary>
    /// <param name="name">The name of the subreport as it appears in the main report (which will have local format codes stripped out)</param>
    /// <param name="parameters">All report parameters, passed as objects keyed by their report name.</param>
    public override IEnumerable<Common.Reports.ReportData> GetDataSourcesForSubreport(string name, Dictionary<string, object> parameters)
    {
      return null;
    }

    /// <summary>
    /// Update the main report's data sources based on the current parameter settings 
    /// </summary>
    public override void UpdateMainDataSources()
    {
      // Remove existing data sources 
      Data.RemoveAll(rd => rd.Name.Equals("SubmissionHistory"));

      DateTime? rangeStart = GetParameterDate("StartDate");
      DateTime? rangeEnd = GetParameterDate("EndDate");

      // Bail out if no date range was provided, since this report is premised on the entire collection being filtered by date range.
      if (!rangeStart.HasValue || !rangeEnd.HasValue)
      {
        return;
      }
      
      string templateCode = GetParameterValue<string>("DataTemplate");

      if (!String.IsNullOrWhiteSpace(templateCode))
      {
        DataTemplatePluginBase plugin = PluginManager.Current.GetPlugin(templateCode);

        if (plugin != null)
        {
          // Convert statuses 
          Teltera.SG.ProtocolReporter3.Data.Common.Storage.SubmissionHistoryStatusFilter filter = GetParameterValue<string>("Statuses") == STATUS_SUBMITTED ?
                      Common.Storage.SubmissionHistoryStatusFilter.Submitted :
                      Common.Storage.SubmissionHistoryStatusFilter.All;

          // Get selected states.
          IEnumerable<string> states = GetParameterValue<IEnumerable<string>>("States");

          // Retrieve data 
          using (var reader = new SubmissionReader(DataRepository.Current))
          {
            IEnumerable<Common.Reports.PastSubmission> data = reader.GetSubmissionHistory(templateCode, rangeStart.Value, rangeEnd.Value, filter, states, plugin);
            if (data != null)
            {
              // Add report data source 
              Data.Add(new Common.Reports.ReportData("SubmissionHistory", data));              
            }
          }
        }
      }
    }

    public override string ValidateParameters()
    {
      // Make sure values are present and properly formed
      DateTime? start = Parameters.First(p => p.Name == "StartDate").Value as DateTime?;
      DateTime? end = Parameters.First(p => p.Name == "EndDate").Value as DateTime?;

      List<string> warnings = new List<string>();
      
      if (start.HasValue && end.HasValue)
      {
        if (end < start)
        {
          warnings.Add(ReportResources.EndDateBeforeStartDate);
        }
      }

      if (!warnings.Any())
      {
        return null;
      }

      return String.Join(String.Format("{0}{0}", Environment.NewLine), warnings.ToArray());
    }
    #endregion
  }
}
