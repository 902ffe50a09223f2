/*
 * Optimizes the search index. SearchManager.Current must already exist, which InitializeSearchTask
 * sets up.
 */
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class OptimizeSearchTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.OptimizeSearch; }
        }

        public override void DoWork(StartupContext ctx)
        {
            SearchManager.Current.Optimize();
        }
    }
}
