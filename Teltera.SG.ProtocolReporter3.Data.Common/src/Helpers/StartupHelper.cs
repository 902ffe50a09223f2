using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Settings;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    /// <summary>
    /// Provides support for setting up the data layer in various usage scenarios
    /// </summary>
    /// <remarks>
    /// Each application that uses this data layer will need to make sure that this class gets used at startup, or that it handles the individual steps itself.
    /// </remarks>
    public static class StartupHelper
    {
        /// <summary>
        /// Performs a full application startup, initializing plugins managers, etc, and parsing and loading all lookup tables, etc.
        /// </summary>
        /// <param name="settings">The settings source/provider for this startup.</param>
        /// <param name="pluginPath">The directory to scan for plugins. See PluginManager for more info on how the path is used and what is searched for.</param>
        /// <param name="appDataPath">The directory in which to check for Lookup tables, that are located in subdirectories corresponding to lookup table names.</param>
        /// <param name="defaultTemplateCode">If and where no plugin is specified for an requested template code or code area, one can be specified here for instances where the application / user context knows what use a particular piece of data is, where we dont' need a specific plugin, but need an arbitrary one. If left null, no default is provided and if no support is available for the specified template code, code area, or plugin, an error will occur.</param>
        public static void MinimalStartup(ISettingsProvider settings, string pluginPath, string appDataPath, string defaultTemplateCode)
        {
            SettingsManager.Initialize(settings);

            PluginManager.Initialize(pluginPath, defaultTemplateCode);

            LookupManager.Initialize();

            foreach (var p in PluginManager.Current.Plugins)
                p.RegisterLookupTables();

            LookupLoader.Initialize(appDataPath);
            LookupLoader.Current.Load();

        }
    }
}
