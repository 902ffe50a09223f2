/*
 * When settings flag the database location as changed, rebuilds the whole search index from the
 * database inside one search transaction. It then clears the flag and saves the settings, so the
 * rebuild happens once for each change.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class RebuildSearchIndexTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.RebuildSearch; }
        }

        public override void DoWork(StartupContext ctx)
        {
            if (SettingsManager.Current.DatabaseSettings.DatabaseLocationChanged)
            {
                using (SearchManager.Current.StartTransaction())
                {
                    SearchManager.Current.Rebuild(DataRepository.Current);
                }

                SettingsManager.Current.DatabaseSettings.DatabaseLocationChanged = false;
                SettingsManager.Current.SaveChanges();
            }
        }
    }
}
