/*
 * The main window: a ribbon with the program's jobs above the data manager. Closing offers the
 * pending changes of open editors for saving, releases the database (and its lock) and ends the
 * program; a restart request closes it the same way and starts the program again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Teltera.SG.ProtocolReporter3.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Commands;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Controls.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Models;
using Teltera.SG.ProtocolReporter3.SoftwareLicenses;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both the window's F1 help and the Help button use this topic, so they open the same
        /// page.
        /// </summary>
        private const string DEFAULT_HELP_TOPIC = "DataManagerGeneral";

        /// <summary>
        /// Set before the window's content is built, so the data manager inside finds its owner.
        /// </summary>
        public static MainWindow Current { get; private set; }

        private bool _restarting;
        private DispatcherTimer _closeAfterSave;

        public MainWindow()
        {
            Current = this;
            InitializeComponent();
            DataContext = new MainWindowModel(this);
            HelpUI.SetF1HelpTopic(this, DEFAULT_HELP_TOPIC);
            HelpUI.SetSupportsF1Help(this, true);
            // EditorWindowManager.RestartRequested is static, so this subscription would outlive
            // the window; MainWin_Closed removes it.
            EditorWindowManager.RestartRequested += EditorWindowManager_RestartRequested;
        }

        /// <summary>
        /// Refreshes the data manager once the prepare-update-entries wizard has made its entries,
        /// and opens the update submission it made, if any, in the submission editor.
        /// </summary>
        public void PrepareUpdateEntriesModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes of the wizard model are ignored; only a new Results value
            // triggers the refresh.
            if (e.PropertyName != "Results")
                return;
            DataManagerView.TriggerDataUpdate();
            // A null Results opens nothing. Of the results, only PR3Submission items get an
            // editor, one per submission, after the data manager has been told to reload.
            foreach (var submission in (((PrepareUpdateEntriesWizardModel)sender).Results ?? Enumerable.Empty<IDeclarationData>()).OfType<PR3Submission>())
                EditorWindowManager.OpenSubmissionWindow(this, submission.InternalID, false);
        }

        #region Closing and restart

        /// <summary>
        /// MainWin_Closed reads the flag only after the close has passed MainWin_Closing, which can
        /// still cancel it.
        /// </summary>
        private void EditorWindowManager_RestartRequested()
        {
            _restarting = true;
            Close();
        }

        private void MainWin_Closing(object sender, CancelEventArgs e)
        {
            // Yes cancels this close and saves first, No falls through and closes without saving,
            // and Cancel keeps the window open.
            if (EditorWindowManager.HasOpenWindowsWithPendingChanges)
            {
                var answer = MessageBox.Show(this, FormLabels.SavePendingChanges, FormLabels.ProtocolReporter3,
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (answer != MessageBoxResult.No)
                {
                    // The editors save in the background; the window closes once they are done.
                    e.Cancel = true;
                    // A restart survives only a Yes answer. Cancel clears the flag, so a later
                    // manual close does not restart; for example, a requested restart answered
                    // with Cancel gives true &= false, which is false.
                    _restarting &= answer == MessageBoxResult.Yes;
                    if (answer == MessageBoxResult.Yes)
                    {
                        EditorWindowManager.SavePendingChangesOnMainWindowClosing();
                        // The timer is created once and reused if closing is tried again; it ticks
                        // every 500 ms at Background priority on this window's dispatcher.
                        _closeAfterSave = _closeAfterSave ?? new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, CloseAfterSave_Tick, Dispatcher);
                        _closeAfterSave.Start();
                    }
                    return;
                }
            }
            // This line is reached only when the close goes ahead: either nothing is pending or
            // the answer was No.
            EditorWindowManager.IsApplicationClosing = true;
        }

        private void CloseAfterSave_Tick(object sender, EventArgs e)
        {
            // Polling continues while any editor still has pending changes.
            if (EditorWindowManager.HasOpenWindowsWithPendingChanges) return;
            _closeAfterSave.Stop();
            // Close runs MainWin_Closing again; with nothing pending, it now passes straight
            // through.
            Close();
        }

        private void MainWin_Closed(object sender, EventArgs e)
        {
            EditorWindowManager.RestartRequested -= EditorWindowManager_RestartRequested;
            // Disposing releases the locks of the database and the search index, so the next start
            // (or the restarted program) finds none.
            if (DataRepository.IsInitialized)
                DataRepository.Current.Dispose();
            if (SearchManager.IsInitialized)
                SearchManager.Current.Dispose();
            // Environment.ProcessPath is the path of the running executable; the new process is
            // started without command-line arguments.
            if (_restarting)
                Process.Start(Environment.ProcessPath);
            // Shutdown is called explicitly because other open windows, such as reports shown
            // through ShowWindow, would otherwise keep the application running.
            Application.Current.Shutdown();
        }

        #endregion

        #region File

        private void BackupDatabase_Click(object sender, RoutedEventArgs e)
        {
            // Backup has no follow-up action, so the argument that carries the restart action in
            // the restore call is null here; failures go to ShowDatabaseError.
            new DatabaseFileCommand(DatabaseFileCommandMode.Backup, null, ShowDatabaseError).Execute(null);
        }

        private void RestoreDatabase_Click(object sender, RoutedEventArgs e)
        {
            // The restore closes the database, so the program must start again.
            new DatabaseFileCommand(DatabaseFileCommandMode.Restore, c => EditorWindowManager.Restart(), ShowDatabaseError).Execute(null);
        }

        /// <summary>
        /// Backup and restore errors appear in a message box owned by this window, with the
        /// database menu text as caption.
        /// </summary>
        private void ShowDatabaseError(string message)
        {
            MessageBox.Show(this, message, MenuResources.DataManager_Database, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void RepairDatabase_Click(object sender, RoutedEventArgs e)
        {
            // Repair goes through ShowDialogAndRefresh, so the data manager reloads whatever the
            // repair changed.
            ShowDialogAndRefresh(new RepairDatabase());
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowDialog(new SettingsWindow(), this);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Exit takes the same path as closing the window, including the prompt about unsaved
            // changes.
            Close();
        }

        #endregion

        #region Create, edit, transfer, legacy

        private void NewEntryWizard_Click(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowDialog(new NewEntryWizard(new NewEntryWizardModel()), this);
        }

        private void PrepareUpdateEntries_Click(object sender, RoutedEventArgs e)
        {
            var model = new PrepareUpdateEntriesWizardModel();
            // The handler is subscribed before the wizard is shown, so a Results value set while
            // the wizard runs already reaches it.
            model.PropertyChanged += PrepareUpdateEntriesModel_PropertyChanged;
            // The wizard stays off the taskbar and uses the main window's icon.
            WindowHelpers.ShowDialog(new PrepareUpdateEntriesWizard(model) { ShowInTaskbar = false, Icon = Icon }, this);
        }

        private void EditSelected_Click(object sender, RoutedEventArgs e)
        {
            DataManagerView.OpenSelectedItems();
        }

        private void ExportTransferPackage_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the imports, export opens through ExportTransferPackageWizard.Open and is not
            // followed by a reload of the data manager.
            ExportTransferPackageWizard.Open();
        }

        private void ImportTransferPackage_Click(object sender, RoutedEventArgs e)
        {
            ShowDialogAndRefresh(new ImportTransferPackageWizard3(new ImportTransferPackageWizardModel3()));
        }

        private void ImportLegacy_Click(object sender, RoutedEventArgs e)
        {
            ShowDialogAndRefresh(new ImportLegacyDataWizard(new ImportLegacyDataWizardModel()));
        }

        private void BulkImportLegacy_Click(object sender, RoutedEventArgs e)
        {
            ShowDialogAndRefresh(new BulkImportLegacyDataWizard(new BulkImportLegacyDataWizardModel()));
        }

        /// <summary>
        /// For the windows that change stored data in bulk: the data manager reloads afterwards.
        /// </summary>
        private void ShowDialogAndRefresh(Window window)
        {
            WindowHelpers.ShowDialog(window, this);
            DataManagerView.TriggerDataUpdate();
        }

        #endregion

        #region Reports and help

        private void EntryDetailReport_Click(object sender, RoutedEventArgs e)
        {
            // The entry and submission detail reports work on the current selection in the data
            // manager.
            DataManagerView.OpenSelectedEntryReports();
        }

        private void SubmissionDetailReport_Click(object sender, RoutedEventArgs e)
        {
            DataManagerView.OpenSelectedSubmissionReports();
        }

        private void DueDatesReport_Click(object sender, RoutedEventArgs e)
        {
            // The due-date, history and settings reports are built by ReportBuilder and shown
            // through ShowWindow, without this window as owner.
            WindowHelpers.ShowWindow(new ReportWindow(ReportBuilder.CreateDueDatesReport()));
        }

        private void SubmissionHistoryReport_Click(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowWindow(new ReportWindow(ReportBuilder.CreateSubmissionHistoryReport()));
        }

        private void SettingsReport_Click(object sender, RoutedEventArgs e)
        {
            WindowHelpers.ShowWindow(new ReportWindow(ReportBuilder.CreateSettingsReport()));
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            HelpViewer.Open(this, null, DEFAULT_HELP_TOPIC);
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // About shows the software license viewer as a dialog of this window.
            WindowHelpers.ShowDialog(new SoftwareLicenseViewer(), this);
        }

        #endregion
    }
}
