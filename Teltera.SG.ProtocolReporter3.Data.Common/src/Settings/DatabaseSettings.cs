using System;
using System.Collections.Generic;
using System.IO;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Settings
{
    /// <summary>
    /// Database settings.
    /// </summary>
    public class DatabaseSettings : ISettingsSection
    {
        private const string DEFAULT_DB_LOCATION = "%LOCALAPPDATA%\\Protocol Reporter 3\\data\\ProtocolReporter3.sqlite";
        private const string DATABASE_LOCATION_KEY = "Database_Location";
        private const string DATABASE_LOCATIONCHANGED_KEY = "Database_LocationChanged";

        /// <summary>
        /// Instantiates a new DatabaseSettings with the given app settings.
        /// </summary>
        /// <param name="appSettings">The app settings.</param>
        public DatabaseSettings(IDictionary<string, object> appSettings)
            : base(appSettings)
        {
            SectionName = "Database";
        }

        /// <summary>
        /// Safely converts a potentially relative path into its absolute version.
        /// </summary>
        /// <param name="path">The path to make absolute.</param>
        /// <returns>The absolute version of the path.</returns>
        private static string ToAbsolute(string path)
        {
            string absolute = path;
            if (path.ToLower().StartsWith("%localappdata%"))
            {
                absolute = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), path.Substring("%localappdata%".Length + 1));
            }
            absolute = Path.GetFullPath(absolute);
            return absolute;
        }

        /// <summary>
        /// Gets the default values for each section setting.
        /// </summary>
        /// <returns>A dictionary of default values for each key used by this section.</returns>
        public override IDictionary<string, object> GetDefaultValues()
        {
            return new Dictionary<string, object>()
            {
                { DATABASE_LOCATION_KEY, ToAbsolute(DEFAULT_DB_LOCATION) },
                { DATABASE_LOCATIONCHANGED_KEY, false }
            };
        }

        /// <summary>
        /// Gets the location of the sqlite database file.
        /// </summary>
        /// <value>
        /// A file system path reference.
        /// </value>
        public string DatabaseLocation
        {
            get { return ToAbsolute(GetSettingsValue<string>(DATABASE_LOCATION_KEY)); }
            set
            {
                if (ToAbsolute(appSettings[DATABASE_LOCATION_KEY] as string) != value) //If this is a change...
                {
                    DatabaseLocationChanged = true; //Inform the app to reset its lookups on next load.
                }

                appSettings[DATABASE_LOCATION_KEY] = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [database location changed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [database location changed]; otherwise, <c>false</c>.
        /// </value>
        public bool DatabaseLocationChanged
        {
            get { return GetSettingsValue<bool>(DATABASE_LOCATIONCHANGED_KEY); }
            set { appSettings[DATABASE_LOCATIONCHANGED_KEY] = value; }
        }
    }
}
