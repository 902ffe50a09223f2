/*
 * Builds help content from the application data folder and a JSON tooltip source. The help
 * compiler then scans the assembly that defines it, this startup assembly and the assembly of
 * every loaded plugin.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class LoadHelpTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.LoadingHelp; }
        }

        public override void DoWork(StartupContext ctx)
        {
            HelpCompiler.Initialize(
                ctx.ApplicationDataFolder,
                new JsonTooltipDataSource(ctx.ApplicationDataFolder));

            var helpCompiler = HelpCompiler.Current;

            helpCompiler.ProcessAssembly(helpCompiler.GetType().Assembly);
            helpCompiler.ProcessAssembly(GetType().Assembly);

            // This loop reads PluginManager.Current, so plugins must be loaded before this task if
            // their help is to be included.
            foreach (var plugin in PluginManager.Current.Plugins)
            {
                helpCompiler.ProcessAssembly(plugin.GetType().Assembly);
            }
        }
    }
}
