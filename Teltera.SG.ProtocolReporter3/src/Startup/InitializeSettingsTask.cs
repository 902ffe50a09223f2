/*
 * Logs the running assembly version and loads settings from the application data folder.
 * SettingsManager.Current, which most later tasks read, is set up by this call.
 */
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class InitializeSettingsTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.InitSettings; }
        }

        public override void DoWork(StartupContext ctx)
        {
            LoggingWrapper.Info("Starting PR3 version {0}", Assembly.GetExecutingAssembly().GetName().Version);

            SettingsManager.Initialize(ctx.ApplicationDataFolder);
        }
    }
}
