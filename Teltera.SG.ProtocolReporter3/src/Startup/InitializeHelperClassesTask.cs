/*
 * Sets up shared helpers that later code relies on: the data-object and default-date helpers bound
 * to the open repository, and UI persistence stored under the application data folder.
 * DataRepository.Current must already exist, and OptimizeDatabaseTask is what creates it.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class InitializeHelperClassesTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.InitHelpers; }
        }

        public override void DoWork(StartupContext ctx)
        {
            DataObjectInitializer.Initialize(DataRepository.Current, DataRepository.Current);

            DefaultDateInitializer.Initialize(DataRepository.Current);

            UIPersistence.Initialize(ctx.ApplicationDataFolder);
        }
    }
}
