/*
 * Performs the database file actions: create a new file and switch to it, switch to an existing
 * file, copy the current file to a backup, and copy a backup back over the current file. Execute
 * dispatches on the Mode fixed at construction. Each action gets a path from a WindowHelpers file
 * dialog that opens in the folder of the database location stored in SettingsManager, and stops
 * quietly if the dialog returns null. On success it records the path in ChangedFilePath, updates
 * the stored location where needed and calls Callback with the command itself. Copy failures in
 * backup and restore go to CallbackOnError as the exception message.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System;
using System.IO;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls.Commands
{
    public class DatabaseFileCommand : ICommand
    {
        /// <summary>
        /// These dialog filters match the extension constants below: one for live database files
        /// and one for backups.
        /// </summary>
        public static readonly WindowHelpers.FileFilter DB_FILE_FILTER = new WindowHelpers.FileFilter("PR3 Database File", "*.sqlite");
        public static readonly WindowHelpers.FileFilter DB_BACKUPFILE_FILTER = new WindowHelpers.FileFilter("PR3 Database Backup File", "*.backup");

        public const string DB_FILE_EXTENSION = ".sqlite";
        public const string DB_BACKUPFILE_EXTENSION = ".backup";

        /// <summary>The default database file, that the reporter program creates .. this is stored inside the application
        /// data local folder (flat installation). </summary>
        private static string PR3_DEFAULT_DATABASE_FILE
        {
            // The path is recomputed on each read from the per-user local application data folder
            // plus fixed subfolder names.
            get
            {
                var applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(applicationDataPath, "Protocol Reporter 3", "data", "ProtocolReporter3.sqlite");
            }
        }


        public DatabaseFileCommand(DatabaseFileCommandMode mode, Action<DatabaseFileCommand> callback = null, Action<string> callbackOnError = null) 
        {
            Mode = mode;
            Callback = callback;
            CallbackOnError = callbackOnError;
        }

        public DatabaseFileCommandMode Mode { get; private set; }
        public string RestoringFilePath { get; private set; }
        /// <summary>
        /// Holds the path that the last successful New, Open or RestoreFrom switched to; callbacks
        /// read it from the command passed to them. Backup does not set it.
        /// </summary>
        public string ChangedFilePath { get; private set; }
        public Action<DatabaseFileCommand> Callback { get; private set; }

        public Action<string> CallbackOnError { get; private set; }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            switch (Mode)
            {
                case DatabaseFileCommandMode.CreateAndSwitch:
                    New();
                    break;
                case DatabaseFileCommandMode.Switch:
                    // Switch returns instead of breaking; both leave the method, since nothing
                    // follows the switch.
                    Open();
                    return;
                case DatabaseFileCommandMode.Backup:
                    Backup();
                    break;
                case DatabaseFileCommandMode.Restore:
                    Restore();
                    break;
            }
        }

        private void New()
        {
            var dbLocation = SettingsManager.Current.DatabaseSettings.DatabaseLocation;
            var savePath = dbLocation;
            // The dialog opens in the folder of the current database, and the current full path is
            // kept in savePath for the comparison below.
            var newFile = WindowHelpers.ShowSaveFileSelector(Path.GetDirectoryName(dbLocation),
                                                        new[] { DB_FILE_FILTER}, 
                                                        DB_FILE_EXTENSION,
                                                        title: "Choose a filename to save under");
            if (newFile == null) return;

            ChangedFilePath = newFile;

            // The setting is assigned only when a different path was chosen, but the callback runs
            // either way. This method assigns the location without calling SaveChanges, unlike
            // RestoreFrom.
            if (ChangedFilePath != savePath)
            {
                SettingsManager.Current.DatabaseSettings.DatabaseLocation
                    = ChangedFilePath;
            }

            if (Callback != null)
                Callback(this);
        }

        private void Open()
        {
            var dbLocation = SettingsManager.Current.DatabaseSettings.DatabaseLocation;
            var openedFile = WindowHelpers.ShowOpenFileSelector(Path.GetDirectoryName(dbLocation), new[] { DB_FILE_FILTER }, DB_FILE_EXTENSION, true,
                                                                title: "Choose a database file");
            if (openedFile == null) return;

            ChangedFilePath = openedFile;
            // Same comparison as in New: the location changes only for a different file, and the
            // callback still runs when the same file is picked.
            if (ChangedFilePath != dbLocation)
            {
                SettingsManager.Current.DatabaseSettings.DatabaseLocation
                    = ChangedFilePath;
            }

            if (Callback != null)
                Callback(this);
        }

        private void Backup()
        {
            var dbPath = SettingsManager.Current.DatabaseSettings.DatabaseLocation;
            var fileDirPath = Path.GetDirectoryName(dbPath);
            // The backup dialog proposes the database name without its extension. For example,
            // ProtocolReporter3.sqlite gives ProtocolReporter3, and the dialog adds the .backup
            // extension.
            var fileName = Path.GetFileNameWithoutExtension(dbPath);
            var targetFile = WindowHelpers.ShowSaveFileSelector(fileDirPath, new[] { DB_BACKUPFILE_FILTER }, DB_BACKUPFILE_EXTENSION,
                                                                fileName,
                                                                "Choose a database backup filename to save under");
            if (targetFile == null) return ;

            // If the database file does not exist, nothing is copied and neither callback runs.
            if (File.Exists(dbPath))
            {
                try
                {
                    // Overwrite is true, so an existing file at the chosen backup path is
                    // replaced.
                    File.Copy(dbPath, targetFile, true);
                    if (Callback != null)
                        Callback(this);
                }
                catch (Exception e)
                {
                    if (CallbackOnError != null)
                        CallbackOnError(e.Message);
                }
            }
        }
        
        private void Restore() 
        {
            var dbLocation = SettingsManager.Current.DatabaseSettings.DatabaseLocation;
            var fileDirPath = Path.GetDirectoryName(dbLocation);
            var backupFile = WindowHelpers.ShowOpenFileSelector(fileDirPath, new[] { DB_BACKUPFILE_FILTER }, DB_BACKUPFILE_EXTENSION, true,
                                                                title: "Choose a database backup file");
            if (backupFile == null) return;

            RestoreFrom(backupFile);
        }

        /// <summary>
        /// Copies the backup over the database and saves the settings with the location marked as changed, so the
        /// next start reconnects and rebuilds the search index. The callback (the restart) runs only after a
        /// successful copy.
        /// </summary>
        public void RestoreFrom(string backupFile)
        {
            var dbLocation = SettingsManager.Current.DatabaseSettings.DatabaseLocation;
            // A missing backup file makes this return silently, without calling either callback.
            if (!File.Exists(backupFile)) return;
            try
            {
                // free up connectin pools with sqlite database files
                if (SearchManager.IsInitialized)
                    SearchManager.Current.Dispose();
                // These disposals happen before the copy. If the copy then fails, the repository
                // and search index are already disposed when CallbackOnError runs.
                if (DataRepository.IsInitialized)
                    DataRepository.Current.Dispose();
                // now copy database to destination file
                File.Copy(backupFile, dbLocation, true);
            }
            catch (Exception e)
            {
                if (CallbackOnError != null)
                    CallbackOnError(e.Message);
                // Returning here leaves the settings untouched, so a failed copy never marks the
                // location as changed.
                return;
            }

            ChangedFilePath = dbLocation;
            // dbLocation was read from this same setting, so the path itself stays the same;
            // ChangedFilePath is set so the callback sees the restored file.
            SettingsManager.Current.DatabaseSettings.DatabaseLocation = ChangedFilePath;
            SettingsManager.Current.DatabaseSettings.DatabaseLocationChanged = true;   // force reconnection
            // Saving before Callback runs means the changed flag is already persisted when the
            // callback executes.
            SettingsManager.Current.SaveChanges();

            if (Callback != null)
                Callback(this);
        }
    }
}
