/*
 * Runs one plugin's startup registration: its lookup tables and, when search is already set up,
 * its search analyzers. CreateTasks makes one task per loaded plugin. Each plugin therefore shows
 * its own caption with its display name, and a failure affects only that plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class InitializePluginsTask : StartupTask
    {
        private DataTemplatePluginBase _plugin;

        public InitializePluginsTask(DataTemplatePluginBase plugin)
        {
            _plugin = plugin;
        }

        public override string Caption
        {
            get { return string.Format(InitSteps.InitTemplate, _plugin.Info.DisplayName); }
        }

        public override void DoWork(StartupContext ctx)
        {
            try
            {
                _plugin.RegisterLookupTables();

                // Analyzers are skipped without notice when SearchManager is not initialized, so
                // plugin search analyzers are registered only if this task runs after
                // InitializeSearchTask.
                if (SearchManager.IsInitialized)
                {
                    SearchManager.Current.RegisterSearchAnalyzer(_plugin.CreateSearchAnalyzers().ToArray());
                }
            }
            catch (Exception ex)
            {
                // Every exception is caught, so one broken plugin does not end startup. The user
                // is warned through the queued message, which holds the plugin ID and the
                // exception text, and the full exception goes to the log.
                QueueMessage(
                    string.Format(
                        FormLabels.PluginInit_Error,
                        _plugin.Info.ID,
                        ex.Message));
                LoggingWrapper.Error(
                    $"Could not initialize lookup tables/search analyzer for plugin {_plugin.Info.ID}",
                    ex);
            }
        }

        public static IEnumerable<InitializePluginsTask> CreateTasks(PluginManager plugins)
        {
            List<InitializePluginsTask> tasks = new List<InitializePluginsTask>();
            // With no plugin manager initialized, the list comes back empty and startup simply has
            // no plugin steps.
            if (PluginManager.IsInitialized)
            {
                foreach (var plugin in PluginManager.Current.Plugins)
                {
                    tasks.Add(new InitializePluginsTask(plugin));
                }
            }
            return tasks;
        }
    }
}
