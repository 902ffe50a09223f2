using System.Collections.Generic;
using System.Linq;
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Newtonsoft.Json;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Settings
{
    /// <summary>
    /// Settings related to the lookup values.
    /// </summary>
    public class LookupFileSettings : ISettingsSection
    {
        /// <summary>
        /// The agency key
        /// </summary>
        private const string AGENCY_KEY = "LookupFile_Agency";
        /// <summary>
        /// The state key
        /// </summary>
        private const string STATE_KEY = "LookupFile_State";
        /// <summary>
        /// The contributor key
        /// </summary>
        private const string CONTRIBUTOR_KEY = "LookupFile_Contributor";
        /// <summary>
        /// The export filename key
        /// </summary>
        private const string EXPORT_FILENAME_KEY = "LookupExport_Filename";
        /// <summary>
        /// The export author key
        /// </summary>
        private const string EXPORT_AUTHOR_KEY = "LookupExport_Author";

        /// <summary>
        /// Instantiates a new LookupFileSettings with the given app settings.
        /// </summary>
        /// <param name="appSettings">The app settings.</param>
        public LookupFileSettings(IDictionary<string, object> appSettings)
            : base(appSettings)
        {
            SectionName = "Lookup Files";
        }

        /// <summary>
        /// Sets the default lookup files.
        /// </summary>
        /// <param name="sourceDirectory">The data source directory.</param>
        /// <returns><c>true</c> if the default lookup files were set, <c>false</c> otherwise</returns>
        public bool SetDefaultLookupFiles(string sourceDirectory)
        {
            if (string.IsNullOrWhiteSpace(AgencyFile) && string.IsNullOrWhiteSpace(StateFile) && string.IsNullOrWhiteSpace(ContributorFile))
            {
                LoggingWrapper.Debug("Default lookup values not found. Loading from DefaultLookups.json");
                string file = Path.Combine(sourceDirectory, "DefaultLookups.json");
                if (!File.Exists(file))
                {
                    LoggingWrapper.Warn("Trying to load default lookup values, but could not find {0}", file);
                    return false;
                }

                try
                {
                    DefaultLookupJson jsonDefaults = JsonConvert.DeserializeObject<DefaultLookupJson>(File.ReadAllText(file));
                    if (!string.IsNullOrWhiteSpace(jsonDefaults.Agency))
                    {
                        LoggingWrapper.Debug("Setting Agency lookup file to {0}", jsonDefaults.Agency);
                        AgencyFile = jsonDefaults.Agency;
                    }
                    if (!string.IsNullOrWhiteSpace(jsonDefaults.State))
                    {
                        LoggingWrapper.Debug("Setting State lookup file to {0}", jsonDefaults.State);
                        StateFile = jsonDefaults.State;
                    }
                    if (!string.IsNullOrWhiteSpace(jsonDefaults.Contributor))
                    {
                        LoggingWrapper.Debug("Setting Contributor lookup file to {0}", jsonDefaults.Contributor);
                        ContributorFile = jsonDefaults.Contributor;
                    }
                }
                catch (JsonException je)
                {
                    LoggingWrapper.Error("Failed deserializing default lookups", je);
                    return false;
                }
                catch (IOException ioe)
                {
                    LoggingWrapper.Error("Failed deserializing default lookups", ioe);
                    return false;
                }

            }
            else
            {
                LoggingWrapper.Debug("Lookup Files Settings: Agency = {0}, State = {1}, Contributor = {2}", AgencyFile, StateFile, ContributorFile);
            }
            return true;
        }

        /// <summary>
        /// Clears section's settings to factory defaults.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ClearKey(EXPORT_FILENAME_KEY, string.Empty);
            ClearKey(EXPORT_AUTHOR_KEY, string.Empty);
        }

        /// <summary>
        /// Gets the default values for each section setting.
        /// </summary>
        /// <returns>A dictionary of default values for each key used by this section.</returns>
        public override IDictionary<string, object> GetDefaultValues()
        {
            return new Dictionary<string, object>() {
                { AGENCY_KEY, string.Empty },
                { STATE_KEY, string.Empty },
                { CONTRIBUTOR_KEY, string.Empty },
                { EXPORT_FILENAME_KEY, string.Empty },
                { EXPORT_AUTHOR_KEY, string.Empty }
            };
        }

        /// <summary>
        /// Gets a file name value from the settings dictionary.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The file name value for the given key.</returns>
        private string GetFileNameValue(string key)
        {
            string filename = GetSettingsValue<string>(key);
            if(filename == null)
            {
                return string.Empty;
            }
            return filename;
        }

        /// <summary>
        /// Gets or sets the agency file.
        /// </summary>
        /// <value>
        /// The agency file name.
        /// </value>
        public string AgencyFile
        {
            get
            {
                return GetFileNameValue(AGENCY_KEY);
            }
            set
            {
                appSettings[AGENCY_KEY] = value;
            }
        }

        /// <summary>
        /// Gets or sets the state file.
        /// </summary>
        /// <value>
        /// The state file name
        /// </value>
        public string StateFile
        {
            get
            {
                return GetFileNameValue(STATE_KEY);
            }
            set
            {
                appSettings[STATE_KEY] = value;
            }
        }

        /// <summary>
        /// Gets or sets the contributor file.
        /// </summary>
        /// <value>
        /// The contributor file name.
        /// </value>
        public string ContributorFile
        {
            get
            {
                return GetFileNameValue(CONTRIBUTOR_KEY);
            }
            set
            {
                appSettings[CONTRIBUTOR_KEY] = value;
            }
        }

        /// <summary>
        /// Gets or sets the last filename that lookup filters were exported to.
        /// </summary>
        /// <value>
        /// A filename and path for the export file.
        /// </value>
        public string ExportFilename {
            get
            {
                return GetFileNameValue(EXPORT_FILENAME_KEY);
            }
            set
            {
                appSettings[EXPORT_FILENAME_KEY] = value;
            }
        }

        /// <summary>
        /// Gets or sets the last author user to export lookup filters.
        /// </summary>
        /// <value>
        /// The export author.
        /// </value>
        public string ExportAuthor
        {
            get { return GetSettingsValue<string>(EXPORT_AUTHOR_KEY); }
            set
            {
                appSettings[EXPORT_AUTHOR_KEY] = value;
            }
        }
    }
}
