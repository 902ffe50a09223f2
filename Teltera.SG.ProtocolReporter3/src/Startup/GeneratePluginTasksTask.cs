/*
 * Queues one InitializePluginsTask for each loaded plugin, to run right after this task.
 */
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Resources;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class GeneratePluginTasksTask : StartupTask
    {
        public override string Caption
        {
            get { return InitSteps.LoadTemplates; }
        }

        public override void DoWork(StartupContext ctx)
        {
            // PrependTask inserts at the front, so the tasks go in last first and run in plugin
            // order.
            foreach (var task in InitializePluginsTask.CreateTasks(PluginManager.Current).Reverse())
            {
                ctx.PrependTask(task);
            }
        }
    }
}
