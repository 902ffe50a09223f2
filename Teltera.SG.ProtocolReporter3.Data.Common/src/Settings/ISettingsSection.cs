using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Settings
{
    /// <summary>
    /// An interface that all settings classes should inherit from.
    /// </summary>
    /// <remarks>
    /// Instantiated with the shared dictionary of application settings, each subclass
    /// is responsible for settings in a specific section of the settings object. This makes
    /// it easier to extend if we ever need to add new setting sections.
    /// </remarks>
    public abstract class ISettingsSection : PropertyChangeBase
    {
        /// <summary>
        /// The shared app settings dictionary.
        /// </summary>
        protected IDictionary<string, object> appSettings;

        /// <summary>
        /// Instantiates a new ISettingsSection with the given app settings.
        /// </summary>
        /// <param name="appSettings">The app settings.</param>
        public ISettingsSection(IDictionary<string, object> appSettings)
        {
            this.appSettings = appSettings;
        }

        /// <summary>
        /// Gets the section name.
        /// </summary>
        /// <value>
        /// The name of the section.
        /// </value>
        public string SectionName { get; set; }

        /// <summary>
        /// Gets the default values for each section setting.
        /// </summary>
        /// <returns>A dictionary of default values for each key used by this section.</returns>
        public abstract IDictionary<string, object> GetDefaultValues();

        /// <summary>
        /// Gets a typed settings value from the dictionary of application settings.
        /// </summary>
        /// <typeparam name="T">The type of the setting expected.</typeparam>
        /// <param name="key">The key for the settings value.</param>
        /// <returns>The application settings.</returns>
        protected T GetSettingsValue<T>(string key)
        {
            try
            {
                return (T)appSettings[key];
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Clears section's settings to factory defaults.
        /// </summary>
        public virtual void Reset()
        {

        }

        /// <summary>
        /// Called when [settings saved].
        /// </summary>
        /// <remarks>This provides a chance to emit any post-update notification events.</remarks>
        public virtual void SettingsSaved()
        { }

        public void ClearKey(string key, object defaultValue = null)
        {
            if (appSettings.ContainsKey(key))
            {
                if (defaultValue == null)
                {
                    appSettings.Remove(key);
                }
                else
                {
                    appSettings[key] = defaultValue;
                }
            }
        }
    }
}
