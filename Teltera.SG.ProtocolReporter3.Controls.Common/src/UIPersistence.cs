/*
 * Keeps a process-wide dictionary of UI choices under prefixed keys, guarded by one lock, and
 * after each change writes the whole dictionary through the settings provider. Initialize has to
 * run before anything is saved; until then values live only in memory and Save does nothing. Each
 * key joins a prefix to the caller's id, so both kinds of choice share one store without clashing.
 */
using System.Collections.Generic;
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Common.Settings;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Remembers UI choices (last selected tab per item, "don't show again" answers) in a file
    /// of the application data folder.
    /// </summary>
    public static class UIPersistence
    {
        private const string FILENAME = "PR3UIPersistence.json";
        private const string LAST_SELECTED_TAB = "LastSelectedTab_";
        private const string DONT_SHOW_AGAIN = "DontShowAgain_";

        private static readonly object _lock = new object();
        private static ISettingsProvider _provider;
        private static IDictionary<string, object> _values = new Dictionary<string, object>();

        public static void Initialize(string folder)
        {
            lock (_lock)
            {
                var filename = Path.Combine(folder, FILENAME);
                _provider = SettingsFileProvider.CreateOrLoadFile(filename);
                // Any values set before this call are replaced. A missing file or a null result
                // from the provider gives an empty store.
                _values = (File.Exists(filename) ? _provider.GetSettings() : null) ?? new Dictionary<string, object>();
            }
        }

        public static string GetLastSelectedTab(string id)
        {
            lock (_lock)
            {
                object value;
                // A stored value that is not a string reads as null, the same as an absent key.
                return _values.TryGetValue(LAST_SELECTED_TAB + id, out value) ? value as string : null;
            }
        }

        /// <summary>
        /// Stores the tab last selected for the item; null forgets it.
        /// </summary>
        public static void SaveLastSelectedTab(string id, string tab)
        {
            SetValue(LAST_SELECTED_TAB + id, tab);
        }

        public static void MarkDontShowAgain(string key)
        {
            SetValue(DONT_SHOW_AGAIN + key, true);
        }

        /// <summary>
        /// Forgets every stored choice.
        /// </summary>
        public static void Reset()
        {
            lock (_lock)
            {
                _values.Clear();
                Save();
            }
        }

        private static void SetValue(string key, object value)
        {
            lock (_lock)
            {
                if (value == null)
                {
                    // Removing a key that is not there changes nothing, so the file is not
                    // rewritten.
                    if (!_values.Remove(key))
                        return;
                }
                else
                {
                    _values[key] = value;
                }
                Save();
            }
        }

        private static void Save()
        {
            // Its callers run it under the lock. With no provider, because Initialize has not run,
            // the change stays in memory only.
            if (_provider != null)
                _provider.SaveSettings(_values);
        }
    }
}
