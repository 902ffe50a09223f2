using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Teltera.SG.ProtocolReporter3.Controls.Commands;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Storage;
using Teltera.SG.ProtocolReporter3.Data.Storage.DataSources;
using Teltera.SG.ProtocolReporter3.Startup;
using Xunit;

namespace Teltera.SG.ProtocolReporter3.Tests
{
    /// <summary>
    /// The program's startup tasks, queued in the splash screen's order and run through StartupContext on a fresh
    /// application data folder and an application folder laid out as the build lays it out (plugins/). Only DoWork runs:
    /// ShowMessages and FollowupUI show WPF dialogs.
    /// </summary>
    [Collection("Singletons")]
    public class StartupTasksTests : IDisposable
    {
        static readonly string PluginFile = typeof(StartupTasksTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ModelAPPlugin").Value;
        static readonly bool HasWpf = Type.GetType("System.Windows.Window, PresentationFramework") != null;

        readonly string _appData = Directory.CreateTempSubdirectory().FullName, _appFolder = Directory.CreateTempSubdirectory().FullName;
        readonly StartupContext _ctx;
        readonly List<string> _messages = new List<string>();

        public StartupTasksTests()
        {
            var plugins = Directory.CreateDirectory(Path.Combine(_appFolder, PluginManager.PLUGINS_DIRECTORY)).FullName;
            File.Copy(PluginFile, Path.Combine(plugins, Path.GetFileName(PluginFile)));
            // The constructor's parameter is a WPF Window, which cannot be compiled against here: set up what it sets up,
            // with no splash screen and the application folder above.
            _ctx = (StartupContext)RuntimeHelpers.GetUninitializedObject(typeof(StartupContext));
            typeof(StartupContext).GetField("taskQueue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_ctx, new List<StartupTask>());
            (_ctx.ApplicationFolder, _ctx.ApplicationDataFolder) = (_appFolder, _appData);
            // The settings' default database lies under %LOCALAPPDATA% (the program's data folder on Windows): the tests
            // use the one a user would pick instead, which the first task to run saves to the settings.
            (_ctx.DatabaseLocation, _ctx.SaveDatabaseLocation) = (Path.Combine(_appData, "data", "ProtocolReporter3.sqlite"), true);
        }

        public void Dispose()
        {
            DataObjectInitializer.Initialize(null, null);
            DefaultDateInitializer.Initialize(null);
            if (SearchManager.IsInitialized) SearchManager.Current.Dispose();
            if (DataRepository.IsInitialized) DataRepository.Current.Dispose();
        }

        /// <summary>
        /// Tasks whose DoWork names a WPF type, so the JIT cannot compile it without WPF (PresentationFramework not found), and the rest of their work:
        /// OptimizeDatabaseTask less EditorWindowManager (it keeps WPF windows), BuildHelpTask less HelpViewer (a window).
        /// </summary>
        static readonly Dictionary<Type, Action<StartupContext>> WithoutWpf = new Dictionary<Type, Action<StartupContext>>
        {
            [typeof(OptimizeDatabaseTask)] = ctx => { DataRepository.Initialize(new SqliteSource(ctx.DatabaseLocation)); ReferenceDataCache.Initialize(DataRepository.Current); },
            [typeof(BuildHelpTask)] = ctx => { HelpCompiler.Current.BuildContent(); HelpCompiler.Current.PostBuildCleanup(); },
        };

        /// <summary>Runs the queue as the splash screen's worker does, collecting each task's warnings.</summary>
        void RunQueue()
        {
            for (StartupTask task; (task = _ctx.GetNextTask()) != null;)
            {
                if (!HasWpf && WithoutWpf.TryGetValue(task.GetType(), out var part))
                {
                    Assert.Throws<FileNotFoundException>(() => task.DoWork(_ctx));
                    part(_ctx);
                }
                else task.DoWork(_ctx);
                _messages.AddRange(task.Messages);
                // Without WPF the plug-in cannot load (its editors are WPF): add it as ModelAPPluginTests does.
                if (task is LoadPluginsTask && !HasWpf) ModelAPPluginTests.AddWithoutEditors(Assembly.LoadFrom(Path.Combine(_appFolder, PluginManager.PLUGINS_DIRECTORY, Path.GetFileName(PluginFile))));
            }
        }

        [Fact]
        public void AllTasksRunInTheProgramsOrderAndLeaveAWorkingProgram()
        {
            _ctx.QueueTask(new InitializeSettingsTask(), new LoadPluginsTask(), new InitializeDatabaseTask(), new InitializeSearchTask(),
                new OptimizeDatabaseTask(), new RebuildSearchIndexTask(), new OptimizeSearchTask(), new InitializeLookupsTask(),
                new GeneratePluginTasksTask(), new LoadLookupDataTask(), new LoadHelpTask(), new BuildHelpTask(),
                new PromptForInitialSettingsTask(), new InitializeHelperClassesTask());
            RunQueue();

            // Settings and the default database, opened and locked by this user.
            var db = Path.Combine(_appData, "data", "ProtocolReporter3.sqlite");
            Assert.Equal(db, SettingsManager.Current.DatabaseSettings.DatabaseLocation);
            Assert.Equal(Environment.UserName, DataRepositoryLocker.GetLock(db + ".lock").Value.User);
            Assert.False(_ctx.Shutdown);
            Assert.False(SettingsManager.Current.DatabaseSettings.DatabaseLocationChanged); // the search index was rebuilt

            // The plug-in loaded (less its editors here), registered its tables, and only its WPF failure was reported.
            var plugin = PluginManager.Current.GetPlugin("ModelAP");
            Assert.NotNull(plugin);
            if (HasWpf) Assert.Empty(_messages);
            else Assert.All(_messages.DefaultIfEmpty(""), m => Assert.Contains(Path.GetFileName(PluginFile), m));

            // Saved data is found by search; the helpers make new objects.
            var sub = DataObjectInitializer.InitializeSubmission(plugin, "3.a", true);
            sub.ObjectTitle = "Zirconium survey";
            using (var unit = DataStorageTests.NewUnitOfWork())
            {
                unit.SaveSubmission(sub);
            }
            Assert.Contains(SearchManager.Current.Search("zirconium"), r => r.InternalID == sub.InternalID);

            // Lookups: the program's tables and the default files from lookups/ beside the assemblies.
            Assert.True(Directory.Exists(Path.Combine(Path.GetDirectoryName(typeof(LookupLoader).Assembly.Location), LookupLoader.LOOKUPS_DIRECTORY)));
            Assert.True(LookupLoader.Current.WasAgencyFileLoaded && LookupLoader.Current.WasStateFileLoaded && LookupLoader.Current.WasContributorFileLoaded);
            Assert.Subset(LookupManager.Current.Data.Select(t => t.ID).ToHashSet(), new[] { "States", "Contributors", "Facilities", "Locations" }.ToHashSet());

            // Help was built into the data folder.
            Assert.True(File.Exists(Path.Combine(_appData, "help", "toc.html")));
            Assert.NotEmpty(HelpCompiler.Current.GetTopicUrl(null, "Index"));
        }

        [Fact]
        public void LockOfAnotherUserIsFoundBeforeTheDatabaseIsOpened()
        {
            var db = Path.Combine(Directory.CreateDirectory(Path.Combine(_appData, "data")).FullName, "ProtocolReporter3.sqlite");
            File.WriteAllText(db + ".lock", "{\"User\":\"jdoe\",\"ComputerName\":\"PC-7\",\"LockDate\":\"2024-05-01T09:00:00\"}");
            var task = new InitializeDatabaseTask();
            _ctx.QueueTask(new InitializeSettingsTask(), task);
            RunQueue();

            // FollowupUI would now ask: override the lock, pick another file, or quit.
            var found = (LockIndicator?)typeof(InitializeDatabaseTask).GetField("_dbLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(task);
            Assert.Equal(db, _ctx.DatabaseLocation);
            Assert.Equal(("jdoe", "PC-7"), (found.Value.User, found.Value.ComputerName));
            Assert.False(DataRepository.IsInitialized);
        }

        [Fact]
        public void PluginThatFailsToLoadIsReportedAndTheOthersLoad()
        {
            // A dll that is no assembly, and one whose plug-in type cannot load (abstract members not implemented).
            var plugins = Path.Combine(_appFolder, PluginManager.PLUGINS_DIRECTORY);
            File.WriteAllText(Path.Combine(plugins, "Garbage.dll"), "not an assembly");
            var broken = new PersistedAssemblyBuilder(new AssemblyName("BrokenPlugin"), typeof(object).Assembly);
            broken.DefineDynamicModule("BrokenPlugin").DefineType("BrokenPlugin", TypeAttributes.Public, typeof(DataTemplatePluginBase)).CreateType();
            broken.Save(Path.Combine(plugins, "BrokenPlugin.dll"));

            _ctx.QueueTask(new InitializeSettingsTask(), new LoadPluginsTask());
            RunQueue();

            Assert.Contains(_messages, m => m.Contains("BrokenPlugin.dll"));
            Assert.DoesNotContain(_messages, m => m.Contains("Garbage.dll"));
            Assert.NotNull(PluginManager.Current.GetPlugin("ModelAP"));
        }

        [Fact]
        public void RestoredBackupIsSearchedAfreshAtTheNextStartAndAFailedCopyRestartsNothing()
        {
            _ctx.QueueTask(new InitializeSettingsTask(), new LoadPluginsTask(), new InitializeDatabaseTask(), new InitializeSearchTask(), new OptimizeDatabaseTask(), new RebuildSearchIndexTask());
            RunQueue();
            PR3Submission Save(string title)
            {
                var sub = DataObjectInitializer.InitializeSubmission(PluginManager.Current.GetPlugin("ModelAP"), "3.a", true);
                sub.ObjectTitle = title;
                using (var unit = DataStorageTests.NewUnitOfWork())
                {
                    unit.SaveSubmission(sub);
                }
                return sub;
            }
            var kept = Save("Zirconium survey");
            var backup = Path.Combine(_appData, "data", "ProtocolReporter3.backup");
            File.Copy(SettingsManager.Current.DatabaseSettings.DatabaseLocation, backup);
            var lost = Save("Hafnium survey");

            // The main window's restore: its callback restarts the program, its error callback shows the message.
            int restarts = 0;
            var errors = new List<string>();
            var restore = new DatabaseFileCommand(DatabaseFileCommandMode.Restore, c => restarts++, errors.Add);
            using (File.Open(backup, FileMode.Open, FileAccess.Read, FileShare.None))
                restore.RestoreFrom(backup);
            Assert.Single(errors);
            Assert.Equal(0, restarts);
            Assert.False(SettingsManager.Current.DatabaseSettings.DatabaseLocationChanged);

            restore.RestoreFrom(backup);
            Assert.Equal(1, restarts);

            // The next start reads the saved settings, reopens the restored database and rebuilds the search index.
            _ctx.QueueTask(new InitializeSettingsTask(), new InitializeDatabaseTask(), new InitializeSearchTask(), new OptimizeDatabaseTask(), new RebuildSearchIndexTask());
            RunQueue();
            Assert.Contains(SearchManager.Current.Search("zirconium"), r => r.InternalID == kept.InternalID);
            Assert.DoesNotContain(SearchManager.Current.Search("hafnium"), r => r.InternalID == lost.InternalID);
        }
    }
}
