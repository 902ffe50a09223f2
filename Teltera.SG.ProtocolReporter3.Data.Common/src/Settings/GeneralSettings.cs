using System;
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Settings
{
    /// <summary>
    /// Settings related to the general portions of the application.
    /// </summary>
    public class GeneralSettings : ISettingsSection
    {       
        /// <summary>
        /// The constribtor mode key
        /// </summary>
        public const string CONTRIBUTOR_MODE_KEY = "General_ContributorMode";
        /// <summary>
        /// The help hinting key
        /// </summary>
        private const string HELP_HINTING_KEY = "General_HelpHinting";
        /// <summary>
        /// The constributor username key
        /// </summary>
        public const string CONTRIBUTOR_USERNAME_KEY = "General_UserName";
        /// <summary>
        /// The default state key
        /// </summary>
        public const string DEFAULT_STATE_KEY = "General_DefaultState";
        /// <summary>
        /// The default INFCIRC key
        /// </summary>
        public const string DEFAULT_INFCIRC_KEY = "General_DefaultINFCIRC";
        /// <summary>
        /// The default eif datetime key
        /// </summary>
        public const string DEFAULT_EIF_DATE_KEY = "General_DefaultEIFDate";
        /// <summary>
        /// The default as of date key
        /// </summary>
        public const string DEFAULT_AS_OF_DATE_KEY = "General_DefaultAsOfDate";

        /// <summary>
        /// Instantiates a new GeneralSettings with the given app settings.
        /// </summary>
        /// <param name="appSettings">The app settings.</param>
        public GeneralSettings(IDictionary<string, object> appSettings)
            : base(appSettings)
        {
            SectionName = "General";
        }

        /// <summary>
        /// Clears section's settings to factory defaults.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ClearKey(CONTRIBUTOR_USERNAME_KEY, string.Empty);
            ClearKey(DEFAULT_STATE_KEY, string.Empty);
            ClearKey(DEFAULT_INFCIRC_KEY, string.Empty);
            ClearKey(DEFAULT_EIF_DATE_KEY, null);
            ClearKey(DEFAULT_AS_OF_DATE_KEY, null); 
        }

        /// <summary>
        /// Gets the default values for each section setting.
        /// </summary>
        /// <returns>A dictionary of default values for each key used by this section.</returns>
        public override IDictionary<string, object> GetDefaultValues()
        {
            return new Dictionary<string, object>() {
                { CONTRIBUTOR_MODE_KEY, false },
                { CONTRIBUTOR_USERNAME_KEY, string.Empty }
            };
        }

        /// <summary>
        /// Gets a value indicating whether app should work in contributor mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is contributor mode; otherwise, <c>false</c>.
        /// </value>
        public bool ContributorMode
        {
            get
            {
                return GetSettingsValue<bool>(CONTRIBUTOR_MODE_KEY);
            }
            set
            {
                appSettings[CONTRIBUTOR_MODE_KEY] = value;
                OnPropertyChanged("ContributorMode");
            }
        }

        /// <summary>
        /// Gets whether to show hints as to what fields should contain.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [help hinting]; otherwise, <c>false</c>.
        /// </value>
        public bool HelpHinting
        {
            get
            {
                return GetSettingsValue<bool>(HELP_HINTING_KEY);
            }
            set
            {
                appSettings[HELP_HINTING_KEY] = value;
                OnPropertyChanged("HelpHinting");
            }
        }

        /// <summary>
        /// Gets the contributor's username.
        /// </summary>
        /// <value>
        /// The username to use for a contribution.
        /// </value>
        public string ContributorUsername
        {
            get
            {
                return GetSettingsValue<string>(CONTRIBUTOR_USERNAME_KEY);
            }
            set
            {
                appSettings[CONTRIBUTOR_USERNAME_KEY] = value;
            }
        }

        public string DefaultState
        {
            get
            {
                return GetSettingsValue<string>(DEFAULT_STATE_KEY);
            }
            set
            {
                appSettings[DEFAULT_STATE_KEY] = value;
            }
        }

        public string DefaultINFCIRC
        {
            get
            {
                return GetSettingsValue<string>(DEFAULT_INFCIRC_KEY);
            }
            set
            {
                appSettings[DEFAULT_INFCIRC_KEY] = value;
            }
        }

        public DateTime? DefaultEIFDate
        {
            get
            {
                DateTime date = GetSettingsValue<DateTime>(DEFAULT_EIF_DATE_KEY);
                if (date == DateTime.MinValue)
                {
                    return null;
                }
                return date;
            }
            set
            {
                if(!value.HasValue)
                {
                    appSettings[DEFAULT_EIF_DATE_KEY] = DateTime.MinValue;
                }
                else
                {
                    appSettings[DEFAULT_EIF_DATE_KEY] = value.Value;
                }
            }
        }

        public DateTime? DefaultAsOfDate
        {
            get
            {
                DateTime date = GetSettingsValue<DateTime>(DEFAULT_AS_OF_DATE_KEY);
                if (date == DateTime.MinValue)
                {
                    return null;
                }
                return date;
            }
            set
            {
                if (!value.HasValue)
                {
                    appSettings[DEFAULT_AS_OF_DATE_KEY] = DateTime.MinValue;
                }
                else
                {
                    appSettings[DEFAULT_AS_OF_DATE_KEY] = value.Value;
                }
            }
        }

        /// <summary>
        /// Called when [settings saved].
        /// </summary>
        /// <remarks>
        /// This is used to send back up notifications of what settings were set.
        /// </remarks>
        public override void SettingsSaved()
        {
            OnPropertyChanged("ContributorMode");
            OnPropertyChanged("ContributorUsername");
            OnPropertyChanged("DefaultState");
            OnPropertyChanged("DefaultINFCIRC");
            OnPropertyChanged("HelpHinting");
            OnPropertyChanged("DefaultEIFDate");
            OnPropertyChanged("DefaultAsOfDate");
        }
    }
}
