/*
 * Locates, installs, upgrades and loads lookup files for the application through a process-wide
 * instance set by Initialize and read through Current. Load runs the start-up path: it compares
 * the user's lookups folder under the app data path with the bundled lookups folder beside the
 * executing assembly. It copies bundled *.pr3l files into a new folder, or replaces older
 * installed copies by header release date. If the settings manager accepts the bundled path, it
 * saves settings and loads the agency, state and contributor files named in settings. It then
 * loads the internal lookup file if present. Reading goes through ReadFile, which returns null and
 * logs a warning when a file cannot be read or deserialized.
 */
using System;
using System.IO;
using System.Reflection;

using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
    public class LookupLoader
    {
        private static readonly System.Text.Encoding FileEncoding = System.Text.Encoding.UTF8;

        /// <summary>
        /// These public flags are written by Load and LoadAllFiles to report which configured
        /// lookup files were found in settings ("Installed") and which were read and handed to the
        /// lookup manager ("Loaded").
        /// </summary>
        public bool WasInternalFileLoaded;
        public bool WasAgencyFileLoaded;
        public bool WasAgencyFileInstalled;
        public bool WasStateFileLoaded;
        public bool WasStateFileInstalled;
        public bool WasContributorFileLoaded;
        public bool WasContributorFileInstalled;

        private static LookupLoader _current;
        /// <summary>
        /// Throws InvalidOperationException until one of the Initialize overloads has run.
        /// </summary>
        public static LookupLoader Current
        {
            get
            {
                if (_current == null)
                    throw new InvalidOperationException("Call LookupLoader.Initialize before calling Current.");
                return _current;
            }
        }
        public static bool IsInitialized
        {
            get { return _current != null; }
        }
        /// <summary>
        /// Replaces any existing instance; the one-argument overload takes LookupManager.Current
        /// and SettingsManager.Current, so those must be ready before this call.
        /// </summary>
        public static void Initialize(string appDataPath)
        {
            _current = new LookupLoader(appDataPath);
        }
        public static void Initialize(string appDataPath, LookupManager lookupManager, SettingsManager settingsManager)
        {
            _current = new LookupLoader(appDataPath, lookupManager, settingsManager);
        }

        public const string INTERNAL_LOOKUP_FILENAME = "PR3-Internal-Lookup.internal";
        private const string INTERNAL_BACKUP_EXTENSION = ".bak";
        public const string LOOKUPS_DIRECTORY = "lookups";
        private const string LOOKUPS_PATTERN = "*.pr3l";
        public const string LOOKUP_EXTENSION = ".pr3l";
        /// <summary>
        /// Static rather than const, in the "description|pattern" form used by file dialog filters.
        /// </summary>
        public static string LOOKUP_FILTER = "PR3 Lookup File (*.pr3l)|*.pr3l";

        private string _lookupDataPath;
        public string LookupDataPath
        {
            get { return _lookupDataPath; }
        }

        private LookupManager _lookupManager;
        private SettingsManager _settingsManager;
        private ILookupSerializer _serializer;

        public LookupLoader(string appDataPath)
        {
            // The user lookup folder is the app data path plus "lookups"; every relative file name
            // in settings is resolved against it.
            _lookupDataPath = Path.Combine(appDataPath, LOOKUPS_DIRECTORY);
            _lookupManager = LookupManager.Current;
            _settingsManager = SettingsManager.Current;
            _serializer = new JsonLookupSerializer();
        }

        private LookupLoader(string appDataPath, LookupManager lookupManager, SettingsManager settingsManager)
        {
            _lookupDataPath = Path.Combine(appDataPath, LOOKUPS_DIRECTORY);
            _lookupManager = lookupManager;
            _settingsManager = settingsManager;
            _serializer = new JsonLookupSerializer();
        }

        public void Load()
        {
            LoggingWrapper.Debug("Initializing lookup manager for path {0}", _lookupDataPath);

            // Get location of bundled lookup files
            string executingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Bundled files are looked up in a "lookups" folder beside the assembly that contains
            // this code.
            string defaultPath = Path.Combine(executingDirectory, LOOKUPS_DIRECTORY);

            // Set to true only when there are lookup files to work with, either bundled files or,
            // if no bundled folder exists, files already in the user folder; settings are updated
            // and files loaded only in that case.
            bool defaultWasInstalled = false;
            if (Directory.Exists(_lookupDataPath))
            {
                // With an existing user folder, bundled files only upgrade copies that are already
                // installed; new bundled files are not added here.
                if (Directory.Exists(defaultPath))
                {
                    string[] files = Directory.GetFiles(defaultPath, LOOKUPS_PATTERN);
                    if (files.Length > 0)
                    {
                        defaultWasInstalled = true;
                        UpgradeLookupFiles(files);
                    }
                }
                else
                {
                    string[] files = Directory.GetFiles(_lookupDataPath, LOOKUPS_PATTERN);
                    if (files.Length > 0)
                    {
                        defaultWasInstalled = true;
                    }
                }
            }
            else
            {
                LoggingWrapper.Debug("Path not found. Trying to create.");
                // If the folder cannot be created, no files are copied and defaultWasInstalled
                // stays false, so nothing but the internal file is loaded.
                if (CreateLookupFilesDirectory(_lookupDataPath))
                {
                    if (Directory.Exists(defaultPath))
                    {
                        string[] files = Directory.GetFiles(defaultPath, LOOKUPS_PATTERN);
                        if (files.Length > 0)
                        {
                            defaultWasInstalled = true;
                            CreateLookupFiles(files);
                        }
                    }
                }
            }

            // The configured files are loaded only when SetDefaultLookupFiles returns true;
            // otherwise the flags keep their earlier values and only the internal file below can
            // be loaded.
            if (defaultWasInstalled && _settingsManager.LookupFileSettings.SetDefaultLookupFiles(defaultPath))
            {
                _settingsManager.SaveChanges();
                LoadAllFiles();
            }

            // Runs on every Load, whatever happened above; exceptions from copying its backup are
            // not caught here.
            if (IsInternalLookupFileExist())
                WasInternalFileLoaded = LoadInternalData();
        }

        /// <summary>
        /// Returns false and logs a warning for the four caught exception types; any other
        /// exception propagates to Load.
        /// </summary>
        private bool CreateLookupFilesDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (UnauthorizedAccessException ex)
            {
                LoggingWrapper.Warn(string.Format(
                    "Could not create missing lookup directory {0}", path), ex);
            }
            catch (ArgumentException ex)
            {
                LoggingWrapper.Warn(string.Format(
                    "Could not create missing lookup directory {0}", path), ex);
            }
            catch (NotSupportedException ex)
            {
                LoggingWrapper.Warn(string.Format(
                    "Could not create missing lookup directory {0}", path), ex);
            }
            catch (IOException ex)
            {
                LoggingWrapper.Warn(string.Format(
                    "Could not create missing lookup directory {0}", path), ex);
            }
            return false;
        }

        private void CreateLookupFiles(string[] files)
        {
            // Each bundled file is copied with overwrite on, so an existing file of the same name
            // is replaced; a failed copy is logged and the loop moves on to the next file.
            foreach (string file in files)
            {
                var filename = Path.GetFileName(file);
                if (filename == "DefaultLookups.json") continue; // Copy *.pr3l ONLY
                var destFilename = Path.Combine(_lookupDataPath, filename);
                try
                {
                    File.Copy(file, destFilename, true);
                }
                catch (UnauthorizedAccessException ex)
                {
                    LoggingWrapper.Warn(string.Format("Could not copy '{0}' to '{1}'", file, destFilename), ex);
                }
                catch (ArgumentException ex)
                {
                    LoggingWrapper.Warn(string.Format("Could not copy '{0}' to '{1}'", file, destFilename), ex);
                }
                catch (IOException ex)
                {
                    LoggingWrapper.Warn(string.Format("Could not copy '{0}' to '{1}'", file, destFilename), ex);
                }
                catch (NotSupportedException ex)
                {
                    LoggingWrapper.Warn(string.Format("Could not copy '{0}' to '{1}'", file, destFilename), ex);
                }
            }
        }

        private void UpgradeLookupFiles(string[] files)
        {
            foreach (string file in files)
            {
                var filename = Path.GetFileName(file);
                if (filename == "DefaultLookups.json") continue; // Upgrade *.pr3l ONLY
                if (!File.Exists(file)) continue;
                var destFilename = Path.Combine(_lookupDataPath, filename);
                if (!File.Exists(destFilename)) continue;
                var inputlf = ReadFile(file);
                var outputlf = ReadFile(destFilename);
                // A missing header or release date counts as DateTime.MinValue for the bundled
                // file but MinValue plus one day for the installed file. An undated bundled file
                // therefore never wins, an undated installed file is replaced by any dated bundled
                // file, and equal dates leave the installed file alone.
                var input = inputlf != null && inputlf.Header != null && inputlf.Header.ReleaseDate.HasValue ? inputlf.Header.ReleaseDate.Value : DateTime.MinValue;
                var output = outputlf != null && outputlf.Header != null && outputlf.Header.ReleaseDate.HasValue ? outputlf.Header.ReleaseDate.Value : DateTime.MinValue.AddDays(1);
                if (input > output)
                    OverwriteLookupFile(file, destFilename);
            }
        }

        private void OverwriteLookupFile(string file, string destFilename)
        {
            try
            {
                // The backup to "<name>.previous" is made first; if it throws, the overwrite below
                // is skipped and the installed file stays as it was.
                File.Copy(destFilename, destFilename + ".previous", true);
                File.Copy(file, destFilename, true);
            }
            catch (UnauthorizedAccessException ex)
            {
                LoggingWrapper.Warn(string.Format("Could not test for upgrade '{0}' to '{1}'", file, destFilename), ex);
            }
            catch (ArgumentException ex)
            {
                LoggingWrapper.Warn(string.Format("Could not test for upgrade '{0}' to '{1}'", file, destFilename), ex);
            }
            catch (IOException ex)
            {
                LoggingWrapper.Warn(string.Format("Could not test for upgrade '{0}' to '{1}'", file, destFilename), ex);
            }
            catch (NotSupportedException ex)
            {
                LoggingWrapper.Warn(String.Format("Could not test for upgrade '{0}' to '{1}'", file, destFilename), ex);
            }

        }

        /// <summary>
        /// Clears and rebuilds the manager's lookup data, then reloads only the three configured
        /// files; the internal file is not reloaded by this method.
        /// </summary>
        public void Reload()
        {
            _lookupManager.LookupFileData.Clear();
            _lookupManager.Rebuild();
            LoadAllFiles();
        }

        private void LoadAllFiles()
        {
            // A file counts as installed when its setting is non-blank. The Loaded flags are
            // assigned only for installed files, so otherwise they keep any earlier value.
            WasAgencyFileInstalled = !String.IsNullOrWhiteSpace(_settingsManager.LookupFileSettings.AgencyFile);
            WasStateFileInstalled = !String.IsNullOrWhiteSpace(_settingsManager.LookupFileSettings.StateFile);
            WasContributorFileInstalled = !String.IsNullOrWhiteSpace(_settingsManager.LookupFileSettings.ContributorFile);

            if (WasAgencyFileInstalled)
                WasAgencyFileLoaded = LoadFile(_settingsManager.LookupFileSettings.AgencyFile, 0);

            if (WasStateFileInstalled)
                WasStateFileLoaded = LoadFile(_settingsManager.LookupFileSettings.StateFile, 0);

            if (WasContributorFileInstalled)
                WasContributorFileLoaded = LoadFile(_settingsManager.LookupFileSettings.ContributorFile, 0);
        }

        /// <summary>
        /// Resolves to "PR3-Internal-Lookup.internal.bak" inside the user lookup folder.
        /// </summary>
        public string InternalLookupDataBackupPath { get { return Path.Combine(_lookupDataPath, INTERNAL_LOOKUP_FILENAME + INTERNAL_BACKUP_EXTENSION); } }

        public bool IsInternalLookupFileExist()
        {
            var filePath = Path.Combine(_lookupDataPath, INTERNAL_LOOKUP_FILENAME);
            return File.Exists(filePath);
        }

        private bool LoadInternalData()
        {
            var filePath = Path.Combine(_lookupDataPath, INTERNAL_LOOKUP_FILENAME);
            var lookupFile = ReadFile(filePath);
            if (lookupFile == null) return false;
            // ReadFile set Filename to the file's name; it is cleared before the data is passed to
            // the manager's internal-data path.
            lookupFile.Filename = null;
            _lookupManager.LoadInternalData(lookupFile);
            // The backup is written only after a successful read and load, overwriting any earlier
            // backup; copy failures are not caught here.
            File.Copy(filePath, InternalLookupDataBackupPath, true);
            return true;
        }

        private bool LoadFile(string filename, int priority)
        {
            // Path.Combine returns the second argument unchanged when it is an absolute path, so
            // settings may name files outside the lookup folder.
            var filePath = Path.Combine(_lookupDataPath, filename);
            if (!File.Exists(filePath)) return false;
            LookupFile lookupFile = ReadFile(filePath);
            if (lookupFile != null)
            {
                // The priority is decremented before the call, so the 0 passed by LoadAllFiles
                // reaches LoadLookupFile as -1.
                _lookupManager.LoadLookupFile(lookupFile, --priority);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the file cannot be read or does not deserialize to a LookupFile; each
        /// failure is logged, so callers only need to check for null.
        /// </summary>
        public LookupFile ReadFile(string file)
        {
            string json = null;
            LookupFile lookupFile = null;
            if (TryReadFile(file, out json))
                TryDeserializeJson(file, json, out lookupFile);

            return lookupFile;
        }

        private bool TryReadFile(string path, out string json)
        {
            bool success = false;
            json = null;
            try
            {
                // Reads the whole file with ReadAllText's default encoding detection; the five
                // caught exception types are logged and turn into a false result, and others
                // propagate.
                json = File.ReadAllText(path);
                success = true;
            }
            catch (IOException ex)
            {
                LoggingWrapper.Warn(string.Format("Could not read file {0}", path), ex);
            }
            catch (ArgumentException ex)
            {
                LoggingWrapper.Warn(string.Format("Could not read file {0}", path), ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                LoggingWrapper.Warn(string.Format("Could not read file {0}", path), ex);
            }
            catch (NotSupportedException ex)
            {
                LoggingWrapper.Warn(string.Format("Could not read file {0}", path), ex);
            }
            catch (System.Security.SecurityException ex)
            {
                LoggingWrapper.Warn(string.Format("Could not read file {0}", path), ex);
            }
            return success;
        }

        private bool TryDeserializeJson(string path, string json, out LookupFile result)
        {
            bool success = false;
            result = null;
            try
            {
                // Only JsonException is caught. After one, result is still null, so the warning
                // below is logged a second time without the exception.
                result = _serializer.Deserialize(json);
                if(result != null)
                {
                    success = true;
                    // Filename keeps only the name part of the path, without its directory.
                    result.Filename = Path.GetFileName(path);
                }
            }
            catch (JsonException ex)
            {
                LoggingWrapper.Warn(string.Format("Could not deserialize file {0} with {1}", path, _serializer.GetType().FullName), ex);
            }
            if (result == null)
                LoggingWrapper.Warn(string.Format("Could not deserialize file {0} with {1}", path, _serializer.GetType().FullName));
            return success;
        }
    }
}
