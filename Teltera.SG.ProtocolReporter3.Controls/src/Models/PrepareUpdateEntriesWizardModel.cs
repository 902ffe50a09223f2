using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using System.Collections.ObjectModel;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
	/// <summary>
    /// Model used by the 'Prepare Update' wizard.
    /// </summary>
    public class PrepareUpdateEntriesWizardModel : PropertyChangeBase
    {
		#region Private fields

		#region Helper actions

		/// <summary>
		/// Action that triggers reloading underlying data e.g. call the
		/// ExecuteRefresh method on the WizardViewModel
		/// </summary>
		private Action RefreshData;

		#endregion

        #region Backing fields

        private DataTemplateInfo _selectedTemplate = null;
        private UpdateType _selectedUpdateType = null;

        private string _selectedState;
		private string _selectedStateCode;

        private bool _includeFinalReportEntries = false;

        private ObservableCollection<IDeclarationData> _selectedUpdateEntries;
        
        private ObservableCollection<IDeclarationData> _submissionsForSelectedEntries;
        private IDeclarationData _selectedSubmissionForCopy;

        private bool _consistentReportingPeriod = false;
        private DateTime? _reportingPeriodStartDate;
        private DateTime? _reportingPeriodEndDate;

		private PreparationMethod? _selectedPreparationMethod = null;

        private string _newSubmissionTitle;

        private bool _confirmUpdateFinalEntries = false;

        private List<IDeclarationData> _results;
		#endregion

		#endregion

		#region Constructor

		/// <summary>
        /// Basic class constructor.
        /// </summary>
        public PrepareUpdateEntriesWizardModel()
        {
            // Get Templates list from plugins
            TemplateQuestionAnswers = PluginManager.Current.Plugins
                                                           .Select(p => p.Info)
                                                           .Where(p => p != null && DataTemplateFeatureSupport.SupportsUpdateProcess(p.ID));

            // Default to first or only option (creating a new entry is not an option)
            _selectedPreparationMethod = PreparationMethod.IndividualEntries;

            SelectedUpdateEntries = new ObservableCollection<IDeclarationData>();
        }

		/// <summary>
		/// Action that triggers reloading underlying data e.g. call the
		/// ExecuteRefresh method on the WizardViewModel
		/// </summary>
        public void SetRefreshDataAction(Action dataRefreshAction)
        {
            RefreshData = dataRefreshAction;
        }
        #endregion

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
                    OnPropertyChanged("UpdateTypeAnswers");
                }
            }
        }

        public bool SkipTemplateQuestion
        {
            get
            {
                return (TemplateQuestionAnswers != null && TemplateQuestionAnswers.Count() == 1);
            }
        }
        #endregion

        #region Update Type Question

        public IEnumerable<UpdateType> UpdateTypeAnswers
        {
            get
            {
                if (SelectedTemplate == null)
                    return null;

                DataTemplatePluginBase plugin = PluginManager.Current.GetPlugin(SelectedTemplate.ID);

                try
                {
                    return plugin.ComponentConfiguration.GetSubmissionsThatAreUpdates().Select(s => new UpdateType(s, s));
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the user's selection for the 'Update Type' question.
        /// </summary>
        public UpdateType SelectedUpdateType
        {
            get
            {
                return _selectedUpdateType;
            }
            set
            {
                if (_selectedUpdateType != value)
                {
                    _selectedUpdateType = value;
                    OnPropertyChanged("SelectedUpdateType");
                }
            }
        }

        public bool SkipUpdateTypeQuestion
        {
            get
            {
                return (UpdateTypeAnswers != null && UpdateTypeAnswers.Count() == 1);
            }
        }
        #endregion

		#region State Question

		public bool HasSelectedState
		{
			get
			{
				return (!String.IsNullOrWhiteSpace(SelectedState) || !String.IsNullOrWhiteSpace(SelectedStateCode));
			}
		}
		
		public string SelectedState
        {
            get
            {
                return _selectedState;
            }
            set
            {
                _selectedState = value;
                OnPropertyChanged("SelectedState");
				OnPropertyChanged("HasSelectedState");
			}
        }

		public string SelectedStateCode
		{
			get
			{
				return _selectedStateCode;
			}
			set
			{
				_selectedStateCode = value;
				OnPropertyChanged("SelectedStateCode");
				OnPropertyChanged("HasSelectedState");
			}
		}

        public bool SkipStateSelection
        {
            get
            {
                return (StateOptions == null || StateOptions.Count() <= 1);
            }
        }

        /// <summary>
        /// Returns the available options for filtering entries for update
        /// based on entry state.
        /// </summary>
        public ObservableCollection<LookupValue> StateOptions
        {
            get;
            set;
        }

        public void LoadStateOptions()
        {
			using (EntryReader reader = new EntryReader(DataRepository.Current))
			{
				// Add template to filter to just that template
				StateOptions = new ObservableCollection<LookupValue>(reader.GetEntryStates(this.SelectedTemplate != null ? this.SelectedTemplate.ID : null));
			}
            OnPropertyChanged("StateOptions");
        }
        #endregion

        #region Include Final Report

		/// <summary>
		/// Gets or sets whether the user elected to include final report 
		/// entries in the update.
		/// </summary>
		public bool IncludeFinalReportEntries
        {
            get
            {
                return _includeFinalReportEntries;
            }
            set
            {
                if (_includeFinalReportEntries != value)
                {
                    _includeFinalReportEntries = value;
                    OnPropertyChanged("IncludeFinalReportEntries");

					// jira PR3-44  Only update entries of the appropriate template & article type
					RefreshData.Invoke();
                }
            }
        }
		#endregion

		#region Select Update Entries Question

		/// <summary>
		/// Gets a delegate that checks an Entry against various user inputs
		/// to determine whether it should appear in the data grid for review
		/// in the Prepare Update wizard.
		/// </summary>
		public Predicate<IDeclarationData> DeclarationDataPredicate
        {
            get
            {
                return (d) =>
                    {
                        // Must have an entry and a submission template to select data for update
                        if (this.SelectedTemplate == null || !(d is PR3Entry))
                        {
                            return false;
                        }

                        // Check both entry and submission articles for update
                        var entry = d as PR3Entry;
                        if (entry == null) return false;
                        
						DataTemplatePluginBase plugin = PluginManager.Current.GetPlugin(this.SelectedTemplate.ID);

                        // Specific check for update: not already updated yet
                        bool? hasBeenUpdated;
						using (EntryReader reader = new EntryReader(DataRepository.Current))
						{
							hasBeenUpdated = reader.HasBeenUpdated(entry.InternalID, entry.State, entry.StateCode, entry.DeclarationNumber, entry.EntryNumber);
						}

                        string[] eligibleEntries = plugin.ObjectFactory.GetDeclarationArticlesForSubmission(this.SelectedUpdateType.Article)
                                                                       .SelectMany(dai => plugin.ObjectFactory.GetEntryArticlesForDeclaration(dai.ID, this.SelectedUpdateType.Article))
                                                                       .Where(eai => plugin.ComponentConfiguration.GetEntriesThatCanBeUpdated().Contains(eai.ID))
                                                                       .Select(eai => eai.ID).ToArray();

                        // Isolate and return predicate logic
                        return entry.DataTemplateCode == this.SelectedTemplate.ID
                            && entry.APArticle.In(eligibleEntries)
                            && entry.Status.IsEligibleForUpdate()
                            && (!hasBeenUpdated.HasValue || (hasBeenUpdated.HasValue && !hasBeenUpdated.Value))
                            && (entry.StateCode == this.SelectedStateCode || entry.State == this.SelectedState)
                            && (this.IncludeFinalReportEntries || !entry.FinalReport);
                    };
            }
        }

        /// <summary>
        /// Gets or sets the entries selected for update.
        /// </summary>        
        public ObservableCollection<IDeclarationData> SelectedUpdateEntries
        {
            get
            {
                return _selectedUpdateEntries;
            }
            set
            {
                if (_selectedUpdateEntries != value)
                {
                    _selectedUpdateEntries = value;
                    OnPropertyChanged("SelectedUpdateEntries");
                }
            }
        }
        #endregion

        #region Select Submission for Updating or Copy Question

        public ObservableCollection<IDeclarationData> SubmissionsForSelectedEntries 
        {
            get 
            {
                return _submissionsForSelectedEntries; 
            }
            set
            {
                _submissionsForSelectedEntries = value;
                OnPropertyChanged("SubmissionsForSelectedEntries"); 
            }
        }

        public bool CopySubmissionInfo { get; set; }

        public IDeclarationData SelectedSubmissionForCopy 
        {
            get 
            {
                return _selectedSubmissionForCopy;
            }
            set 
            {
                _selectedSubmissionForCopy = value;
                OnPropertyChanged("SelectedSubmissionForCopy");
            }
        }

        #endregion

        #region Select Update for Selected Entries Questions

        /// <summary>
        /// Gets or sets whether the selected entries share one reporting period.
        /// </summary>
        public bool ConsistentReportingPeriod
        {
            get
            {
                return _consistentReportingPeriod;
            }
            set
            {
                if (_consistentReportingPeriod != value)
                {
                    _consistentReportingPeriod = value;
                    OnPropertyChanged("ConsistentReportingPeriod");
                }
            }
        }

        /// <summary>
        /// Gets or sets the reporting period start date.
        /// </summary>        
        public DateTime? ReportingPeriodStartDate 
        { 
            get
            {
                return _reportingPeriodStartDate;
            }
            set
            {
                if (_reportingPeriodStartDate != value)
                {
                    _reportingPeriodStartDate = value;
                    OnPropertyChanged("ReportingPeriodStartDate");
                }
            }
        }

        /// <summary>
        /// Gets or sets the reporting period end date.
        /// </summary>        
        public DateTime? ReportingPeriodEndDate 
        {
            get
            {
                return _reportingPeriodEndDate;
            }
            set
            {
                if (_reportingPeriodEndDate != value)
                {
                    _reportingPeriodEndDate = value;
                    OnPropertyChanged("ReportingPeriodEndDate");
                }
            }
        }
        #endregion

        #region Select Preparation Method Question

        /// <summary>
        /// Gets or sets the user's selection for Preparation Method.
        /// </summary>
        public PreparationMethod? SelectedPreparationMethod
        {
            get
            {
                return _selectedPreparationMethod;
            }
            set
            {
                if (_selectedPreparationMethod != value)
                {
                    _selectedPreparationMethod = value;
                    OnPropertyChanged("SelectedPreparationMethod");
                }
            }
        }

        /// <summary>
        /// Gets or sets the user's input value for new submission title.
        /// </summary>        
        public string NewSubmissionTitle
        {
            get
			{
				return _newSubmissionTitle;
			}
            set
            {
                if (_newSubmissionTitle != value)
                {
                    _newSubmissionTitle = value;
                    OnPropertyChanged("NewSubmissionTitle");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the user has confirmed that final report entries
        /// are to be updated.
        /// </summary>
        /// <remarks>
        /// If the user hasn't already indicated if the update is for final report
        /// entries, then once a final report entry is selected the user will need
        /// to confirm intentions and agree to provide a reason for that choice.
        /// </remarks>
        public bool ConfirmUpdateFinalEntries
        {
            get
            {
                return _confirmUpdateFinalEntries;
            }
            set
            {
                if (_confirmUpdateFinalEntries != value)
                {
                    _confirmUpdateFinalEntries = value;
                    OnPropertyChanged("ConfirmUpdateFinalEntries");
                }
            }
        }
		#endregion

		#region Compose Results

		/// <summary>
		/// Raises the change notification for SelectedFinalEntries
		/// when the Select Update Entries question changes.
		/// </summary>
		public void UpdateSelectedFinalEntries()
        {
            this.OnPropertyChanged("SelectedFinalEntries");
        }

		/// <summary>
		/// Returns a sequence of the entries selected to be revised that are FinalReport = true
		/// </summary>
		public IEnumerable<PR3Entry> SelectedFinalEntries
		{
			get
			{
				if (SelectedUpdateEntries == null)
				{
					return new PR3Entry[] { };
				}

				return SelectedUpdateEntries.OfType<PR3Entry>().Where(e => e.FinalReport);
			}
		}


		/// <summary>
		/// Gets or sets the results of the wizard.
		/// </summary>
		public List<IDeclarationData> Results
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

    #region Class UpdateType

    /// <summary>
    /// Describes a kind of update submission.
    /// </summary>
    public class UpdateType
    {
        public UpdateType(string article, string description)
        {
            this.Article = article;
            this.Description = description;
        }

        public string Article
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            set;
        }
    }
    #endregion

    #region Class PreparationMethodAnswer

    /// <summary>
    /// Pairs a preparation method with its description.
    /// </summary>
    public class PreparationMethodAnswer
    {
        public PreparationMethodAnswer(PreparationMethod method, string description)
        {
            this.PreparationMethod = method;
            this.Description = description;
        }

        public PreparationMethod PreparationMethod
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
    #endregion
}
