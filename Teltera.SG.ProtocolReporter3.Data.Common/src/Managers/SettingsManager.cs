/*
 * Keeps application settings in one shared key/value dictionary that all four settings sections
 * wrap, behind a process-wide singleton. On construction it copies stored values from the
 * provider, fills missing keys from each section's defaults, and snapshots the result as a backup.
 * Edits go directly into the shared dictionary. SaveChanges writes them through the provider,
 * refreshes the backup and notifies each section, while CancelChanges restores the backup.
 * Initialize must run before Current is read.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Settings;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Managers
{
    public class SettingsManager
    {

        #region Singleton
        private static SettingsManager _current;
        private ISettingsProvider provider;
        private const string HAS_SET_INITIAL_SETTINGS = "HasSetInitialSettings";

        public static bool IsInitialized
        {
            get { return _current != null; }
        }

        public static void Initialize(string path)
        {
            _current = new SettingsManager(SettingsFileProvider.CreateOrLoadInternal(path));
        }

        public static void Initialize(ISettingsProvider provider)
        {
            _current = new SettingsManager(provider);
        }

        public static SettingsManager Current
        {
            get
            {
                if (_current==null)
                    throw new InvalidOperationException("Call SettingsManager.Initialize before calling Current.");
                return _current;
            }
        }

        #endregion

        #region Main

        /// <summary>
        /// This dictionary is the live store handed to every section, so section edits land here.
        /// </summary>
        private IDictionary<string, object> _appSettings = new Dictionary<string, object>();
        /// <summary>
        /// Holds the last loaded or saved state for CancelChanges.
        /// </summary>
        private IDictionary<string, object> backup = new Dictionary<string, object>();
        public SettingsManager( ISettingsProvider provider)
        {
            this.provider = provider;
            // The sections are created before InitializeSettings because LoadDefaults reads their
            // default values.
            this.GeneralSettings = new GeneralSettings(_appSettings);
            this.DatabaseSettings = new DatabaseSettings(_appSettings);
            this.DataTemplateSettings = new DataTemplateSettings(_appSettings);
            this.LookupFileSettings = new LookupFileSettings(_appSettings);

            InitializeSettings();
        }

        private void InitializeSettings()
        {
            // Load datafile    
            IDictionary<string, object> data = null;
            // A null provider, or a provider that returns null, leaves only the defaults in the
            // store.
            if (provider!=null)
                data = provider.GetSettings();

            // Copy them to dictionary
            if (data != null)
            {       
                foreach (string key in data.Keys)
                {
                    _appSettings[key] = data[key];
                }
            }

            // Defaults run after the stored values and only fill keys that are still absent. A key
            // the provider supplied keeps its stored value.
            LoadDefaults();

            // Save settings to backup
            CopySettings(_appSettings, backup);
        }

        private void LoadDefaults()
        {
            // Load default values
            foreach (ISettingsSection section in new ISettingsSection[] { GeneralSettings,DatabaseSettings,DataTemplateSettings, LookupFileSettings  })
            {
                var defaults = section.GetDefaultValues();
                if (defaults != null)
                {
                    foreach (string key in defaults.Keys)
                    {
                        if (!_appSettings.ContainsKey(key))
                            _appSettings[key] = defaults[key];
                    }
                }

            }
        }

        private void CopySettings(IDictionary<string, object> fromData, IDictionary<string, object> toData)
        {
            // Clearing first makes keys absent from the source disappear instead of surviving from
            // an earlier state.
            toData.Clear();
            foreach (var pair in fromData)
                toData[pair.Key] = pair.Value;
        }

        private void SaveSettings()
        {
            if (provider!=null)
                provider.SaveSettings(_appSettings);
            
            // Save settings as backup
            CopySettings(_appSettings, backup);
        }

        public ISettingsSection[] GetAllSettingsSections()
        {
            return new ISettingsSection[] { GeneralSettings,DatabaseSettings, DataTemplateSettings, LookupFileSettings };
        }

        #endregion

        #region Handling changes

        public void CancelChanges()
        {
            // Restore backup
            CopySettings(backup, _appSettings);
        }

        public void SaveChanges()
        {
            // Sections are notified only after the provider save and the backup refresh.
            SaveSettings();
            // Callback
            foreach (var s in GetAllSettingsSections())
                s.SettingsSaved();
        }


        public void ResetToDefault()
        {
            // Every key is dropped, including the initial-settings flag unless a section default
            // supplies it. The backup is left untouched, so CancelChanges can still restore the
            // earlier values, and nothing is persisted until SaveChanges.
            _appSettings.Clear();
            LoadDefaults();
        }

        #endregion
        
        #region Section definitions

        public void Reset()
        {
            foreach (var s in new ISettingsSection[] { GeneralSettings, DatabaseSettings, DataTemplateSettings, LookupFileSettings })
            {
                if (s != null)
                {
                    s.Reset();
                }
            }
        }


        public GeneralSettings GeneralSettings { get; private set; }
        
        public DatabaseSettings DatabaseSettings { get; private set; }

        public DataTemplateSettings DataTemplateSettings { get; private set; }
		
        public LookupFileSettings LookupFileSettings { get; private set; }
        
        #endregion


        public bool HasSetInitialSettings
        {
            get
            {
                // A missing key, or a non-null value of another type, reads as false.
                try
                {
                    return (bool)_appSettings[HAS_SET_INITIAL_SETTINGS];
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
                catch (InvalidCastException)
                {
                    return false;
                }
            }

            set
            {
                // The setter changes memory only; SaveChanges persists it.
                _appSettings[HAS_SET_INITIAL_SETTINGS] = value;
            }
        }
    }
}
