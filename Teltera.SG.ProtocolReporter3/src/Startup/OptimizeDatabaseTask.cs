/*
 * Opens the chosen SQLite database and builds the reference cache and the editor window manager on
 * top of it. A SQLiteException during this is not shown right away. It is kept in fields, and
 * FollowupUI uses it to offer a choice of another file or shutdown.
 */
using System.IO;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Commands;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Storage;
using Teltera.SG.ProtocolReporter3.Data.Storage.DataSources;
using Teltera.SG.ProtocolReporter3.Resources;
using SQLite;
using Xceed.Wpf.Toolkit;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    class OptimizeDatabaseTask : StartupTask
    {
        private SQLiteException _exception;
        private string _backupFilename;
        private bool _failedLoad;

        public override string Caption
        {
            get { return InitSteps.OptimizeDatabase; }
        }

        public override void DoWork(StartupContext ctx)
        {
            try
            {
                // The order matters: the cache is built from DataRepository.Current and the editor
                // manager from the cache, so a failure in the repository skips the other two. Only
                // SQLiteException is caught here; any other exception leaves this method.
                DataRepository.Initialize(new SqliteSource(ctx.DatabaseLocation));
                ReferenceDataCache.Initialize(DataRepository.Current);
                EditorWindowManager.Initialize(ReferenceDataCache.Current);
            }
            catch (SQLiteException ex)
            {
                _failedLoad = true;
                // The .bak name is used only as an argument of the failure message; for example,
                // C:\data\pr.sqlite gives C:\data\pr.sqlite.bak.
                _backupFilename = ctx.DatabaseLocation + ".bak";
                LoggingWrapper.Error(
                    string.Format(
                        "Loading database {0} failed", ctx.DatabaseLocation), ex);
                _exception = ex;
            }
        }

        public override void FollowupUI(StartupContext ctx)
        {
            base.FollowupUI(ctx);
            if (_failedLoad)
            {
                var result = MessageBox.Show(
                    ctx.SplashScreen,
                    string.Format(
                         FormLabels.SqliteDatabaseFailedLoad,
                        _exception.Message, _backupFilename),
                    InitSteps.OptimizeDatabase,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Error,
                    MessageBoxResult.OK,
                    MessageBoxStyleHelper.OptimizeDatabase());

                // SelectNewDatabase is called only when OK was pressed. Cancel, or closing the
                // dialog without choosing an existing file, ends startup.
                if (result == MessageBoxResult.OK && SelectNewDatabase(ctx))
                {
                    // Each PrependTask inserts at the front, so the queue becomes
                    // OptimizeDatabaseTask followed by InitializeDatabaseTask. The new file is
                    // opened first, and the location save and lock test run after it.
                    ctx.PrependTask(new InitializeDatabaseTask());
                    ctx.PrependTask(new OptimizeDatabaseTask());
                }
                else
                {
                    ctx.Shutdown = true;
                }
            }
        }

        private bool SelectNewDatabase(StartupContext ctx)
        {
            var path = WindowHelpers.ShowOpenFileSelector(
                 null,
                 new[] { DatabaseFileCommand.DB_FILE_FILTER },
                 ".sqlite",
                 false,
                 null);
            if (!string.IsNullOrWhiteSpace(path) &&
                File.Exists(path))
            {
                LoggingWrapper.Info("Chose new database location {0} in response to error", path);

                ctx.DatabaseLocation = path;
                // The flag makes InitializeDatabaseTask or InitializeSearchTask, whichever runs
                // first, write this path to settings.
                ctx.SaveDatabaseLocation = true;
                return true;
            }
            return false;
        }
    }
}
