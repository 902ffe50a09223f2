/*
 * Runs a transfer package export as a wizard and routes the user between pages according to the
 * chosen export mode and the direction of the last navigation. A static singleton keeps only one
 * wizard window open at a time. The window builds the shared model that the pages bind to. Page
 * Enter and Leave handlers redirect CurrentPage to skip pages that do not apply. Validation and
 * export both run on background-worker pages. The export worker first writes the chosen records to
 * the package file and then saves any status changes through a unit of work. Its completion
 * handler notifies open editor windows and fills in the final page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class ExportTransferPackageWizard : Window
    {
        /// <summary>
        /// Shared by the window's command binding and the "..." button on the file page, so both
        /// open the same save-file dialog.
        /// </summary>
        public static RoutedCommand SelectTransferPackageCommand = new RoutedCommand();

        /// <summary>
        /// Records whether the user last pressed Next or Previous, because the Leave and Enter
        /// handlers redirect pages differently in each direction.
        /// </summary>
        private enum NavigationDirection
        {
            Forward = 0,
            Backward = 1,
        }

        /// <summary>
        /// Holds the single open wizard. It is null when no wizard is open and is cleared again by
        /// Current_Closed.
        /// </summary>
        public static ExportTransferPackageWizard Current { get; private set; }

        /// <summary>
        /// Opens an empty wizard. If one is already open, that window is only brought to the front.
        /// </summary>
        public static void Open()
        {
            if (Current != null)
            {
                Current.Activate();
                return;
            }

            Current = new ExportTransferPackageWizard();
            WindowHelpers.ShowWindow(Current);
            Current.Closed += Current_Closed;
        }

        public static bool IsOpen
        {
            get
            {
                return Current != null;
            }
        }

        /// <summary>
        /// Opens the wizard with the given entries preselected. If a wizard is already open, it is
        /// activated and the passed entries are ignored.
        /// </summary>
        public static void Open(IEnumerable<PR3Entry> entries)
        {
            if (Current != null)
            {
                Current.Activate();
                return;
            }

            Current = new ExportTransferPackageWizard(entries);
            WindowHelpers.ShowWindow(Current);
            Current.Closed += Current_Closed;
        }

        /// <summary>
        /// Opens the wizard with the given submissions preselected. As with the other overloads, an
        /// already open wizard is only activated and keeps its current selection.
        /// </summary>
        public static void Open(IEnumerable<PR3Submission> submissions)
        {
            if (Current != null)
            {
                Current.Activate();
                return;
            }

            Current = new ExportTransferPackageWizard(submissions);
            WindowHelpers.ShowWindow(Current);
            Current.Closed += Current_Closed;
        }

        /// <summary>
        /// Unhooks itself and clears Current, so the next Open call creates a fresh window instead
        /// of activating a closed one.
        /// </summary>
        static void Current_Closed(object sender, EventArgs e)
        {
            Current.Closed -= Current_Closed;
            Current = null;
        }

        /// <summary>
        /// The window's DataContext. Page bindings such as FileName, SetEntryStatus and UserMessage
        /// read from and write to this model.
        /// </summary>
        ExportTransferPackageWizardModel _model;
        private ExportTransferPackageWizard()
        {
            InitializeComponent();
            _model = new ExportTransferPackageWizardModel();
            DataContext = _model;
            // Paired with DetachSaveEvents in OnClosed, so the subscriptions last only as long as
            // the window.
            _model.AttachSaveEvents();
        }

        private ExportTransferPackageWizard(IEnumerable<PR3Entry> preselectedData)
            : this()
        {
            // Must run after the mode assignments are allowed to refer to DataSelector, which
            // exists only after InitializeComponent in the chained constructor.
            SetPreselectedData(preselectedData);
            DataSelector.SelectorMode = DeclarationDataSelector.DeclarationDataSelectorMode.Entries;
            _model.ExportMode = ExportTransferPackageWizardMode.Entries;
        }

        private ExportTransferPackageWizard(IEnumerable<PR3Submission> preselectedData)
            : this()
        {
            SetPreselectedData(preselectedData);
            DataSelector.SelectorMode = DeclarationDataSelector.DeclarationDataSelectorMode.Submissions;
            _model.ExportMode = ExportTransferPackageWizardMode.Submissions;
        }

        /// <summary>
        /// Copies the preselection into the model and into the selector control. It also marks
        /// ValidationProgressPage as the page to jump to after the initial page, so the mode and
        /// selection pages are skipped.
        /// </summary>
        private void SetPreselectedData(IEnumerable<IDeclarationData> preselectedData)
        {
            _model.SelectedItemHeaders.Clear();
            _model.SelectedItemHeaders.AddRange(preselectedData);
            DataSelector.SetSelected(preselectedData);
            _startWizardPage = ValidationProgressPage;
        }

        /// <summary>
        /// Stays null for a plain Open. When it is set, leaving InitialPage jumps straight to this
        /// page, and going back from validation returns to InitialPage.
        /// </summary>
        WizardPage _startWizardPage = null;
        private void InitialPage_Leave(object sender, RoutedEventArgs e)
        {
            if (_startWizardPage != null)
            {
                ExportWizard.CurrentPage = _startWizardPage;
            }
        }

        /// <summary>
        /// Replaces the model's headers with the selector's filtered selection. Clearing
        /// FullItemsForExport prevents a later step from using records loaded for an earlier
        /// selection.
        /// </summary>
        private void DataSelector_SelectedItemsChanged(DeclarationDataSelector obj)
        {
            _model.SelectedItemHeaders.Clear();
            _model.SelectedItemHeaders.AddRange(DataSelector.SelectedFilteredDeclarationData);
            _model.FullItemsForExport = null;
        }

        /// <summary>
        /// Sets the page text to match the mode. FullExport never reaches this page, so it has no
        /// case here.
        /// </summary>
        private void DataSelectorPage_Loaded(object sender, RoutedEventArgs e)
        {
            switch (_model.ExportMode)
            {
                case ExportTransferPackageWizardMode.Entries:
                    DataSelectorPage.Title = FormLabels.SelectEntriesTitle;
                    DataSelectorPage.Description = FormLabels.TransferPackageExportEntriesSelect;
                    break;
                case ExportTransferPackageWizardMode.Submissions:
                    DataSelectorPage.Title = FormLabels.SelectSubmissionsTitle;
                    DataSelectorPage.Description = FormLabels.TransferPackageExportSubmissionsSelect;
                    break;
            }
        }

        /// <summary>
        /// If the dialog is cancelled it returns null, and the previously chosen FileName is kept.
        /// </summary>
        private void SelectTransferPackage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var newFile = WindowHelpers.ShowSaveFileSelector(null, new[] {
                new WindowHelpers.FileFilter("PR3 Transfer Package", "*.pr3t")
            }, ".pr3t", null, null);
            if (newFile != null)
            {
                _model.FileName = newFile;
            }
            e.Handled = true;
        }

        bool _triggerEntryUpdates = false;
        bool _triggerSubmissionUpdates = false;
        /// <summary>
        /// Runs on the worker. It reads FullItemsForExport, which must be non-null by now. Statuses
        /// are changed on the in-memory objects before the package is written, so the package
        /// carries the new values. The database is saved only after writing succeeds, so an
        /// exception during writing skips the save step entirely.
        /// </summary>
        private object ExportProgressPage_DoWork(BackgroundWorkerWizardPage worker, object parameter)
        {
            _triggerEntryUpdates = false;
            _triggerSubmissionUpdates = false;

            //1. Sort what we're exporting
            _model.ProgressTotal = _model.FullItemsForExport.Count;
            _model.ProgressCurrent = 0;
            // These are lazy OfType queries over the same list, so each later loop re-enumerates
            // the list rather than a copy of it.
            var entriesInSubmission = _model.FullItemsForExport.OfType<PR3Entry>();
            var submissions = _model.FullItemsForExport.OfType<PR3Submission>();

            //2. Decide if we're changing entry or submission export status
            bool changingEntryStatus = (_model.ExportMode == ExportTransferPackageWizardMode.Entries || _model.ExportMode == ExportTransferPackageWizardMode.Submissions)
                                     && _model.SetEntryStatus == true && _model.NewEntryStatus.HasValue;
            bool changingSubmissionStatus = _model.ExportMode == ExportTransferPackageWizardMode.Submissions
                                     && _model.SetSubmissionStatus == true && _model.NewSubmissionStatus.HasValue;

            //3. Set all the statuses if need be
            if (changingEntryStatus)
            {
                _model.ProgressTotal += entriesInSubmission.Count();

                foreach (var entry in entriesInSubmission)
                {
                    entry.Status = _model.NewEntryStatus.Value;
                }
            }            
            // Submissions take part whenever either status changes. Entries nested in their
            // declarations receive the new entry status too, not only the top-level entries.
            if(changingSubmissionStatus || changingEntryStatus)
            {
                _model.ProgressTotal += submissions.Count();
                foreach(var submission in submissions)
                {
                    if (changingSubmissionStatus)
                    {
                        submission.Status = _model.NewSubmissionStatus.Value;
                    }
                    if (changingEntryStatus)
                    {
                        foreach(var entry in submission.Declarations.SelectMany(d => d.Entries))
                        {
                            entry.Status = _model.NewEntryStatus.Value;
                        }
                    }
                }
            }

            //4. Export the package
            var package = PR3TransferPackage.Overwrite(_model.FileName, ExportLevel.Internal, DataRepository.Current, DataRepository.Current, ReferenceDataCache.Current);
            worker.UpdateProgress(_model.ProgressCurrent, _model.ProgressTotal, string.Empty);

            //4.1 Hook up progress events
            package.DataManager.EntryWritten += entry =>
            {
                _model.ProgressCurrent++;
                worker.UpdateProgress(_model.ProgressCurrent, _model.ProgressTotal, FormLabels.ExportingEntries);
            };
            package.DataManager.SubmissionWritten += submission =>
            {
                _model.ProgressCurrent++;
                worker.UpdateProgress(_model.ProgressCurrent, _model.ProgressTotal, FormLabels.ExportingSubmissions);
            };
            package.DetectCancellation += () => worker.Canceled;

            //4.2 Write the package
            package.DataManager.SaveData(entriesInSubmission, submissions);

            //5. Write status change to the database
            using (UnitOfWork uow = new UnitOfWork(DataRepository.Current))
            {
                uow.InjectSearchManager(SearchManager.Current);

                if (changingEntryStatus)
                {
                    foreach (var entry in entriesInSubmission)
                    {
                        uow.SaveEntry(entry);
                        _model.ProgressCurrent++;
                        worker.UpdateProgress(_model.ProgressCurrent, _model.ProgressTotal, FormLabels.ChangingEntryStatuses);
                    }
                    // Setting these flags tells WorkComplete, on the UI side, which editor-window
                    // notifications to raise.
                    _triggerEntryUpdates = true;
                }

                if (changingSubmissionStatus || changingEntryStatus)
                {
                    foreach (var submission in submissions)
                    {
                        uow.SaveSubmission(submission);
                        _model.ProgressCurrent++;
                        worker.UpdateProgress(_model.ProgressCurrent, _model.ProgressTotal, FormLabels.ChangingSubmissionStatuses);
                    }
                    _triggerEntryUpdates = true;
                    _triggerSubmissionUpdates = true;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs after DoWork finishes without error. It uses the flags DoWork set to decide which
        /// editor windows to notify, then fills in the success text that FinalPage binds to.
        /// </summary>
        private void ExportProgressPage_WorkComplete(BackgroundWorkerWizardPage worker, object parameter)
        {
            var exportedSubmissions = _model.FullItemsForExport.OfType<PR3Submission>().ToArray();
            var exportedEntries = _model.FullItemsForExport.OfType<PR3Entry>().ToArray();

            if(_triggerEntryUpdates)
            {
                EditorWindowManager.TriggerSubmissionUpdated(exportedSubmissions);
            }

            if(_triggerEntryUpdates || _triggerSubmissionUpdates)
            {
                EditorWindowManager.TriggerEntryUpdated(exportedEntries);
            }

            _model.FinalError = false;
            _model.FinalWarning = false;
            _model.UserMessage = FormLabels.ExportTransferPackageSuccess;
            _model.Title = FormLabels.ExportSuccess;
            _model.Description = string.Empty;
        }

        /// <summary>
        /// Logs the failure and switches FinalPage to failure text. The exception message is shown
        /// to the user, and the target file name is placed in the description.
        /// </summary>
        private void ExportProgressPage_OnError(BackgroundWorkerWizardPage worker, Exception ex)
        {
            LoggingWrapper.Error("Error exporting transfer package", ex);

            _model.FinalError = true;
            _model.FinalWarning = false;
            _model.UserMessage = ex.Message;
            _model.Title = FormLabels.ExportFailure;
            _model.Description = string.Format(FormLabels.ExportTransferPackageFailure, _model.FileName);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The null-conditional guards against a window whose constructor failed before the
            // model was created.
            _model?.DetachSaveEvents();
        }

        private void ClearSelection()
        {
            DataSelector.SelectedDeclarationData.Clear();
        }

        private void ClearItemData()
        {
            _model.FullItemsForExport = null;
        }

        private void LoadDataSelectorPage(DeclarationDataSelector.DeclarationDataSelectorMode mode)
        {
            DataSelector.SelectorMode = mode;
            ExportWizard.CurrentPage = DataSelectorPage;
        }

        /// <summary>
        /// Used for full export. It collects all submission headers plus the entry headers that are
        /// not inside a submission. Templates without an available plugin are listed once, sorted,
        /// in a warning, and their records are left out. The export then continues with the rest.
        /// For example, if template C is unavailable, the warning lists "C" and every header using
        /// C is dropped.
        /// </summary>
        private void LoadValidationProgressPage()
        {
            using (SubmissionReader sr = new SubmissionReader(DataRepository.Current))
            using (EntryReader er = new EntryReader(DataRepository.Current))
            {
                var submissionHeaders = sr.GetAllSubmissionHeaders();
                var entryHeaders = er.GetEntryHeadersNotInSubmissions();

                var missingTemplates = submissionHeaders.Select(s => s.DataTemplateCode)
                                            .Union(entryHeaders.Select(s => s.DataTemplateCode))
                                            .Distinct()
                                            .Where(t => !PluginManager.Current.IsPluginAvailable(t))
                                            .OrderBy(t => t);

                if (missingTemplates.Any())
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(
                        this,
                        string.Format(FormLabels.ExportTransferPackage_FullExport_MissingTemplates, string.Join(", ", missingTemplates)),
                        FormLabels.TransferPackageExport,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning );
                }

                var selectedHeaders = new System.Collections.ObjectModel.ObservableCollection<IDeclarationData>();
                selectedHeaders.AddRange(submissionHeaders.Where(s => PluginManager.Current.IsPluginAvailable(s.DataTemplateCode)));
                selectedHeaders.AddRange(entryHeaders.Where(s => PluginManager.Current.IsPluginAvailable(s.DataTemplateCode)));

                // Assigns a new collection instead of clearing the existing one, so the
                // full-export set fully replaces any earlier selection.
                _model.SelectedItemHeaders = selectedHeaders;
            }
            ExportWizard.CurrentPage = ValidationProgressPage;
        }

        private NavigationDirection _lastNavigationDirection = NavigationDirection.Forward;
        /// <summary>
        /// The IsLoaded guard ignores Leave events raised while the window is still loading. Moving
        /// backward keeps the current selection. Moving forward resets the selection and any loaded
        /// records, then routes by mode: entry and submission modes go to the selector, and full
        /// export loads every header and jumps straight to validation.
        /// </summary>
        private void ExportModePage_Leave(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }
            if (_lastNavigationDirection == NavigationDirection.Backward)
            {
                return;
            }
            ClearSelection();
            ClearItemData();
            // The mode is reset to null before LoadDataSelectorPage assigns the new one.
            DataSelector.SelectorMode = null;

            switch (_model.ExportMode)
            {
                case ExportTransferPackageWizardMode.Entries:
                    LoadDataSelectorPage(DeclarationDataSelector.DeclarationDataSelectorMode.Entries);
                    break;
                case ExportTransferPackageWizardMode.Submissions:
                    LoadDataSelectorPage(DeclarationDataSelector.DeclarationDataSelectorMode.Submissions);
                    break;
                case ExportTransferPackageWizardMode.FullExport:
                    LoadValidationProgressPage();
                    break;
            }
        }

        /// <summary>
        /// Sends backward navigation around pages that were skipped on the way in. With preselected
        /// data it goes back to InitialPage. In full export it goes back to ExportModePage,
        /// skipping the selector page.
        /// </summary>
        private void ValidationPage_Leave(object sender, RoutedEventArgs e)
        {
            if (_startWizardPage != null && _lastNavigationDirection == NavigationDirection.Backward)
            {
                ExportWizard.CurrentPage = InitialPage;
            }
            else if (_model.ExportMode == ExportTransferPackageWizardMode.FullExport)
            {
                if (_lastNavigationDirection == NavigationDirection.Backward)
                {
                    ExportWizard.CurrentPage = ExportModePage;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread and only refreshes the model's validation results.
        /// WorkComplete handles the UI updates.
        /// </summary>
        private object ValidationProgressPage_DoWork(BackgroundWorkerWizardPage worker, object parameter)
        {
            _model.RefreshValidationResults();
            return null;
        }

        private void ValidationProgressPage_WorkComplete(BackgroundWorkerWizardPage worker, object result)
        {
            // If validation finds no results, the results page is skipped and the wizard goes
            // straight to file selection. Otherwise the grid is bound to the new results.
            if (_model.ValidationResultsModel.Results.Any() == false)
            {
                ExportWizard.CurrentPage = FileSelectPage;
            }
            else
            {
                ValidationGrid.DataContext = _model.ValidationResultsModel;
                ValidationGrid.RefreshGrid();
            }
        }

        private object ValidationProgressPage_Prepare(BackgroundWorkerWizardPage worker)
        {
            // Clears the previous results before a run, including runs started by the Refresh
            // button, so the grid never shows stale results.
            _model.ValidationResultsModel = null;
            return null;
        }

        private void RefreshValidationButton_Click(object sender, RoutedEventArgs e)
        {
            ValidationProgressPage.Rerun();
        }

        /// <summary>
        /// Next and Previous only record the direction. The page Leave and Enter handlers read it
        /// to decide where to redirect.
        /// </summary>
        private void ExportWizard_Next(object sender, RoutedEventArgs e)
        {
            _lastNavigationDirection = NavigationDirection.Forward;
        }

        private void ExportWizard_Previous(object sender, RoutedEventArgs e)
        {
            _lastNavigationDirection = NavigationDirection.Backward;
        }

        /// <summary>
        /// Full export never shows this page: it passes forward to the export and backward to file
        /// selection. Going back keeps the user's choices. On the first forward visit, if none of
        /// the exported entries is ReadyForSRA yet, the entry status checkbox is pre-ticked with
        /// that status. Any choice still unset then becomes false, so the checkboxes show unchecked
        /// rather than indeterminate.
        /// </summary>
        private void StatusChangePage_Enter(object sender, RoutedEventArgs e)
        {
            if (_model.ExportMode == ExportTransferPackageWizardMode.FullExport)
            {
                if (_lastNavigationDirection == NavigationDirection.Backward)
                {
                    ExportWizard.CurrentPage = FileSelectPage;
                }
                else
                {
                    ExportWizard.CurrentPage = ExportProgressPage;
                }
                return;
            }

            if (_lastNavigationDirection == NavigationDirection.Backward)
            {
                return;
            }

            if (_model.HasEntries)
            {
                if (!_model.SetEntryStatus.HasValue)
                {
                    List<PR3Entry> entriesForExport = _model.FullItemsForExport.OfType<PR3Entry>().ToList();
                    if (entriesForExport.Any())
                    {
                        if (!entriesForExport.Any(ent => ent.Status.IsReadyForSRA()))
                        {
                            _model.SetEntryStatus = true;
                            _model.NewEntryStatus = PR3EntryStatus.ReadyForSRA;
                        }
                    }
                }
            }

            if (!_model.SetEntryStatus.HasValue)
            {
                _model.SetEntryStatus = false;
            }

            if (!_model.SetSubmissionStatus.HasValue)
            {
                _model.SetSubmissionStatus = false;
            }
        }

        private void ExportModePage_Enter(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each mode choice of ExportModePage carries its mode in Tag; leaving the page routes by it.
        /// </summary>
        private void ExportMode_Checked(object sender, RoutedEventArgs e)
        {
            _model.ExportMode = (ExportTransferPackageWizardMode)((FrameworkElement)sender).Tag;
        }

        bool? _finish = null;

        /// <summary>
        /// Closing goes ahead while _finish is unset or true. The close is cancelled only when
        /// _finish holds false.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_finish.HasValue || _finish.Value)
            {
                return;
            }
            e.Cancel = true;
        }

        private void ExportWizard_Finish(object sender, RoutedEventArgs e)
        {
            _finish = true;
        }

        private void ExportWizard_Cancel(object sender, RoutedEventArgs e)
        {
            _finish = true;
        }
    }
}
