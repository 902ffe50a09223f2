using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Settings;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    ///     Interaction logic for PrepareUpdateEntriesWizard.xaml
    /// </summary>
    public partial class PrepareUpdateEntriesWizard
    {
        private readonly PrepareUpdateEntriesWizardModel _model;

        public PrepareUpdateEntriesWizard(PrepareUpdateEntriesWizardModel model)
        {
            InitializeComponent();
            model.SetRefreshDataAction(RefreshData);
            _model = model;
            // setup the filter on the model passed in
            DeclarationDataSelector.Filter = _model.DeclarationDataPredicate;
            // data context
            DataContext = _model;
        }

        private void ApplyPreviousPages()
        {
            if (_model.SkipTemplateQuestion)
                Page_UpdateType.PreviousPage = Page_Initial;
            else
                Page_UpdateType.PreviousPage = Page_TemplateQuestion;

            if (_model.SkipUpdateTypeQuestion)
                Page_SelectState.PreviousPage = Page_UpdateType.PreviousPage;
            else
                Page_SelectState.PreviousPage = Page_UpdateType;

            if (_model.SkipStateSelection)
                Page_EntrySelection.PreviousPage = Page_SelectState.PreviousPage;
            else
                Page_EntrySelection.PreviousPage = Page_SelectState;
        }

        #region options related methods

        #region initial

        private void Page_TemplateQuestion_Enter(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_model.SkipTemplateQuestion)
            {
                _model.SelectedTemplate = _model.TemplateQuestionAnswers.Single();
                WizardControl.CurrentPage = Page_UpdateType;
            }
            else
            {
                // if we aren't skipping the question, get the default from the settings
                // dont surpress the null reference warnings, we want to die if something is wrong
                Data.Common.Settings.DataTemplateSettings settings = SettingsManager.Current.DataTemplateSettings;
                _model.SelectedTemplate = _model.TemplateQuestionAnswers.FirstOrDefault(t => t.ID == settings.Default);
                //clear the StateOptions
                if (_model.StateOptions != null) _model.StateOptions.Clear();
            }

            ApplyPreviousPages();
        }

        #endregion

        #region update type

        private void Page_UpdateType_Enter(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_model.SkipUpdateTypeQuestion)
            {
                _model.SelectedUpdateType = _model.UpdateTypeAnswers.Single();
                WizardControl.CurrentPage = Page_LoadStates;
            }

            ApplyPreviousPages();
        }

        #endregion

        #region select state

        #region load states

        /// <summary>
        ///     Loads the state for updating
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="parameter">not used</param>
        /// <returns></returns>
        private object Page_LoadStates_DoWork(BackgroundWorkerWizardPage worker, object parameter)
        {
            //load the state options
            if (_model != null)
            {
                _model.LoadStateOptions();
                //clear selected update entries when we send the state the first time.
                _model.SelectedUpdateEntries.Clear();
            }
            //not returning anything
            return null;
        }

        /// <summary>
        ///     Handles exceptions that come up while loading states
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="ex"></param>
        private void Page_LoadState_OnError(BackgroundWorkerWizardPage worker, Exception ex)
        {
            LoggingWrapper.Error(@"Error loading states", ex);
            MessageBox.Show(this, ex.Message, FormLabels.PrepareUpdateEntries,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        #endregion

        /// <summary>
        ///     method for when we are entering SelectState page. want to skip the page if we can
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_SelectState_Enter(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_model.SkipStateSelection)
            {
                var stateCode = _model.StateOptions.FirstOrDefault();
                _model.SelectedState = stateCode == null ? null : stateCode.Description;
                _model.SelectedStateCode = stateCode == null ? null : stateCode.Key;
                WizardControl.CurrentPage = Page_EntrySelection;
            }

            ApplyPreviousPages();
        }

        #endregion

        #region entry selection

        /// <summary>
        ///     when we enter this page, refresh the data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_EntrySelection_Enter(object sender, System.Windows.RoutedEventArgs e)
        {
            // reset the selected items
            RefreshData();
            _model.SelectedUpdateEntries.Clear();
        }

        /// <summary>
        ///     When the selected items change on the grid
        /// </summary>
        /// <param name="obj"></param>
        private void DeclarationDataSelector_SelectedItemsChanged(DeclarationDataSelector obj)
        {
            // switch off the old ones
            _model.SelectedUpdateEntries.Clear();
            //set the selected entry
            _model.SelectedUpdateEntries.AddRange(DeclarationDataSelector.SelectedFilteredDeclarationData);
        }

        #endregion

        #region preparation method

        /// <summary>
        ///     The worker thread to load submissions
        /// </summary>
        /// <param name="worker">The BackgroundWorkerWizardPage that performs the work</param>
        /// <param name="parameter">Parameters required to perform the task -- not used</param>
        /// <returns></returns>
        private object Page_GetSubmissions_DoWork(BackgroundWorkerWizardPage worker, object parameter)
        {
            // if the model or the update entries are null, just return null
            if (_model == null || _model.SelectedUpdateEntries == null) return null;

            //get the submission ids
            var subIds =
                _model.SelectedUpdateEntries.OfType<PR3Entry>()
                      .Select(e => e.SubmissionID)
                      .Distinct().Where(id => !String.IsNullOrWhiteSpace(id))
                      .ToArray();

            using (var reader = new SubmissionReader(DataRepository.Current))
            {
                //return the results of the search
                return reader.GetSubmissionHeaderById(subIds);
            }
        }

        /// <summary>
        ///     Handles loading the submissions into the model after the worker is complete
        /// </summary>
        /// <param name="worker">The BackgroundWorkerWizardPage that performs the work</param>
        /// <param name="result">The result from DoWork</param>
        private void Page_GetSubmissions_WorkComplete(BackgroundWorkerWizardPage worker, object result)
        {
            //cast
            var submissionHeaders = result as IEnumerable<PR3SubmissionHeader>;
            //if we are passed null, null out the model version
            if (submissionHeaders == null)
            {
                _model.SubmissionsForSelectedEntries = null;
                return;
            }
            //convert to an IDeclarationData and instantiate the ObservableCollection
            _model.SubmissionsForSelectedEntries =
                new System.Collections.ObjectModel.ObservableCollection<IDeclarationData>(
                    submissionHeaders.OrderByDescending(s => s.SubmissionDate));
            //set the selected submission for copy to the first item in the collection
            _model.SelectedSubmissionForCopy = _model.SubmissionsForSelectedEntries.FirstOrDefault();
        }

        /// <summary>
        ///     Handles excpetions in the worker thread
        /// </summary>
        /// <param name="worker">The BackgroundWorkerWizardPage that performs the work</param>
        /// <param name="ex">The exception</param>
        private void Page_GetSubmissions_OnError(BackgroundWorkerWizardPage worker, Exception ex)
        {
            LoggingWrapper.Error(@"Error loading submissions for selected entries", ex);
            MessageBox.Show(this, ex.Message, FormLabels.PrepareUpdateEntries,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        /// <summary>
        ///     Calculates the reporting period of the updates on entry into this page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_ReportingPeriod_Enter(object sender, System.Windows.RoutedEventArgs e)
        {
            var selectedEntries = _model.SelectedUpdateEntries.Cast<PR3Entry>().ToList();
            //get the min start of reporting period - nullable
            DateTime? minStartDate = selectedEntries.Min(ent => ent.ReportingPeriodStart);

            //get the max end of reporting period - nullable
            DateTime? maxEndDate = selectedEntries.Max(ent => ent.ReportingPeriodEnd);

            _model.ConsistentReportingPeriod = true;
            if (maxEndDate != null
                && CalculateReportingPeriod(selectedEntries, minStartDate, maxEndDate))
            {
                //check if we are consistent for reporting period start
                bool startConsistent = selectedEntries.Where(ent => ent.ReportingPeriodStart != null)
                                                      .Select(ent => ent.ReportingPeriodStart.Value.Date)
                                                      .Distinct()
                                                      .Count() <= 1;
                //check if we are consistent for reporting period end
                bool endConsistent = selectedEntries.Where(ent => ent.ReportingPeriodEnd != null)
                                                    .Select(ent => ent.ReportingPeriodEnd.Value.Date)
                                                    .Distinct()
                                                    .Count() <= 1;
                _model.ConsistentReportingPeriod = (startConsistent && endConsistent);
            }
        }

        private bool CalculateReportingPeriod(List<PR3Entry> selectedEntries, DateTime? startOfReportingPeriod,
                                              DateTime? endOfReportingPeriod)
        {
            //attempt to get the reporting period from the plugin
            DataTemplatePluginBase plugin =
                PluginManager.Current.GetPlugin(_model.SelectedTemplate.ID);
            if (plugin != null && plugin.ObjectFactory != null)
            {
                //pull all the submission IDs
                IEnumerable<string> submissionIds =
                    selectedEntries.Select(ent => ent.SubmissionID).Distinct();
                bool useCarryOver = false;
                //if we only have 1 submission and are starting the operation, we should always carryover the start date
                if ((submissionIds.Count() == 1) && (startOfReportingPeriod == null))
                {
                    useCarryOver = true;
                }
                else
                {
                    //pull all the submission headers for the relevant entries
                    using (var reader = new SubmissionReader(DataRepository.Current))
                    {
                        IList<PR3SubmissionHeader> submissionHeaders =
                            reader.GetSubmissionHeaderById(submissionIds.ToArray());
                        //if there are more than 0 submissions (shouldn't happen)
                        if (submissionHeaders.Any())
                        {
                            //for all header's shared articles, check if any are not carryover reporting period
                            if (!submissionHeaders.Select(s => s.APArticle).Distinct().Select(
                                sa => plugin.ComponentConfiguration.GetSubmissionDefaultDateConfiguration(sa))
                                                .ToList().Any(dc =>
                                                    {
                                                        if (dc == null) return true;
                                                        return dc.Value.DateType != DefaultDateType.Annual ||
                                                               dc.Value.DateType == null;
                                                    }))
                            {
                                //all submission headers say carry over, so we can try to carryover
                                useCarryOver = true;
                            }
                        }
                    }
                }

                //get the update reporting period
                DateTime[] adjustedReportingPeriod = plugin.GetUpdateReportingPeriod(_model.SelectedUpdateType.Article,
                                                                                     endOfReportingPeriod.Value,
                                                                                     useCarryOver);

                //if we are still not null and result is 2 elements, (problem areas returned null or less than two)
                if (adjustedReportingPeriod != null && adjustedReportingPeriod.Length == 2)
                {
                    //return the adjusted start and end dates from our operation
                    _model.ReportingPeriodStartDate = adjustedReportingPeriod[0];
                    _model.ReportingPeriodEndDate = adjustedReportingPeriod[1];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Sets the preparation method to individual entries
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreparationMethod_IndividualEntries_Checked(object sender, EventArgs e)
        {
            // set the value of preparation method to individual entries
            if (_model != null)
                _model.SelectedPreparationMethod = PreparationMethod.IndividualEntries;
        }

        /// <summary>
        ///     Sets the preparation method to submission
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreparationMethod_Submission_Checked(object sender, EventArgs e)
        {
            // set the value of the preparation method to submission
            if (_model != null)
                _model.SelectedPreparationMethod = PreparationMethod.Submission;
        }

        /// <summary>
        ///     Get the generated title on entry into this page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreparationMethod_Enter(object sender, EventArgs e)
        {
            // pre-calculate the new submission title
            if (_model != null && string.IsNullOrWhiteSpace(_model.NewSubmissionTitle) && _model.SelectedUpdateType != null)
            {
                _model.NewSubmissionTitle = string.Format("{0} Submission for Update, created {1}",
                                                          _model.SelectedUpdateType.Article,
                                                          DateTime.Now.ToString("yyyy-MMM-dd HH:mm:ss",
                                                                                CultureInfo.InvariantCulture));
            }
        }

        #endregion

        #endregion

        #region confirm action methods

        /// <summary>
        ///     Check to see if we need to notify the user that they are applying an update to
        ///     a final entry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_FinalEntryWarning_OnEnter(object sender, System.Windows.RoutedEventArgs e)
        {
            // if we've got some final entries selected, continue to this page
            if (_model.SelectedFinalEntries.Any())
            {
                _model.ConfirmUpdateFinalEntries = false;
                _model.UpdateSelectedFinalEntries();
            }
                // skip past this page and onto the next one
            else WizardControl.CurrentPage = Page_ProcessUpdates;
        }

        #endregion

        #region process selected updates

        /// <summary>
        ///     Create the updates with the specified update type and reporting period
        /// </summary>
        /// <param name="worker">The BackgroundWorkerWizardPage doing the work</param>
        /// <param name="parameter">Parameter used to pass information to the method -- not required</param>
        /// <returns></returns>
        private object Page_ProcessUpdates_OnDoWork(BackgroundWorkerWizardPage worker, object parameter)
        {
            //total progress is number of entries
            int total = _model.SelectedUpdateEntries.Count;
            worker.UpdateProgress(0, total, FormLabels.PrepareUpdateEntries_RetrievingEntries);
            //pull all the entries first - IList<PR3Entry>
            IList<PR3Entry> selectedEntries;
            //get the plugin for the selected type
            DataTemplatePluginBase plugin =
                PluginManager.Current.GetPlugin(_model.SelectedTemplate.ID);

            //return the updated entries (if we are doing individual entries), or the submission
            var updatedValues = new List<IDeclarationData>();

            using (var reader = new EntryReader(DataRepository.Current))
            {
                selectedEntries =
                    reader.GetEntryById(
                        (from d in _model.SelectedUpdateEntries select d.InternalID).ToArray());
            }

            //create our list that we will save
            List<PR3Entry> entriesToSave = new List<PR3Entry>();
            //get the count to add one to total if we need it
            int selectedEntriesCount = selectedEntries.Count;
            total = selectedEntriesCount + ((_model.SelectedPreparationMethod == PreparationMethod.Submission) ? 1 : 0);
            int i = 0;
            //initialize each entry in the selected entries list
            foreach (PR3Entry entry in selectedEntries)
            {
                i++;
                //update the number of entries we have processed so far
                worker.UpdateProgress(i, total, FormLabels.PrepareUpdateEntries_InitializingEntries);
                // initialize the entry
                PR3Entry updateEntry = DataObjectInitializer.InitializeUpdateEntry(entry, plugin);
                updateEntry.ReportingPeriodStart = _model.ReportingPeriodStartDate;
                updateEntry.ReportingPeriodEnd = _model.ReportingPeriodEndDate;
                // save the collection of updates for saving to the unit of work
                entriesToSave.Add(updateEntry);
            }
            //open a unit of work
            using (var uow = new UnitOfWork(DataRepository.Current))
            {
                //inject the search manager
                uow.InjectSearchManager(SearchManager.Current);
                //update
                worker.UpdateProgress(selectedEntries.Count, total, FormLabels.PrepareUpdateEntries_SavingEntries);
                try
                {
                    uow.SaveEntries(entriesToSave.ToArray());
                    updatedValues.AddRange(entriesToSave);
                }
                catch (Exception ex)
                {
                    uow.Cancel();
                    throw ex;
                }
                //if we are supposed to prepare updates as if they are codes, we already have what we need
                //if we are supposed to prepare one single submission for these updated entries
                if (_model.SelectedPreparationMethod == PreparationMethod.Submission)
                {
                    worker.UpdateProgress(total, total, FormLabels.PrepareUpdateEntries_SavingSubmission);
                    // create a new submission with the selected state
                    PR3Submission submission = DataObjectInitializer.InitializeSubmission(plugin,
                                                                                          _model.SelectedUpdateType.
                                                                                              Article, false);
                    submission.ObjectTitle = _model.NewSubmissionTitle;
                    submission.Status = PR3SubmissionStatus.Draft;
                    submission.State = _model.SelectedState;
                    submission.StateCode = _model.SelectedStateCode;
                    // add all the entries and create declarations from those entries
                    DataObjectInitializer.AddEntriesToSubmission(submission, entriesToSave);
                    //initialize some reporting period related dates
                    foreach (PR3Declaration d in submission.Declarations)
                    {
                        d.ReportingPeriodStart = _model.ReportingPeriodStartDate;
                        d.ReportingPeriodEnd = _model.ReportingPeriodEndDate;
                    }
                    // if a submission was selected for copy, copy its information into the new one
                    if (_model.SelectedSubmissionForCopy != null && _model.CopySubmissionInfo)
                    {
                        using (var reader = new SubmissionReader(DataRepository.Current))
                        {
                            PR3Submission copy = reader.GetSubmissionById(_model.SelectedSubmissionForCopy.InternalID);
                            if (copy != null)
                            {
                                DataObjectInitializer.FinalizeUpdateSubmission(submission, copy);
                            }
                        }
                    }
                    uow.SaveSubmission(submission);

                    // return the submission as the result of the operation so that we can open it
                    // after we finish
                    updatedValues.Clear();
                    updatedValues.Add(submission);
                }
            }
            return updatedValues;
        }

        private void Page_ProcessUpdates_OnWorkComplete(BackgroundWorkerWizardPage worker, object result)
        {
            MessageBox.Show(FormLabels.PrepareUpdateEntries_Complete, FormLabels.PrepareUpdateEntries,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            //close the window
            var results = result as List<IDeclarationData>;
            _model.Results = results;
            Close();
        }

        private void Page_ProcessUpdates_OnOnError(BackgroundWorkerWizardPage worker, Exception ex)
        {
            LoggingWrapper.Error(@"Error creating update Entries", ex);
            MessageBox.Show(this, String.Format(FormLabels.PrepareUpdateEntries_Error, ex.Message),
                            FormLabels.PrepareUpdateEntries, System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Error);
            Close();
        }

        #endregion

        #region refresh methods

        /// <summary>
        ///     method to handle refreshing the data
        /// </summary>
        private void RefreshData()
        {
            DeclarationDataSelector.RefreshData(false);
            _model.SelectedUpdateEntries.Clear();
        }

        #endregion
    }
}
