/*
 * Imports one PR1/PR2 legacy file as a new submission through ImportLegacyDataWizardModel: the first
 * page picks template, file type, file, title and statuses; the import page reads and transforms the
 * file and prepares it (attachments, state codes, numbers); the result page shows errors or warnings,
 * and Finish saves the submission and stores the results in the model.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class ImportLegacyDataWizard : Window
    {
        /// <summary>
        /// The model passed in is also the DataContext, so the bound page controls and these
        /// handlers read and write one shared instance, and the results stored in it stay with
        /// whoever created it after the window closes.
        /// </summary>
        private readonly ImportLegacyDataWizardModel _model;

        public ImportLegacyDataWizard(ImportLegacyDataWizardModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = _model;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // With no file spec selected yet, a null filter is handed to the open-file dialog.
            string filter = _model.SelectedImportFileSpec == null ? null : _model.SelectedImportFileSpec.FileFilter;
            var filename = WindowHelpers.ShowOpenFileSelector(WindowHelpers.LastDirectory, filter, null, true);
            // Only a non-null result replaces FileName, so an earlier choice is kept when none
            // comes back.
            if (filename != null)
            {
                _model.FileName = filename;
            }
        }

        /// <summary>
        /// Clears the outcome of any earlier attempt before the work starts. If the work then
        /// fails, TransformedSubmission stays null and Finish has nothing new to save.
        /// </summary>
        private object Page_Import_Prepare(BackgroundWorkerWizardPage page)
        {
            _model.SetSubmissionTitle();
            _model.ImportError = false;
            _model.ImportWarning = false;
            _model.TransformedSubmission = null;
            return null;
        }

        /// <summary>
        /// Reads the file with the plugin of the chosen template, transforms it, retitles it and
        /// finalizes it against the repository. Both the submission and its results go back in a
        /// tuple for Page_Import_WorkComplete, which casts it in the same shape.
        /// </summary>
        private object Page_Import_DoWork(BackgroundWorkerWizardPage page, object parameter)
        {
            var factory = PluginManager.Current.GetPlugin(_model.SelectedDataTemplateID).LegacyDataObjectFactory;
            using (FileStream stream = File.OpenRead(_model.FileName))
            {
                _model.ImportedSubmission = factory.LegacyImport.ImportLegacySubmission(_model.SelectedImportFileSpec, _model.FileName, stream);
            }

            // A chosen entry status wins; otherwise it is derived from the submission status. If
            // either gives null, AcceptedByAgency is used; for example, SetEntryStatus false with
            // no entry status derived from the submission status yields AcceptedByAgency.
            PR3EntryStatus? entryStatus = _model.SetEntryStatus ? (PR3EntryStatus?)_model.NewEntryStatus : _model.NewSubmissionStatus.ToEntryStatus();
            var submission = factory.LegacyTransform.TransformLegacySubmission(_model.ImportedSubmission, _model.NewSubmissionStatus,
                entryStatus ?? PR3EntryStatus.AcceptedByAgency, CultureInfo.CurrentCulture);
            // Set after the transform so the title from the first page replaces whatever the
            // transform produced.
            submission.ObjectTitle = _model.SubmissionTitle;

            var results = DataObjectInitializer.FinalizeLegacySubmission(DataRepository.Current, submission, _model.ImportedSubmission);
            // Describe takes the file name it shows from the results.
            results.FileName = _model.FileName;
            return new Tuple<PR3Submission, DataObjectInitializer.LegacySubmissionResults>(submission, results);
        }

        private void Page_Import_WorkComplete(BackgroundWorkerWizardPage page, object result)
        {
            var r = (Tuple<PR3Submission, DataObjectInitializer.LegacySubmissionResults>)result;
            // Only a Warning result sets the flag; any other type leaves it false, as
            // Page_Import_Prepare set it.
            _model.ImportWarning = r.Item2.Type == DataObjectInitializer.ResultType.Warning;
            _model.UserMessage = LegacyImportMessages.Describe(r.Item2);
            _model.TransformedSubmission = r.Item1;
            _model.Results = r.Item2;
        }

        private void Page_Import_OnError(BackgroundWorkerWizardPage page, Exception ex)
        {
            // Any exception from the work ends up here: the error flag is set and the exception
            // text becomes the message shown on the result page.
            LoggingWrapper.Error("Error importing legacy file", ex);
            _model.ImportError = true;
            _model.UserMessage = ex.Message;
        }

        private void WizardControl_Finish(object sender, RoutedEventArgs e)
        {
            // Saves the submission kept by Page_Import_WorkComplete as a one-element array.
            LegacyImportMessages.Save(_model.TransformedSubmission);
        }
    }

    /// <summary>
    /// What the legacy import wizards tell the user and how they store their submissions.
    /// </summary>
    internal static class LegacyImportMessages
    {
        public static string Describe(DataObjectInitializer.LegacySubmissionResults results)
        {
            // Success gives "imported."; every other result type gives "imported with warnings.",
            // e.g. "old.pr2: imported with warnings.". Each further finding goes on its own line.
            string text = String.Format("{0}: {1}", Path.GetFileName(results.FileName),
                results.Type == DataObjectInitializer.ResultType.Success ? "imported." : "imported with warnings.");
            if (results.MissingAttachments != null)
                text += Environment.NewLine + "Attachments not found: " + String.Join(", ", results.MissingAttachments);
            if (results.DeclarationNumbersOverlap)
                text += Environment.NewLine + "Its declaration numbers overlap those of a stored submission.";
            return text;
        }

        public static void Save(params PR3Submission[] submissions)
        {
            // The unit of work is disposed before listeners are told, so they hear of the
            // submissions only after saving has finished.
            using (var unit = new UnitOfWork(DataRepository.Current))
            {
                unit.InjectSearchManager(SearchManager.Current);
                unit.SaveSubmissions(submissions);
            }
            EditorWindowManager.TriggerSubmissionUpdated(submissions);
        }
    }
}
