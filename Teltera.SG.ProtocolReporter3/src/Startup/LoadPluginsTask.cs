/*
 * Loads plugins from the application folder through the plugin manager, then queues one warning
 * for each plugin that failed. The message depends on what the failure record holds.
 */
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class LoadPluginsTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.LoadTemplates; }
        }

        public override void DoWork(StartupContext ctx)
        {
            PluginManager.Initialize(ctx.ApplicationFolder, SettingsManager.Current);

            if (PluginManager.Current.FailedPlugins.Any())
            {
                foreach (var failedPlugin in PluginManager.Current.FailedPlugins)
                {
                    // A failure message takes priority, so a plugin is reported as unsupported
                    // only when it has no message but does have a minimum version. A failed plugin
                    // with neither gets no warning at all.
                    if (failedPlugin.Message != null)
                    {
                        QueueMessage(string.Format(
                            FormLabels.PluginLoadError,
                            failedPlugin.Name,
                            failedPlugin.Message));
                    }
                    else if (failedPlugin.MinimumVersion != null)
                    {
                        QueueMessage(string.Format(
                            FormLabels.PluginLoadUnsupported,
                            failedPlugin.Name,
                            failedPlugin.MinimumVersion));
                    }
                }
            }
        }
    }
}
