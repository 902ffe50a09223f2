/*
 * Runs the application's startup as a chain of tasks, one at a time, on a single reused
 * BackgroundWorker, then opens the main window or shuts the application down. StartProcess builds
 * the shared StartupContext, queues the fixed task list and wires the worker. Each step then
 * follows the same path: ProcessNextTask takes the next task, ProcessTask shows its caption and
 * runs DoWork in the background, and the completion handler calls FinishTask back on the UI
 * thread. FinishTask then either cancels or loops back to ProcessNextTask. Only one task is ever
 * in flight, so every task sees the context as the previous ones left it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Startup;


namespace Teltera.SG.ProtocolReporter3
{
    /// <summary>
    ///  The PR3 Splash screen, and starting point of PR3.
    /// </summary>
    public partial class SplashScreen
    {
        #region Constants
        /// <summary>
        /// Folder name appended to the user's local application data folder to form the path handed
        /// to the startup context.
        /// </summary>
        private const string AppDataSubfolder = "Protocol Reporter 3";
        #endregion

        #region Private Fields
        /// <summary>
        ///  The data context to be bound to in the XAML.
        /// </summary>
        private SplashScreenModel _model;

        /// <summary>
        /// The worker object that will facilitate the startup processing, progress reporting, etc.
        /// This is created in the <see cref="StartProcess"/> method.
        /// </summary>
        private BackgroundWorker _worker;

        /// <summary>
        /// The startup context to work with.
        /// </summary>
        private StartupContext _ctx;
        #endregion

        #region Private Properties
        private string PR3_APPLICATION_DATA_FOLDER
        {
            // The path is rebuilt on each read, but StartProcess reads it once.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataSubfolder); }
        }
        #endregion

        #region Constructor
        /// <summary>
        ///  Constructor.
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();

            // Wire model to the GUI
            _model = new SplashScreenModel();
            // The XAML bindings resolve StatusText against this model, so caption changes reach
            // the window through its change notification.
            DataContext = _model;

            // Startup is deferred to Loaded so the first task only runs once the window exists.
            Loaded += SplashScreen_Loaded;
        }

        /// <summary>
        /// Event fires when the window is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SplashScreen_Loaded(object sender, RoutedEventArgs e)
        {
            Show();
            // Uses ActualWidth and ActualHeight, which layout has set by the time Loaded fires.
            // StartProcess comes last so the first caption appears on a placed, active window.
            CenterWindow();
            Activate();
            StartProcess();
        }

        /// <summary>
        /// Handles the centering of the window manually (since the XAML approach didn't work).
        /// </summary>
        private void CenterWindow()
        {
            // On a 1920x1080 screen with a 400x300 window, Left = 960 - 200 = 760 and Top = 540 -
            // 150 = 390. Only the primary screen is considered.
            Left = SystemParameters.PrimaryScreenWidth / 2 - ActualWidth / 2;
            Top = SystemParameters.PrimaryScreenHeight / 2 - ActualHeight / 2;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        ///  Called when the window is activated with the mouse down (handles move of window).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Splash_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Process the next splash screen task.
        /// </summary>
        private void ProcessNextTask()
        {
            // Tasks come back in queue order. A null return is the only signal that the chain is
            // complete.
            StartupTask task = _ctx.GetNextTask();

            // If the task is null, we're done, otherwise run the task
            if (task != null)
                ProcessTask(task);
            else
                FinishStartup();
        }

        /// <summary>
        ///  Finish startup process (show main window and close splash screen).
        /// </summary>
        private void FinishStartup()
        {
            // The main window opens before the splash closes, so at least one window stays open
            // throughout.
            WindowHelpers.ShowWindow(new MainWindow());
            Close();
        }

        /// <summary>
        ///  Cancel startup process (close window)
        /// </summary>
        private void CancelStartup()
        {
            // The main window was never opened here, so the application is ended explicitly rather
            // than relying on the splash closing.
            Close();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Processes a task by adding it to the work queue and preparing the appropriate
        /// properties for the task.
        /// </summary>
        /// <param name="task">The task being processed.</param>
        private void ProcessTask(StartupTask task)
        {
            // Update UI
            _model.StatusText = task.Caption;
            
            // kick off worker
            _worker.RunWorkerAsync(task);
        }

        /// <summary>
        /// Finishes the work for a task by ensuring the progress bar is filled in 
        /// full, summarizing and UI work is complete, followed by kicking off 
        /// the next task.
        /// </summary>
        /// <param name="task">The task whose processing was completed.</param>
        private void FinishTask(StartupTask task)
        {
            // Show messages
            task.ShowMessages(_ctx);

            // Execute UI
            task.FollowupUI(_ctx);

            // If the context has been flagged to shut down, cancel it
            if (_ctx.Shutdown)
            {
                // The return stops the chain, so no later queued task starts after a task has
                // asked for shutdown.
                CancelStartup();
                return;
            }

            // Process the next task if not canceled
            ProcessNextTask();
        }

        /// <summary>
        /// Kicks off the process, starting by creating the default task list and starting the 
        /// first task.
        /// </summary>
        private void StartProcess()
        {
            // Create the default startup context
            _ctx = new StartupContext(this, PR3_APPLICATION_DATA_FOLDER);

            #region Queue Tasks
            // Queue up default tasks in order of execution
            _ctx.QueueTask(
                new InitializeSettingsTask(),
                new LoadPluginsTask(),
                new InitializeDatabaseTask(),
                new InitializeSearchTask(),
                new OptimizeDatabaseTask(),
                new RebuildSearchIndexTask(),
                new OptimizeSearchTask(),           // merges away the deleted documents, e.g. of a rebuild
                new InitializeLookupsTask(),
                new GeneratePluginTasksTask(),      // generate a task for each plugin
                new LoadLookupDataTask(),
                new LoadHelpTask(),
                new BuildHelpTask(),
                new PromptForInitialSettingsTask(),
                new InitializeHelperClassesTask()
                );
            #endregion

            // Create the worker object
            _worker = new BackgroundWorker();

            // Wire up root event: Process current task the worker is assigned to
            _worker.DoWork += (s, args) =>
                {
                    // A null or non-task argument skips DoWork but still completes normally.
                    var task = args.Argument as StartupTask;
                    if (task != null)
                        task.DoWork(_ctx);

                    // The finished task travels back through Result, so the single worker needs no
                    // field to remember which task it is running.
                    args.Result = task;
                };

            // The worker is created on the UI thread, so this handler runs back on the dispatcher.
            // That lets FinishTask touch the UI. By this point the worker is no longer busy, so
            // ProcessTask may call RunWorkerAsync on it again.
            _worker.RunWorkerCompleted += (s, args) =>
                {
                    // Check for error; Result cannot be read then, and startup cannot go on
                    if (args.Error != null)
                    {
                        LoggingWrapper.Error("Error during startup task", args.Error);
                        Xceed.Wpf.Toolkit.MessageBox.Show(this, args.Error.Message, FormLabels.ProtocolReporter3, MessageBoxButton.OK, MessageBoxImage.Error);
                        CancelStartup();
                        return;
                    }

                    var task = args.Result as StartupTask;
                    if (task != null)
                        FinishTask(task);
                };

            // Kick off the first task
            ProcessNextTask();
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Wrapper class for data binding, to be set to the DataContext attribute of the view.
        /// </summary>
        public class SplashScreenModel : PropertyChangeBase
        {
            private string _statusText;

            /// <summary>
            /// Represents the text to be shown as the current task's status text.
            /// </summary>
            public string StatusText
            {
                get { return _statusText; }
                // The change is raised on every assignment, even when the caption is unchanged.
                set { _statusText = value; OnPropertyChanged("StatusText"); }
            }
        }
        #endregion
    }
}
