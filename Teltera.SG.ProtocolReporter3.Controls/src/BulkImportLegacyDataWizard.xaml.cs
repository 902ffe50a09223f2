/*
 * Imports the ticked PR1/PR2 files of a folder as one new submission each through
 * BulkImportLegacyDataWizardModel. The import page imports, transforms and prepares every file in
 * turn (a failing file is reported and skipped); Finish saves the prepared submissions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class BulkImportLegacyDataWizard : Window
    {
        private readonly BulkImportLegacyDataWizardModel _model;

        public BulkImportLegacyDataWizard(BulkImportLegacyDataWizardModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = _model;
            // The ticked files become the model's FilesToImport, and they decide whether the
            // options page can move on.
            FilesSelector.SelectedFilesChanged += FilesSelector_SelectedFilesChanged;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // When no folder comes back, the folder name and the file list stay as they were.
            var folder = FileSystemObject.GetLegacyDataFolder(_model.FolderName);
            if (folder != null)
            {
                _model.FolderName = folder;
                FilesSelector.RefreshFiles(folder);
            }
        }

        private void FilesSelector_SelectedFilesChanged(FilesSelector selector)
        {
            _model.FilesToImport = new ObservableCollection<string>(selector.SelectedFiles);
            // The user can go past the options page only when at least one file is ticked.
            Page_Options.CanSelectNextPage = _model.FilesToImport.Any();
        }

        /// <summary>
        /// Clears the state and results of any earlier run. It hands the worker a copy of the file
        /// list, so later changes to FilesToImport do not reach the loop.
        /// </summary>
        private object Page_Import_Prepare(BackgroundWorkerWizardPage page)
        {
            _model.SetSubmissionTitle();
            _model.ImportError = false;
            _model.ImportWarning = false;
            _model.TransformedSubmission = null;
            _model.TransformedSubmissions = new List<PR3Submission>();
            _model.Results = new List<DataObjectInitializer.LegacySubmissionResults>();
            return _model.FilesToImport.ToList();
        }

        private object Page_Import_DoWork(BackgroundWorkerWizardPage page, object parameter)
        {
            var files = (List<string>)parameter;
            // The factory comes from the plugin of the selected data template, and one factory
            // serves every file.
            var factory = PluginManager.Current.GetPlugin(_model.SelectedDataTemplateID).LegacyDataObjectFactory;
            var messages = new List<string>();
            _model.ProgressTotal = files.Count;
            // Cancel is checked before each file, so a file already under way finishes and the
            // remaining files are skipped.
            for (int i = 0; i < files.Count && !page.Canceled; i++)
            {
                page.UpdateProgress(i, files.Count, files[i]);
                _model.ProgressCurrent = i;
                try
                {
                    // The results and the submission are added only after FinalizeLegacySubmission
                    // returns, so a file that throws adds nothing to Results or
                    // TransformedSubmissions.
                    _model.ImportFile(factory, files[i]);
                    var results = DataObjectInitializer.FinalizeLegacySubmission(DataRepository.Current, _model.TransformedSubmission, _model.ImportedSubmission);
                    results.FileName = _model.FileName;
                    _model.Results.Add(results);
                    _model.TransformedSubmissions.Add(_model.TransformedSubmission);
                    messages.Add(LegacyImportMessages.Describe(results));
                }
                catch (Exception ex)
                {
                    // The error is logged and listed in the messages, and the loop goes on with
                    // the next file.
                    LoggingWrapper.Error("Error importing legacy file " + files[i], ex);
                    messages.Add(String.Format("{0}: {1}", files[i], ex.Message));
                }
            }
            return messages;
        }

        private void Page_Import_WorkComplete(BackgroundWorkerWizardPage page, object result)
        {
            // It is a warning when fewer results than files exist (5 files with 4 results, from a
            // failed file or a cancel) or when any result is a warning. It is an error only when
            // no submission was prepared at all.
            _model.ImportWarning = _model.Results.Count < _model.FilesToImport.Count || _model.Results.Any(r => r.Type == DataObjectInitializer.ResultType.Warning);
            _model.ImportError = !_model.TransformedSubmissions.Any();
            _model.UserMessage = String.Join(Environment.NewLine, (List<string>)result);
        }

        private void Page_Import_OnError(BackgroundWorkerWizardPage page, Exception ex)
        {
            // Only an exception that escapes the worker itself lands here, since the loop catches
            // failures of single files; it marks the whole import as failed.
            LoggingWrapper.Error("Error importing legacy files", ex);
            _model.ImportError = true;
            _model.UserMessage = ex.Message;
        }

        private void WizardControl_Finish(object sender, RoutedEventArgs e)
        {
            // All prepared submissions are saved together on Finish; nothing is stored before it.
            LegacyImportMessages.Save(_model.TransformedSubmissions.ToArray());
        }
    }
}
