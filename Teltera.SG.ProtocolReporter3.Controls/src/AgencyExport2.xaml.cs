/*
 * Runs a wizard that prepares a submission for agency export and then exports it. The validation
 * page deep-copies the constructor's submission into the model, marks the copy and its unsubmitted
 * entries as submitted to agency, renumbers and refreshes it, and validates it. The export page
 * then marks the original submission and its entries as submitted and saves them, and sets entries
 * updated by them to Updated. It optionally writes a .pr3a package and builds a report, both from
 * the validated copy. The export page reads _model.Submission, so the validation page must have
 * run first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Controls.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Xceed.Wpf.Toolkit;
using FormLabels = Teltera.SG.ProtocolReporter3.Controls.Common.FormLabels;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Controls
{
	/// <summary>
	/// Interaction logic for AgencyExport2.xaml
	/// </summary>
	public partial class AgencyExport2 : Window
	{
		/// <summary>
		/// Holds the submission date chosen in the wizard, copied from the model once the export
		/// work completes, so the caller can read it after the window closes.
		/// </summary>
		public DateTime? SubmissionDate;

		/// <summary>
		/// Set after a successful validation pass so that revisiting the validation page reuses the
		/// existing copy instead of replacing it.
		/// </summary>
		private bool _hasValidated;
		private PR3Submission _submission;
		private AgencyExportModel2 _model;

		private const string AGENCY_EXPORT_INITIAL = "AgencyExport_InitialMessage";

	    /// <summary>
	    /// Null until Finish or Cancel is clicked; Window_Closing cancels a close only while this
	    /// holds false.
	    /// </summary>
	    private bool? _finish;

        /// <summary>
        /// Carries the export page's output from the background work to WorkComplete on the UI
        /// thread.
        /// </summary>
        public class ExportWorkerResult
        {
            public ReportConfig Report;
            public PR3Entry[] SubmittedEntries;
            public PR3Entry[] UpdatedEntries;
        }

        public AgencyExport2(PR3Submission submission)
        {
            _submission = submission;
            _model = new AgencyExportModel2();
            InitializeComponent();
        }

	    private void InitialPage_Enter(object sender, RoutedEventArgs e)
	    {
	        
	    }

	    private void InitialPage_Leave(object sender, RoutedEventArgs e)
	    {
	        
	    }

        #region Page 2 (background worker to do validation)

	    private object DoValidationPage_DoWork(BackgroundWorkerWizardPage worker, object parameter)
	    {
	        if (_hasValidated)
	        {
	            return null;
	        }

            // Works on a deep copy so status changes and renumbering made for validation do not
            // touch the caller's submission.
            var copySubmission = DataObjectInitializer.DeepCopySubmission(_submission);

            if (copySubmission != null)
	        {
                _model.Submission = copySubmission;

	            // Mirrors the status changes the export page later applies to the original, so
	            // validation sees the statuses that will be saved; a status that already counts as
	            // submitted is left as it is.
	            if (!_model.Submission.Status.IsSubmitted())
	            {
	                _model.Submission.Status = PR3SubmissionStatus.SubmittedToAgency;
	            }

	            foreach (var e in _model.Submission.Declarations.SelectMany(d => d.Entries))
	            {
	                if (!e.Status.IsSubmitted())
	                {
	                    e.Status = PR3EntryStatus.SubmittedToAgency;
	                }
	            }

                // Renumbering and refreshing child data come before resolving references and
                // validating, so the results reflect the final numbering.
                _model.Submission.RenumberDeclarations();
                _model.Submission.RenumberEntries();
                _model.Submission.RefreshChildObjectData();
                _model.ResolveReferences();
	            _model.RefreshValidationResults();

	            _hasValidated = true;
	        }

	        return null;
	    }

	    private void DoValidationPage_WorkComplete(BackgroundWorkerWizardPage worker, object result)
	    {
	        // Seeds the model's editable date from the copy; ExportFilePage_DoWork reads it back
	        // from the model.
	        _model.SubmissionDate = _model.Submission.SubmissionDate;

	        ValidationGrid.RefreshGrid();

            // DataContext is assigned only after validation has filled the model, so bindings see
            // the completed results.
            DataContext = _model;
            ValidationGrid.DataContext = _model.ValidationResultsModel;
	    }

        private void DoValidationPage_OnError(BackgroundWorkerWizardPage worker, Exception ex)
        {
            LoggingWrapper.Error("Error validating", ex);

            MessageBox.Show(ex.Message, FormLabels.AgencyExport, MessageBoxButton.OK, MessageBoxImage.Error);
        }


        #endregion
        #region Page 4 (Export Options)

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Save dialog limited to *.pr3a files; a null result means the user cancelled, and any
            // previously chosen filename is kept.
            var filename = WindowHelpers.ShowSaveFileSelector(null, filters: new WindowHelpers.FileFilter[1] 
            { 
                new WindowHelpers.FileFilter("PR3 Agency Export", "*.pr3a") 
            },
            defaultExtension: ".pr3a");

            if (filename != null)
            {
                _model.ExportFilename = filename;
            }
        }
        #endregion
        #region Page 6 (Export)

        private object ExportFilePage_DoWork(BackgroundWorkerWizardPage worker, object parameter)
        {
            var result = new ExportWorkerResult();

            // Writes the date to both the copy, used for the package and report, and the original,
            // which is saved, so they agree.
            if (_model.SubmissionDate != null)
            {
                _model.Submission.SubmissionDate = _model.SubmissionDate.Value;
                _submission.SubmissionDate = _model.SubmissionDate.Value;
            }

            // Collects the entries of the original submission, skipping declarations whose Entries
            // is null.
            result.SubmittedEntries = _submission.Declarations
                .Where(d => d.Entries != null)
                .SelectMany(d => d.Entries)
                .ToArray();

            //Update this submission to be submitted
            if (!_submission.Status.IsSubmitted())
            {
                _submission.Status = PR3SubmissionStatus.SubmittedToAgency;
            }

            //  First we need to save the submission to mark the entries as agency submitted
            foreach (var e in result.SubmittedEntries)
            {
                if (!e.Status.IsSubmitted())
                {
                    e.Status = PR3EntryStatus.SubmittedToAgency;
                }
            }


            // The submission is saved before the lookup of entries updated by the submitted
            // entries' InternalIDs; those entries are set to Updated and saved through the same
            // unit of work.
            using (var w = new UnitOfWork(DataRepository.Current))
            {
                w.InjectSearchManager(SearchManager.Current);
                w.SaveSubmissions(new[] { _submission });

                using (var r = new EntryReader(DataRepository.Current))
                {
                    result.UpdatedEntries = r.GetEntriesUpdatedBy(
                        result.SubmittedEntries.Select(e => e.InternalID)).ToArray();
                }

                foreach (var e in result.UpdatedEntries)
                {
                    e.Status = PR3EntryStatus.Updated;
                }

                w.SaveEntries(result.UpdatedEntries);
            }

            if (_model.ExportFile)
            {
                // Any existing file at the target path is deleted before the package is written to
                // it.
                if (File.Exists(_model.ExportFilename))
                {
                    File.Delete(_model.ExportFilename);
                }

                // The package is built from the validated copy at the Declarable export level.
                PR3TransferPackage
                    .Overwrite(_model.ExportFilename, ExportLevel.Declarable, DataRepository.Current,
                        DataRepository.Current, ReferenceDataCache.Current).DataManager
                    .AddSubmissionToPackage(_model.Submission);
            }

            // The report is only built here; it is shown in WorkComplete on the UI thread.
            if (_model.ExportReport)
            {
                result.Report =
                    ReportBuilder.CreateSubmissionDetailsReport(new [] { _model.Submission }, true);
            }

            return result;
        }

        private void ExportFilePage_WorkComplete(BackgroundWorkerWizardPage worker, object result)
        {
            var res = result as ExportWorkerResult;

            if (res != null)
            {
                if (_model.ExportReport && res.Report != null)
                {
                    var reportWindow = new ReportWindow(res.Report);

                    WindowHelpers.ShowWindow(reportWindow);
                }

                // Editor windows are notified with the original submission, the one that was
                // saved, not the copy.
                if (_submission != null)
                {
                    EditorWindowManager.TriggerSubmissionUpdated(new[] { _submission });
                }

                if (res.UpdatedEntries != null)
                {
                    EditorWindowManager.TriggerEntryUpdated(res.UpdatedEntries);
                }
            }

            SubmissionDate = _model.SubmissionDate;
        }

        private void ExportFilePage_OnError(BackgroundWorkerWizardPage worker, Exception ex)
        {
            LoggingWrapper.Error("Could not export Agency file", ex);

            // The message shows the target filename and the exception text.
            MessageBox.Show(String.Format(FormLabels.AgencyExportFailed, _model.ExportFilename, ex.Message),
                FormLabels.AgencyExport, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The close goes ahead when _finish is unset or true.
            if (!_finish.HasValue || _finish.Value) { return; }
            e.Cancel = true;
        }

        /// <summary>
        /// Finish and Cancel both set _finish to true, so the following close is not cancelled.
        /// </summary>
        private void WizardControl_Finish(object sender, RoutedEventArgs e)
        {
            _finish = true;
        }

        private void WizardControl_Cancel(object sender, RoutedEventArgs e)
        {
            _finish = true;
        }
    }
}
