/*
 * Creates the search index in the search subfolder of the application data folder, for example
 * D:\AppData\search. Before that, it saves any database path that an earlier step chose but has
 * not yet written to settings, such as one picked after a failed load.
 */
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class InitializeSearchTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.InitSearch; }
        }

        public override void DoWork(StartupContext ctx)
        {
            SaveDatabaseLocationIfChanged(ctx);

            SearchManager.Initialize(Path.Combine(ctx.ApplicationDataFolder, "search"));
        }

        private void SaveDatabaseLocationIfChanged(StartupContext ctx)
        {
            if (ctx.SaveDatabaseLocation)
            {
                SettingsManager.Current.DatabaseSettings.DatabaseLocation = ctx.DatabaseLocation;
                SettingsManager.Current.SaveChanges();
                ctx.SaveDatabaseLocation = false;
            }
        }
    }
}
