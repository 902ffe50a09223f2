/*
 * Code-behind for a WPF wizard window that imports a transfer package file into the local data
 * store, with the model as the window's data context. Page Enter and Leave handlers step through
 * the flow: pick a file, load the package, show template errors, pick submissions, update entries,
 * pick entries, choose statuses, review a summary, then import. Enter handlers skip empty pages by
 * comparing against the page recorded by the PageChanged handler, and the Next and Previous
 * handlers record the direction so backward moves do not reload the package. The import runs on a
 * background page, reading each item from the package reader and saving it through one unit of
 * work that is rolled back on cancel. Items opened for viewing are recorded by ID so their editor
 * windows are closed with the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.DataGridFilters;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for ImportTransferPackageWizard3.xaml
    /// </summary>
    public partial class ImportTransferPackageWizard3 : Window
    {
        /// <summary>
        /// Command for selecting a transfer package file in the wizard
        /// </summary>
        public static RoutedCommand SelectTransferPackageCommand = new RoutedCommand();
        /// <summary>
        /// Command to view submission data from the transfer package
        /// </summary>
        public static RoutedCommand ViewSubmissionCommand = new RoutedCommand();
        /// <summary>
        /// Command to view entry data from the transfer package
        /// </summary>
        public static RoutedCommand ViewEntryCommand = new RoutedCommand();

        /// <summary>
        /// Shared model holding file name, loaded package, selectable items and result texts; also
        /// set as the DataContext so the XAML pages bind to it.
        /// </summary>
        private ImportTransferPackageWizardModel3 _model;
        /// <summary>
        /// Page shown before the current one, used by the Enter handlers to tell which way the user
        /// arrived when deciding where to skip.
        /// </summary>
        private WizardPage _previousPage = null;
        private WizardPage _currentPage = null;

        private bool _isTransferringToEntrySelect;

        private enum NavigationDirection
        {
            Forward,
            Backward
        }

        /// <summary>
        /// Set by the Next and Previous handlers before pages change and read by
        /// FileSelectPage_Leave; Window_Closing sets it to Backward.
        /// </summary>
        private NavigationDirection _lastNavigationDirection;

        /// <summary>
        /// Null until Finish or Cancel sets it to true; Window_Closing lets the window close only
        /// while it is null or true.
        /// </summary>
        private bool? _finish;

        /// <summary>
        /// InternalIDs of submissions and entries opened in viewer windows, each stored once, so
        /// they can be closed when the wizard closes.
        /// </summary>
        private List<string> _openedWindows = new List<string>();

        public ImportTransferPackageWizard3(ImportTransferPackageWizardModel3 model)
        {
            InitializeComponent();

            _model = model;

            DataContext = _model;
        }

        /// <summary>
        /// Shifts the current page into _previousPage before taking the new one, keeping a one-step
        /// history for the skip logic.
        /// </summary>
        private void ImportWizardControl_PageChanged(object sender, RoutedEventArgs e)
        {
            _previousPage = _currentPage;
            _currentPage = ImportWizardControl.CurrentPage;
        }

        private void InitialPage_Leave(object sender, RoutedEventArgs e)
        {
        }

        private void SelectTransferPackage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Offers transfer packages (.pr3t) and agency exports (.pr3a), defaulting to .pr3t; a
            // null result leaves the previously chosen file name unchanged.
            string fileName = WindowHelpers.ShowOpenFileSelector(null, new WindowHelpers.FileFilter[] { new WindowHelpers.FileFilter("PR3 Transfer Package", "*.pr3t"), new WindowHelpers.FileFilter("PR3 Agency Export", "*.pr3a") }, ".pr3t");

            if (fileName != null)
                _model.FileName = fileName;

            e.Handled = true;
        }

        private void FileSelectPage_Leave(object sender, RoutedEventArgs e)
        {
            // Moving back from this page must not load the package again.
            if (_lastNavigationDirection == NavigationDirection.Backward)
                return;

            if (!_model.FileSelected)
                return;

            // Loads the chosen package, which fills the model's errors, submissions and entries
            // used by the following pages.
            _model.LoadTransferPackage();
        }

        /// <summary>
        /// With no template errors the page is skipped by jumping straight to submission selection,
        /// and that page's back target is pointed at file selection so Previous also skips the
        /// empty errors page; otherwise Previous returns here.
        /// </summary>
        private void TemplateErrorsPage_Enter(object sender, RoutedEventArgs e)
        {
            if (!_model.HasErrors)
            {
                ImportWizardControl.CurrentPage = SubmissionSelectPage;
                SubmissionSelectPage.PreviousPage = FileSelectPage;
            }
            else
            {
                SubmissionSelectPage.PreviousPage = TemplateErrorsPage;
            }
        }

        /// <summary>
        /// Called when a selectable data grid checkbox is changed
        /// Allows for custom logic to be associated with 
        /// a selection changing.  In this case the model
        /// will update with new values for items to be imported
        /// </summary>
        protected void SubmissionSelectGrid_CheckboxStateChanged(object sender, RoutedEventArgs e)
        {
            // Recomputes the model's import selection each time a row checkbox changes.
            _model.SubmissionSelectionChanged();
        }

        private void SubmissionSelectPage_Leave(object sender, RoutedEventArgs e)
        {
            _model.SubmissionSelectionChanged();
        }

        /// <summary>
        /// When the package has no submissions the page is skipped in the direction of travel:
        /// arriving from file selection or template errors moves ahead to the entry update page,
        /// while arriving from any later page (going back) returns to file selection.
        /// </summary>
        private void SubmissionSelectPage_Enter(object sender, RoutedEventArgs e)
        {
            //Check if there are submissions to import,
            //  if not, skip this page
            if (_model.Submissions != null && _model.Submissions.Any())
            {
                //Nothing to do
            }
            else
            {
                if (_previousPage == FileSelectPage || _previousPage == TemplateErrorsPage)
                {
                    ImportWizardControl.CurrentPage = EntryUpdatePage;
                    return;
                }
                else
                {
                    ImportWizardControl.CurrentPage = FileSelectPage;
                    return;
                }
            }
        }

        /// <summary>
        /// Runs as the page's background work; the entry update happens in the model and the page
        /// needs no result, so null is returned.
        /// </summary>
        private object EntryUpdatePage_DoWork(BackgroundWorkerWizardPage worker, object parameter)
        {
            _model.UpdateEntries();

            return null;
        }

        /// <summary>
        /// Empty entry list skips the page: arriving from any earlier page (file select, errors,
        /// submission select or entry update) moves on to the status page, otherwise the user came
        /// back from a later page and is sent to submission selection.
        /// </summary>
        private void EntrySelectPage_Enter(object sender, RoutedEventArgs e)
        {
            //Check if there are entries to import
            //  Source can be either submission or entry
            //  If no entries, move to status select page
            if (_model.Entries != null && _model.Entries.Any())
            {
                //Nothing to do
            }
            else
            {
                if (_previousPage == FileSelectPage || _previousPage == TemplateErrorsPage || _previousPage == SubmissionSelectPage || _previousPage == EntryUpdatePage)
                {
                    ImportWizardControl.CurrentPage = StatusChangePage;
                    return;
                }
                else
                {
                    ImportWizardControl.CurrentPage = SubmissionSelectPage;
                    return;
                }
            }
        }

        protected void EntrySelectGrid_CheckboxStateChanged(object sender, RoutedEventArgs e)
        {
            _model.EntrySelectionChanged();
        }

        private void SummaryPage_Enter(object sender, RoutedEventArgs e)
        {
            // Builds the model's ItemsToImport list that the import page iterates.
            _model.PopulateItemsToImport();
        }

        /// <summary>
        /// Background import: entries are imported first, then submissions, each read in full from
        /// the package reader, given the optional new status and saved through one unit of work.
        /// Reader messages are gathered into the returned ImportResult.
        /// </summary>
        private object ImportPage_DoWork(BackgroundWorkerWizardPage worker, object parameter)
        {
            List<IDeclarationData> items = new List<IDeclarationData>();
            
            // Null means the user chose not to change statuses, so the status stored in the
            // package is kept.
            PR3EntryStatus? status = _model.SetEntryStatus ? (PR3EntryStatus?)_model.NewEntryStatus : null;
            PR3SubmissionStatus? subStatus = _model.SetSubmissionStatus ? (PR3SubmissionStatus?)_model.NewSubmissionStatus : null;

            List<XmlImportMessage> messages = new List<XmlImportMessage>();
            //Load in a list of full submissions
            //This way if the entry is being pulled from a submission
            //the submission doesn't need be loaded twice
            Dictionary<string, PR3Submission> fullSubs = new Dictionary<string, PR3Submission>();

            using (UnitOfWork unit = new UnitOfWork(DataRepository.Current))
            {
                unit.InjectSearchManager(SearchManager.Current);

                int progress = 0;
                // Progress counts across both loops against the total item count; for example 3
                // entries and 2 submissions report 1 to 3 during the entry loop and 4 to 5 during
                // the submission loop, all out of 5.
                worker.UpdateProgress(progress, _model.ItemsToImport.Count, String.Empty);
                foreach (ImportingEntryItemModel item in _model.ItemsToImport.OfType<ImportingEntryItemModel>())
                {
                    if (worker.Canceled)
                        break;

                    PR3Entry ent = null;
                    if (item.FromSubmission)
                    {
                        // Reuses a submission already read for an earlier entry; otherwise reads
                        // it from the package. A null read is not cached, so a later item from the
                        // same submission reads it again.
                        var fullSub = fullSubs.ContainsKey(item.SubmissionID) ? 
                            fullSubs[item.SubmissionID] : 
                            _model.TransferPackage.DataReader.RetrieveSubmission(item.SubmissionID, messages);
                        if (fullSub != null)
                        {
                            fullSubs[item.SubmissionID] = fullSub;
                            // Looks through every declaration of the submission for the entry with
                            // the matching InternalID; if none matches, ent stays null and the
                            // entry is skipped.
                            ent = fullSub.Declarations.SelectMany(d => d.Entries).Where(e => e.InternalID == item.Item.InternalID).FirstOrDefault();
                        }
                    }
                    else
                    {
                        ent = _model.TransferPackage.DataReader.RetrieveEntry(item.Item.InternalID, messages);
                    }

                    // Entries that could not be read are not saved or reported, but still advance
                    // the progress counter.
                    if (ent != null)
                    {

                        if (status != null)
                        {
                            ent.Status = status.Value;
                        }

                        unit.SaveEntry(ent);
                        items.Add(ent);
                    }

                    progress++;
                    worker.UpdateProgress(progress, _model.ItemsToImport.Count, FormLabels.ImportingEntries);
                }

                foreach (ImportingSubmissionItemModel item in _model.ItemsToImport.OfType<ImportingSubmissionItemModel>())
                {
                    if (worker.Canceled)
                        break;

                    PR3Submission sub = null;
                    // The cache filled by the entry loop saves reading the same submission again
                    // here.
                    if(fullSubs.ContainsKey(item.Item.InternalID))
                    {
                        sub = fullSubs[item.Item.InternalID];
                    }
                    else
                    {
                        sub = _model.TransferPackage.DataReader.RetrieveSubmission(item.Item.InternalID, messages);
                    }

                    if (sub != null)
                    {
                        if (subStatus != null)
                        {
                            sub.Status = subStatus.Value;
                        }

                        // The chosen entry status also applies to every entry inside an imported
                        // submission.
                        if (status != null)
                        {
                            foreach (PR3Entry ent in sub.Declarations.SelectMany(d => d.Entries))
                            {
                                ent.Status = status.Value;
                            }
                        }

                        unit.SaveSubmission(sub);
                        items.Add(sub);
                    }

                    progress++;
                    worker.UpdateProgress(progress, _model.ItemsToImport.Count, FormLabels.ImportingSubmissions);
                }

                // On cancel the unit of work is cancelled and the imported list cleared, so the
                // result reports nothing imported while still carrying the collected messages.
                if (worker.Canceled)
                {
                    unit.Cancel();
                    items.Clear();
                }
            }

            return new ImportResult()
            {
                ImportedItems = items,
                Errors = messages
            };
        }

        /// <summary>
        /// Stores the ImportResult on the model and shows the success texts; reader messages in the
        /// result do not change this success state.
        /// </summary>
        private void ImportPage_WorkComplete(BackgroundWorkerWizardPage worker, object result)
        {
            var r = result as ImportResult;
            _model.Results = r;

            _model.FinalError = false;
            _model.FinalWarning = false;
            _model.UserMessage = FormLabels.ImportTransferPackageSuccess;
            _model.Title = FormLabels.ImportSuccess;
            _model.Description = String.Empty;
        }

        private void CLoseOpenedWindows()
        {
            // Asks the editor window manager to close the window opened for each recorded ID.
            foreach (var window in _openedWindows)
            {
                EditorWindowManager.CloseOpenedWindow(window);
            }
        }

        /// <summary>
        /// Logs the exception and switches the final page to its failure texts, with the
        /// description naming the package file.
        /// </summary>
        private void ImportPage_OnError(BackgroundWorkerWizardPage worker, System.Exception ex)
        {
            LoggingWrapper.Error("Error importing transfer package", ex);

            _model.FinalError = true;
            _model.FinalWarning = false;
            _model.UserMessage = ex.Message;
            _model.Title = FormLabels.ImportFailure;
            _model.Description = String.Format(FormLabels.ImportTransferPackageFailure, _model.FileName);
        }

        private void CanExecuteViewSubmission(object sender, CanExecuteRoutedEventArgs e)
        {
            // Viewing is enabled at all times; the execute handler ignores parameters of the wrong
            // type.
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExecuteViewSubmission(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is the grid row; anything other than a submission row is
            // ignored but the command is still marked handled.
            var model = e.Parameter as ImportingSubmissionItemModel;
            if (model != null)
            {
                ViewSubmissionWorker.StartBackgroundWorker(model);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Builds the viewable submission from the loaded package in the window-cover worker.
        /// </summary>
        private object ViewSubmissionWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            var model = parameter as ImportingSubmissionItemModel;

            if (model == null)
                return null;

            return model.GetViewable(_model.TransferPackage);
        }

        private void ViewSubmissionWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            var submission = result as PR3Submission;

            if (submission == null)
                return;

            // Records the ID only once, however often the same submission is viewed.
            if (_openedWindows.Any(w => w == submission.InternalID) == false)
            {
                _openedWindows.Add(submission.InternalID);
            }

            // Opens the submission viewer owned by this wizard window.
            EditorWindowManager.ViewSubmission(this, submission);
        }

        private void ViewSubmissionWorker_OnError(BackgroundWorkerWindowCover worker, Exception ex)
        {
            // Shows the failure in a message box; the wizard state is left unchanged.
            Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, FormLabels.TransferPackageImport, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void CanExecuteViewEntry(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExecuteViewEntry(object sender, ExecutedRoutedEventArgs e)
        {
            // Only entry rows start the worker; other parameters are ignored.
            var model = e.Parameter as ImportingEntryItemModel;
            if (model != null)
            {
                ViewEntryWorker.StartBackgroundWorker(model);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Builds the viewable entry from the loaded package in the window-cover worker.
        /// </summary>
        private object ViewEntryWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            var model = parameter as ImportingEntryItemModel;

            if (model == null)
                return null;

            return model.GetViewable(_model.TransferPackage);
        }

        private void ViewEntryWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            var entry = result as PR3Entry;

            if (entry == null)
                return;

            // Records the entry ID once so closing the wizard closes its viewer.
            if (_openedWindows.Any(w => w == entry.InternalID) == false)
            {
                _openedWindows.Add(entry.InternalID);
            }

            EditorWindowManager.ViewEntry(this, entry);
        }

        private void ViewEntryWorker_OnError(BackgroundWorkerWindowCover worker, Exception ex)
        {
            Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, FormLabels.TransferPackageImport, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        private void ViewXmlErrorButton_Click(object sender, RoutedEventArgs e)
        {
            // Each error row's button carries its XmlImportMessage as DataContext; other senders
            // or contexts are ignored.
            var button = sender as Button;
            if (button == null)
                return;

            var error = button.DataContext as XmlImportMessage;
            if (error == null)
                return;

            XmlErrorViewer.Show(this, error);
        }

        private void ImportWizard_Next(object sender, RoutedEventArgs e)
        {
            _lastNavigationDirection = NavigationDirection.Forward;
        }

        private void ImportWizard_Previous(object sender, RoutedEventArgs e)
        {
            _lastNavigationDirection = NavigationDirection.Backward;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is allowed before Finish or Cancel is pressed and after either; the
            // direction is set to Backward before the viewer windows are closed.
            if (_finish == null || _finish.Value == true)
            {
                _lastNavigationDirection = NavigationDirection.Backward;
                CLoseOpenedWindows();
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void ImportWizard_Finish(object sender, RoutedEventArgs e)
        {
            // Marks the wizard done so Window_Closing lets the window close.
            _finish = true;
        }

        private void ImportWizard_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancel marks the wizard done the same way, so closing proceeds and opened viewer
            // windows are closed.
            _finish = true; 
        }
    }
}
