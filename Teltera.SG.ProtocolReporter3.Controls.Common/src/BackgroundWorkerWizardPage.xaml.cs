/*
 * Runs a background job each time the page is entered by moving forward, then navigates on its
 * own: to the next page on success, back on cancel, and on error either way depending on
 * AdvanceOnError. The parent Wizard's Next and Previous events record the last direction. Enter
 * reads it, and entering backward resets state through ResetState and steps back once more, so the
 * page is skipped. A run asks Prepare for the job argument on the UI thread, runs DoWork on a
 * worker thread, copies progress reports into Progress and blocks window closing until the run
 * completes. Rerun makes the page current and starts the job again, bypassing the Enter logic.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for BackgroundWorkerWizardPage.xaml
    /// </summary>
    public partial class BackgroundWorkerWizardPage : WizardPage
    {
        /// <summary>
        /// Recorded from the wizard's Next and Previous events. The field starts as Forward, the
        /// enum's zero value, so a page entered before either event fires runs its job.
        /// </summary>
        private enum NavigationDirection
        {
            Forward,
            Backward,
        }

        #region Events

        /// <summary>
        /// Called on the UI thread just before a run; its return value becomes the argument passed
        /// to DoWork, and when several handlers subscribe the last one wins.
        /// </summary>
        public event Func<BackgroundWorkerWizardPage, object> Prepare;

        /// <summary>
        /// Runs on a thread-pool thread and must not touch UI elements; report back through
        /// UpdateProgress.
        /// </summary>
        public event Func<BackgroundWorkerWizardPage, object, object> DoWork;

        public event Action<BackgroundWorkerWizardPage, object> WorkComplete;

        public event Action<BackgroundWorkerWizardPage, Exception> OnError;

        /// <summary>
        /// Called before a rerun and whenever the page is entered backward, to undo what an earlier
        /// run left behind.
        /// </summary>
        public event Action<BackgroundWorkerWizardPage> ResetState;

        #endregion

        #region Properties

        public WorkerProgress Progress { get; set; }

        /// <summary>
        /// Consulted only when OnError has a handler: true moves to the next page after the error,
        /// false moves back.
        /// </summary>
        public bool AdvanceOnError { get; set; }

        /// <summary>
        /// Message to display while processing work.  Will not be updated by the background processing code.
        /// </summary>
        public string StaticWorkingMessage { get; set; }

        /// <summary>
        /// Should there be a progress bar to indicate how far along the job processing is?
        /// </summary>
        public bool TracksProgress { get; set; }

        /// <summary>
        /// Can the user cancel the job?
        /// </summary>
        public bool CanCancelWorker { get; set; }

        /// <summary>
        /// Has the user canceled the work?
        /// </summary>
        public bool Canceled { get; set; }

        /// <summary>
        /// Is the work still processing?
        /// </summary>
        public bool IsWorking { get; private set; }

        #endregion

        #region Fields

        private NavigationDirection _lastNavigationDirection;
        /// <summary>
        /// True only while Rerun sets CurrentPage and starts the worker, so an Enter raised during
        /// that span does nothing.
        /// </summary>
        private bool _rerunning;

        private Window _parentWindow;
        private BackgroundWorker _worker;

        #endregion

        #region Ctors

        public BackgroundWorkerWizardPage()
        {
            InitializeComponent();

            Progress = new WorkerProgress();

            Loaded += BackgroundWorkerWizardPage_Loaded;
            Enter += BackgroundWorkerWizardPage_Enter;
        }

        #endregion

        #region Dependency Events

        private void BackgroundWorkerWizardPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The page must be a direct child of a Wizard; any other parent makes this cast throw.
            // The subscription repeats on every Loaded, but each handler only assigns the
            // direction field.
            var wizard = (Wizard)Parent;
            wizard.Next += wizard_Next;
            wizard.Previous += wizard_Previous;
        }

        private void wizard_Previous(object sender, CancelRoutedEventArgs e)
        {
            _lastNavigationDirection = NavigationDirection.Backward;
        }

        private void wizard_Next(object sender, CancelRoutedEventArgs e)
        {
            _lastNavigationDirection = NavigationDirection.Forward;
        }

        private void BackgroundWorkerWizardPage_Enter(object sender, RoutedEventArgs e)
        {
            //This page is being programatically shown again - don't do anything
            if (_rerunning)
            {
                return;
            }


            //User went forward into this page - perform the work
            if (_lastNavigationDirection == NavigationDirection.Forward)
            {
                // Forward entry starts the job, and the completion handler then moves on or back,
                // so the page is never left showing after a run.
                StartBackgroundWorker();
            }
            else
            {
                //User went backward into this page - don't perform the work, just reset things
                if (ResetState != null)
                {
                    ResetState(this);
                }
                // Example: with pages A, this page and C, pressing Previous on C enters this page
                // backward, resets it and lands on A.
                PreviousWizardPage();
            }
        }

        /// <summary>
        /// Allows the user to cause the page to rerun itself
        /// </summary>
        public void Rerun()
        {
            // The flag is cleared as soon as RunWorkerAsync returns, not when the job finishes.
            _rerunning = true;

            if (ResetState != null)
            {
                ResetState(this);
            }

            var wizard = (Wizard)Parent;
            // Brings this page back on screen even if the wizard has moved elsewhere, before the
            // job restarts.
            wizard.CurrentPage = this;
            StartBackgroundWorker();

            _rerunning = false;
        }

        #endregion

        #region Instance Methods

        protected Window GetWindow()
        {
            if (_parentWindow == null)
            {
                _parentWindow = Window.GetWindow(this);
            }

            return _parentWindow;
        }

        /// <summary>
        /// Requires the page to be inside a Window; otherwise parent is null and the Closing
        /// subscription throws. The wizard's CanHelp is also turned off for the run.
        /// </summary>
        private void DisableParent()
        {
            var parent = GetWindow();
            parent.Closing += window_Closing;

            var wizard = (Wizard)Parent;
            wizard.CanHelp = false;
        }

        private void EnableParent()
        {
            var parent = GetWindow();
            parent.Closing -= window_Closing;

            var wizard = (Wizard)Parent;
            // Sets CanHelp to true unconditionally rather than to the value it had before the run.
            wizard.CanHelp = true;
        }

        /// <summary>
        /// Moves by an offset from this page's index in the wizard's Items and ignores targets out
        /// of range. Example: with 4 items and this page at index 3, +1 gives 4, which is not below
        /// Count, so nothing happens; at index 0, -1 gives -1 and nothing happens either.
        /// </summary>
        private void ChangeWizardPage(int direction)
        {
            var wizard = (Wizard)Parent;
            int newIndex = wizard.Items.IndexOf(this) + direction;

            //if index is within scope, change it.  Otherwise do nothing.  
            if ((newIndex >= 0) && (wizard.Items.Count > newIndex))
            {
                // An item that is not a WizardPage yields null here, and null is then assigned as
                // the current page.
                wizard.CurrentPage = wizard.Items[newIndex] as WizardPage;
            }
        }

        private void NextWizardPage()
        {
            ChangeWizardPage(1);
        }
        private void PreviousWizardPage()
        {
            ChangeWizardPage(-1);
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            //Prevent user from closing the window it's working on!
            e.Cancel = true;
        }



        #endregion

        #region Background Worker

        /// <summary>
        /// Start up a background worker based on the information passed in
        /// </summary>
        private void StartBackgroundWorker()
        {
            // The worker is created once and reused, and its handlers are attached only at
            // creation.
            InitBackgroundWorker();

            //Do nothing if the worker is busy
            if (!_worker.IsBusy)
            {
                // A call made while the job is running is ignored, Prepare included. Prepare runs
                // before ResetProgress, so it still sees the previous run's Progress and Canceled
                // values.
                object parameter = null;
                if (Prepare != null)
                {
                    parameter = Prepare(this);
                }

                ResetProgress();
                // Window closing stays blocked until worker_RunWorkerCompleted calls EnableParent.
                DisableParent();

                IsWorking = true;
                _worker.RunWorkerAsync(parameter);
            }
        }

        /// <summary>
        /// Init the background worker with the appropriate information
        /// </summary>
        private void InitBackgroundWorker()
        {
            if (_worker == null)
            {
                _worker = new BackgroundWorker();
                _worker.DoWork += worker_DoWork;
                _worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                _worker.ProgressChanged += worker_ProgressChanged;
                // ReportProgress throws unless progress reporting is switched on, so
                // UpdateProgress depends on this setting.
                _worker.WorkerReportsProgress = true;
                _worker.WorkerSupportsCancellation = true;
            }
        }

        /// <summary>
        /// Fires when the background worker changes progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Raised on the thread that started the worker, so Progress can be updated here; only
            // the WorkerProgress state is used, not the percentage.
            WorkerProgress state = e.UserState as WorkerProgress;
            if (state != null)
            {
                Progress.Current = state.Current;
                Progress.Total = state.Total;
                Progress.Message = state.Message;
            }
        }

        /// <summary>
        /// Fires after the background worker completes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The working flag and the window lock are released before any handler or navigation,
            // so handlers see the page as idle and may close the window.
            IsWorking = false;

            EnableParent();

            //Error in doing work in background.  Call user error function
            if (e.Error != null)
            {
                if (OnError != null)
                {
                    // Exceptions thrown inside DoWork arrive here through e.Error, and the page
                    // navigates only after the handler returns.
                    OnError(this, e.Error);

                    if (AdvanceOnError)
                    {
                        NextWizardPage();
                    }
                    else
                    {
                        PreviousWizardPage();
                    }
                }
                else
                {
                    // Thrown from the completion event on the UI thread after the window lock is
                    // already released; the page is not moved.
                    throw new Exception("Background worker failed", e.Error);
                }
            }
            //User cancelled. Let the page sort itself out
            else if (e.Cancelled)
            {
                // Result is not read on this path because RunWorkerCompletedEventArgs.Result
                // throws for a cancelled run.
                PreviousWizardPage();
            }
            else
            {
                if (WorkComplete != null)
                {
                    WorkComplete(this, e.Result);
                }
                // Navigation follows the WorkComplete handler, so the handler can still read this
                // page's state before the next page is entered; a handler that moved the wizard
                // itself (ExportTransferPackageWizard skipping empty validation) keeps its page.
                if (((Wizard)Parent).CurrentPage == this)
                    NextWizardPage();
            }
        }

        /// <summary>
        /// Where the action occurs.  The actual call that will be running on a background thread.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (DoWork != null)
            {
                // When several handlers subscribe, only the last one's return value is kept as the
                // result.
                e.Result = DoWork(this, e.Argument);
            }

            //If not changed by user work function, then use the value in the class.
            e.Cancel = Canceled;
        }

        /// <summary>
        /// Also clears Canceled, so a cancel from the previous run does not carry over.
        /// </summary>
        private void ResetProgress()
        {
            Canceled = false;
            Progress.Current = 0;
            Progress.Total = 0;
            Progress.Message = string.Empty;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the background worker's progress.  Call this from within the DoWork_Action
        /// </summary>
        /// <param name="currentRecord"></param>
        /// <param name="totalRecords"></param>
        public void UpdateProgress(int currentRecord, int totalRecords, string message)
        {
            // Reports made outside a run are dropped. A totalRecords of zero sends 0 as the
            // percentage instead of dividing by zero.
            if (_worker != null && _worker.IsBusy)
            {
                _worker.ReportProgress(totalRecords == 0 ? 0 : currentRecord / totalRecords, //Break into percentages to avoid potential rounding of a number
                                       new WorkerProgress()
                                           {
                                               Current = currentRecord,
                                               Total = totalRecords,
                                               Message = message
                                           });
            }
        }

        #endregion

        #region Dependency / UI Events

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Both cancel buttons in the markup share this handler. It only sets the flag: the job
            // runs to the end of DoWork, and the run then completes as cancelled and sends the
            // wizard back a page.
            Canceled = true;
        }

        #endregion

    }
}
