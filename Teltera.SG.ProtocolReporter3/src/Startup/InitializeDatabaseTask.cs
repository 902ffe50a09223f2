/*
 * Settles which database file startup will use and checks it for a lock before anything opens it.
 * DoWork takes the path from ctx if an earlier task already chose one; otherwise it reads
 * settings, or falls back to a default under the application data folder. It then writes a newly
 * chosen path back to settings and reads any lock file next to the database. FollowupUI reports a
 * moved location and, if a lock was found, asks whether to override the lock, pick another file or
 * quit. Picking another file puts a fresh copy of this task at the front of the queue; quitting
 * sets ctx.Shutdown.
 */
using System.IO;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Commands;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Storage;
using Teltera.SG.ProtocolReporter3.Data.Storage.DataSources;
using Teltera.SG.ProtocolReporter3.Resources;
using Xceed.Wpf.Toolkit;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class InitializeDatabaseTask : StartupTask
    {
        /// <summary>
        /// Indicator that the database file was updated when settings were read.
        /// User will be prompted to bring this to their attention.
        /// </summary>
        private bool _databaseLocationChanged;

        /// <summary>
        /// If we detect the database is locked, set this to the read information as found in the file.
        /// </summary>
        private LockIndicator? _dbLock;

        public override string Caption
        {
            get { return InitSteps.InitDatabase; }
        }

        public override void DoWork(StartupContext ctx)
        {
            // Get database location from previous settings, if exists
            // Otherwise, use the default location.
            if (string.IsNullOrWhiteSpace(ctx.DatabaseLocation))
            {
                // Settings are read only when ctx has no path yet. A path picked after a lock or
                // load failure skips this step, so _databaseLocationChanged stays false in that
                // task and the move notice is not shown again.
                GetDatabaseLocationFromSettings(ctx);
            }

            // If we bring the new database location into effect, save info that will
            // result in a database conversion
            SaveDatabaseLocationIfChanged(ctx);

            // Test for an existing lock file on the database
            TestForDatabaseLock(ctx);
        }

        public override void FollowupUI(StartupContext ctx)
        {
            base.FollowupUI(ctx);

            // Prompt that the default location has changed.
            if (_databaseLocationChanged)
            {
                ShowDatabaseChangedNotification(ctx);
            }

            // _dbLock holds what TestForDatabaseLock read during DoWork, so a value here belongs
            // to the path now in ctx.DatabaseLocation.
            if (_dbLock.HasValue)
            {
                PromptForDatabaseLock(ctx);
            }
        }

        /// <summary>
        /// Display that the database location has changed.
        /// </summary>
        /// <param name="ctx"></param>
        private void ShowDatabaseChangedNotification(StartupContext ctx)
        {
            MessageBox.Show(
                string.Format(FormLabels.DatabaseLocationChangedStartup, ctx.DatabaseLocation),
                Caption,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Prompt the user to select a new database.
        /// </summary>
        /// <param name="ctx"></param>
        private void SelectNewDatabase(StartupContext ctx)
        {
            var path = WindowHelpers.ShowOpenFileSelector(
                null,
                new[] { DatabaseFileCommand.DB_FILE_FILTER },
                ".sqlite",
                false,
                null);

            // An empty path, or one that names no existing file, leaves ctx untouched, so the
            // caller carries on with the old location.
            if (!string.IsNullOrWhiteSpace(path) && 
                File.Exists(path))
            {
                LoggingWrapper.Info(FormLabels.LogInfo_SelectNewDatabase, path);

                ctx.DatabaseLocation = path;
                // The flag makes the requeued InitializeDatabaseTask write this path to settings
                // before it tests the new file for a lock.
                ctx.SaveDatabaseLocation = true;
            }
        }

        private void PromptForDatabaseLock(StartupContext ctx)
        {
            // Yes is the default button. The three answers have three outcomes: the lock is
            // removed and startup goes on, another file is queued for checking, or startup shuts
            // down.
            MessageBoxResult result = MessageBox.Show(
                DatabaseLockedMessage(ctx.DatabaseLocation),
                FormLabels.DatabaseLocked, 
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Warning, 
                MessageBoxResult.Yes,
                MessageBoxStyleHelper.DatabaseLock());

            switch (result)
            {
                case MessageBoxResult.Yes:
                    #region Yes - use the database and remove the lock
                    LoggingWrapper.Info(FormLabels.LogInfo_UserChooseToOverrideDatabaseLock);

                    // The lock file name is the database path plus .lock, the same name
                    // TestForDatabaseLock builds. If deleting it fails, the database is not used
                    // and startup stops after the error box.
                    if (!DataRepositoryLocker.ForceUnlock(ctx.DatabaseLocation + ".lock"))
                    {
                        LoggingWrapper.Info(FormLabels.LogInfo_DeleteDatabaseLockFailed);
                        MessageBox.Show(
                            UnlockFailMessageText(ctx.DatabaseLocation),
                            FormLabels.DatabaseLocked,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        ctx.Shutdown = true;
                    }
                    #endregion
                    break;
                case MessageBoxResult.No:
                    #region No - don't use this database, switch to another
                    LoggingWrapper.Info(FormLabels.LogInfo_UserChooseToSelectNewDatabase);

                    SelectNewDatabase(ctx);
                    // PrependTask puts the new check at the front of the queue, so it runs next.
                    // If the file dialog was cancelled, the path is unchanged, so the new task
                    // finds the same lock and this prompt appears again.
                    ctx.PrependTask(new InitializeDatabaseTask());
                    #endregion
                    break;
                case MessageBoxResult.Cancel:
                    #region Cancel - do nothing
                    LoggingWrapper.Info(FormLabels.LogInfo_UserChooseToCancelInResponseToDatabaseLock);

                    ctx.Shutdown = true;
                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Precondition: _dbLock has a value, because its only caller runs only after HasValue was
        /// checked. When the lock names a user, the message also shows that user, the computer name
        /// and the lock date; otherwise it shows only the date.
        /// </summary>
        private string DatabaseLockedMessage(string databaseLocation)
        {
            if (_dbLock.Value.User != null)
            {
                return string.Format(
                    FormLabels.DatabaseLock_LockFoundWithUser,
                    databaseLocation,
                    _dbLock.Value.User,
                    _dbLock.Value.ComputerName,
                    _dbLock.Value.LockDate);
            }

            return string.Format(
                FormLabels.DatabaseLock_LockFound,
                databaseLocation,
                _dbLock.Value.LockDate);
        }

        private string UnlockFailMessageText(string databaseLocation)
        {
            return string.Format(FormLabels.DatabaseLock_LockNotDeleted, databaseLocation);
        }

        private void TestForDatabaseLock(StartupContext ctx)
        {
            // Create a string containing the path to the lock file
            string lockLocation = string.Format("{0}.lock", ctx.DatabaseLocation);

            LoggingWrapper.Debug(FormLabels.LogDebug_TestForDatabaseLock, ctx.DatabaseLocation);

            // Test for a lock file
            _dbLock = DataRepositoryLocker.GetLock(lockLocation);
        }

        private void GetDatabaseLocationFromSettings(StartupContext ctx)
        {
            ctx.DatabaseLocation = SettingsManager.Current.DatabaseSettings.DatabaseLocation;
            _databaseLocationChanged = SettingsManager.Current.DatabaseSettings.DatabaseLocationChanged;
            if (string.IsNullOrWhiteSpace(ctx.DatabaseLocation))
            {
                LoggingWrapper.Info(FormLabels.LogInfo_UsingDefaultDatabaseLocation);
                // With an application data folder of D:\AppData the default becomes
                // D:\AppData\data\ProtocolReporter3.sqlite. Setting SaveDatabaseLocation makes
                // DoWork write this default to settings straight away.
                ctx.DatabaseLocation = Path.Combine(ctx.ApplicationDataFolder, "data", "ProtocolReporter3.sqlite");
                ctx.SaveDatabaseLocation = true;
            }
        }

        private void SaveDatabaseLocationIfChanged(StartupContext ctx)
        {
            if (ctx.SaveDatabaseLocation)
            {
                SettingsManager.Current.DatabaseSettings.DatabaseLocation = ctx.DatabaseLocation;
                SettingsManager.Current.SaveChanges();
                // Clearing the flag stops later steps, such as the identical check in
                // InitializeSearchTask, from saving the same path again.
                ctx.SaveDatabaseLocation = false;
            }        
        }
    }
}
