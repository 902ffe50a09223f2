/*
 * Creates the lookup manager and registers the built-in lookup table structures: states,
 * contributors, and the site tables from facilities down to locations. LoadLookupDataTask later
 * hands this manager to LookupLoader, and plugins register their own tables in
 * InitializePluginsTask.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class InitializeLookupsTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.InitLookups; }
        }

        public override void DoWork(StartupContext ctx)
        {
            // Initialize must come first, because every registration below goes through
            // LookupManager.Current.
            LookupManager.Initialize();
            
            LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateStates());

            LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateContributors());

            LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateFacilities());
            LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateBuildings());
            LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateLOFs());
            LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateMinePlant());
            LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateLocations());
        }
    }
}
