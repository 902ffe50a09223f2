/*
 * Holds the state shared by startup tasks: the splash window, the application and data folders,
 * the chosen database path and its save flag, a shutdown flag, and the queue of tasks still to
 * run.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    internal class StartupContext
    {
        /// <summary>
        /// The list is used as a queue. GetNextTask takes from index 0, QueueTask appends, and
        /// PrependTask inserts at 0, so a task can make another step run next.
        /// </summary>
        private readonly List<StartupTask> taskQueue = new List<StartupTask>();

        public StartupContext(Window parent, string appDataFolder)
        {
            SplashScreen = parent;
            // This is the folder of the assembly that defines this class; for example,
            // C:\Apps\PR3\App.exe gives C:\Apps\PR3.
            ApplicationFolder = Path.GetDirectoryName(Assembly.GetAssembly(GetType()).Location);
            ApplicationDataFolder = appDataFolder;
        }

        public Window SplashScreen { get; set; }

        public string ApplicationDataFolder { get; set; }

        public string ApplicationFolder { get; set; }

        public string DatabaseLocation { get; set; }

        public bool SaveDatabaseLocation { get; set; }

        public bool Shutdown { get; set; }

        public void QueueTask(params StartupTask[] tasks)
        {
            taskQueue.AddRange(tasks);
        }

        public void QueueTask(StartupTask task)
        {
            taskQueue.Add(task);
        }

        public void PrependTask(StartupTask task)
        {
            taskQueue.Insert(0, task);
        }

        public StartupTask GetNextTask()
        {
            if (taskQueue.Count > 0)
            {
                StartupTask ret = taskQueue[0];
                taskQueue.RemoveAt(0);
                return ret;
            }
            // Null means no tasks remain.
            return null;
        }
    }
}
