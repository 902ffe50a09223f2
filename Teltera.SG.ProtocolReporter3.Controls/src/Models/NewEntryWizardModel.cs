using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Controls.Common;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
	/// <summary>
	/// Model used to contain and update entry information as the user
	/// steps through the new entry wizard.
	/// </summary>
	public class NewEntryWizardModel : PropertyChangeBase
	{
		#region Private fields

		// Backing fields for selections
		private DataTemplateInfo _selectedTemplate = null;
		private ArticleInfo _selectedArticle = null;
		private TimePeriodAnswer _selectedTimePeriod = null;
		private bool? _isFinalReport = null;

        private DateTime _createdDate = DateTime.Now;

        // Backing field for results
        private PR3Entry _results = null;

		#endregion

		#region Constructor

		/// <summary>
		/// Class constructor initializes available options for
		/// each wizard question.
		/// </summary>
		public NewEntryWizardModel()
		{
			// Get Templates list from plugins
            TemplateQuestionAnswers = PluginManager.Current.Plugins.Select(p => p.Info).Where(p => DataTemplateFeatureSupport.SupportsNewEntryWizard(p.ID));

			// jira PR3-1  Designate that 'final' fields are for entries that report on 'everything'
			FinalReportAnswers = new List<FinalReportSelection>()
				{
					new FinalReportSelection(true, FormLabels.EntryWizardActivityFinalReportAnswerIsFinal),
					new FinalReportSelection(false, FormLabels.EntryWizardActivityFinalReportAnswerIsNotFinal)
				};

			// jira PR3-17  Identification - Default to contributor in settings
            IdentificationContributor = PR3Contributor.FromString(SettingsManager.Current.GeneralSettings.ContributorUsername);

            IdentificationObjectTitle = DataObjectInitializer.GenerateEntryTitle(_createdDate);
		}

		#endregion

        public DateTime CreatedDate
        {
            get
            {
                return _createdDate;
            }
        }

        #region Template Question

        public IEnumerable<DataTemplateInfo> TemplateQuestionAnswers
		{
			get;
			private set;
		}

		public DataTemplateInfo SelectedTemplate
		{
			get
			{
				return _selectedTemplate;
			}
			set
			{
				if (_selectedTemplate != value)
				{
					_selectedTemplate = value;
					OnPropertyChanged("SelectedTemplate");
					OnPropertyChanged("ActivityNatureAnswers");
				}
			}
		}

		#endregion

		#region Activity Nature Question

		/// <summary>
		/// Gets the available answers for the Activity Nature
		/// question.
		/// </summary>
		public IEnumerable<EntryWizardEntryGroup> ActivityNatureAnswers
		{
			get
			{
				if (SelectedTemplate == null)
					return null;

                try
                {
					// Get new entry wizard answers using the Template's object factory
                    return PluginManager.Current
						.GetPlugin(SelectedTemplate.ID)
						.ObjectFactory.GetEntryGroupsForNewEntryWizard();
                }
                catch
                {
                    return null;
                }
			}
		}

		#endregion

		#region Entry Type Question

		/// <summary>
		/// Gets or sets the user's selection for the 'Entry Type' question.
		/// </summary>
		public ArticleInfo SelectedArticle
		{
			get
			{
				return _selectedArticle;
			}
			set
			{
				if (_selectedArticle != value)
				{
					_selectedArticle = value;
					OnPropertyChanged("SelectedArticle");

					// jira PR3-1  Designate that 'final' fields are for entries that report on 'everything'
					OnPropertyChanged("TimePeriodAnswers");
				}
			}
		}

		#endregion

		#region Time Period Question

		/// <summary>
		/// Gets the available answers for the Time Period question.
		/// </summary>
		public IEnumerable<TimePeriodAnswer> TimePeriodAnswers
		{
			get
			{
				if (SelectedTemplate == null || SelectedArticle == null)
					return null;

                try
                {
                    List<TimePeriodAnswer> answers = new List<TimePeriodAnswer>();

                    // check the plugin for entries that allow a final report
                    if (PluginManager.Current.GetPlugin(SelectedTemplate.ID).ComponentConfiguration.GetEntriesThatAllowFinalReport().Contains(SelectedArticle.ID))
                    {
                        answers.Add(new AsOfDateAnswer());
                    }

                    answers.Add(new DateRangeAnswer());
                    answers.Add(new UnknownDateAnswer());

                    return answers;
                }
                catch
                {
                    return null;
                }
			}
		}

		/// <summary>
		/// Gets or sets the user's selected time period type.
		/// </summary>
		public TimePeriodAnswer SelectedTimePeriod
		{
			get
			{
				return _selectedTimePeriod;
			}
			set
			{
				if (_selectedTimePeriod != value)
				{
					_selectedTimePeriod = value;
					OnPropertyChanged("SelectedTimePeriod");
				}
			}
		}

		#endregion

		#region Final Report Question

		// jira PR3-1  Designate that 'final' fields are for entries that report on 'everything'

		public bool ShowFinalReportQuestion
		{
			get
			{
                // Wrap this plug-in logic in a simple getter, but it can move.
				DataTemplatePluginBase plugin = PluginManager.Current.GetPlugin(SelectedTemplate.ID);

                return plugin.ComponentConfiguration == null
                    || plugin.ComponentConfiguration.GetEntriesThatAllowFinalReport() == null
                    || plugin.ComponentConfiguration
						.GetEntriesThatAllowFinalReport()
						.Contains(SelectedArticle.ID);
			}
		}

		/// <summary>
		/// Gets the available answers for the 'Final Report' question.
		/// </summary>
		public IEnumerable<FinalReportSelection> FinalReportAnswers
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the values for the 'Final Report' answers.
		///		Null = user hasn't updated answers yet
		///		True = is final
		///		False = is not final
		/// </summary>
		public bool? IsFinalReport
		{
			get
			{
				return _isFinalReport;
			}
			set
			{
				if (_isFinalReport != value)
				{
					_isFinalReport = value;
					OnPropertyChanged("IsFinalReport");
				}
			}
		}
		#endregion

		#region Identification Question

		/// <summary>
		/// Gets or sets the selected value for Contributor in the
		/// 'Identification' question.
		/// </summary>
		public PR3Contributor IdentificationContributor
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the value for Object Title in the
		/// 'Identification' question.
		/// </summary>
		public string IdentificationObjectTitle
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the value for Local ID in the
		/// 'Identification' question.
		/// </summary>
		public string IdentificationLocalID
		{
			get;
			set;
		}

		#endregion

		#region Results

		/// <summary>
		/// Gets or sets the wizard's results.
		/// </summary>
		public PR3Entry Results
		{
			get
			{
				return _results;
			}
			set
			{
				_results = value;
				OnPropertyChanged("Results");
			}
		}
		#endregion
	}
}
