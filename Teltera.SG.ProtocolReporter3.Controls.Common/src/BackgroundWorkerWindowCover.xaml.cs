/*
 * Runs a caller-supplied job on a BackgroundWorker while locking the Window that hosts this
 * overlay. StartBackgroundWorker shows the cover, remembers the focused element, blocks window
 * closing and pulls focus onto the cover, then runs DoWork off the UI thread. The job can call
 * UpdateProgress, and the reports are copied into the shared Progress object on the UI thread.
 * When the run ends, the window is unlocked before WorkComplete, the per-run callback or OnError
 * is raised. The Cancel button only sets Canceled, which is read after the job returns, so
 * cancelling discards the result rather than stopping the work.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using UserControl = System.Windows.Controls.UserControl;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for BackgroundWorkerWindowCover.xaml
    /// </summary>
    public partial class BackgroundWorkerWindowCover : UserControl
    {
        #region Events

        /// <summary>
        /// Runs on the worker thread with this control and the start parameter. As with any
        /// multicast Func, only the last subscribed handler's return value becomes the result.
        /// </summary>
        public event Func<BackgroundWorkerWindowCover, object, object> DoWork;

        public event Action<BackgroundWorkerWindowCover, object> WorkComplete;

        /// <summary>
        /// With no handler attached, a failed job is rethrown as a wrapped Exception on the UI
        /// thread instead.
        /// </summary>
        public event Action<BackgroundWorkerWindowCover, Exception> OnError;

        #endregion
        #region Properties

        /// <summary>
        /// One instance is kept for the life of the control; progress reports and ResetProgress
        /// overwrite its fields rather than replacing it.
        /// </summary>
        public WorkerProgress Progress { get; set; }

        public bool IsWorking { get; private set; }

        public string StaticWorkingMessage { get; set; }

        public bool TracksProgress { get; set; }

        public bool CanCancel { get; set; }

        /// <summary>
        /// Cleared at the start of each run and read by worker_DoWork only after the job returns,
        /// so a job that wants to stop early has to poll it itself.
        /// </summary>
        public bool Canceled { get; set; }

        #endregion
        #region Fields

        /// <summary>
        /// Guards the PreviewKeyDown subscription so it happens once, since Loaded can fire again
        /// whenever the control re-enters the tree.
        /// </summary>
        private bool _attachedWindowEvent;
        private Window _parentWindow;
        /// <summary>
        /// Element that had focus in the window's focus scope when the run started; it is handed
        /// back after the run so focus can return there.
        /// </summary>
        private FrameworkElement _previousFocus;
        /// <summary>
        /// Belongs to the current run only; every start replaces it.
        /// </summary>
        private Action<BackgroundWorkerWindowCover, object> _completedCallback;

        private BackgroundWorker _worker;

        #endregion
        #region Ctors

        public BackgroundWorkerWindowCover()
        {
            InitializeComponent();

            Progress = new WorkerProgress();

            // The window lookup waits for Loaded because Window.GetWindow finds nothing before the
            // control is inside a window's tree.
            Loaded += BackgroundWorkerWindowCover_Loaded;
        }

        #endregion
        #region Dependency Events

        void BackgroundWorkerWindowCover_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_attachedWindowEvent)
            {
                var win = GetWindow();
                if (win != null)
                {
                    // Subscribed on the window rather than on this control, so key presses
                    // anywhere in the window are swallowed during a run, including shortcuts meant
                    // for controls behind the cover.
                    win.PreviewKeyDown += window_PreviewKeyDown;
                    _attachedWindowEvent = true;
                }
            }
        }

        void window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //Do nothing while busy doing real work
            if ((_worker != null) && _worker.IsBusy)
            {
                e.Handled = true;
            }
        }

        #endregion
        #region Instance Methods

        /// <summary>
        /// Caches the first non-null lookup; a null result is looked up again on the next call.
        /// </summary>
        protected Window GetWindow()
        {
            if (_parentWindow == null)
            {
                _parentWindow = Window.GetWindow(this);
            }

            return _parentWindow;
        }

        /// <summary>
        /// Requires the control to sit inside a Window; otherwise parent is null and the Closing
        /// subscription below throws.
        /// </summary>
        private void DisableParent()
        {
            var parent = GetWindow();
            _previousFocus = System.Windows.Input.FocusManager.GetFocusedElement(
                System.Windows.Input.FocusManager.GetFocusScope(parent)) as FrameworkElement;


            // Stays attached until EnableParent, so every close request during the run is
            // cancelled.
            parent.Closing += window_Closing;

            Visibility = Visibility.Visible;
        }

        private void EnableParent()
        {
            var parent = GetWindow();
            // Must mirror the subscription in DisableParent; a leftover handler would stop the
            // window from ever closing.
            parent.Closing -= window_Closing;

            Visibility = Visibility.Collapsed;

            //Reset the focus to the original element after the databinding is updated
            if (_previousFocus != null)
            {
                parent.WaitForDataBindingUpdateAsync(_previousFocus);
            }
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            //Prevent user from closing the window it's working on!
            e.Cancel = true;
        }

        /// <summary>
        /// Moves both the logical focus in the window's focus scope and the keyboard focus to the
        /// cover, so the control that had focus stops taking input.
        /// </summary>
        private void PreventParentFocus()
        {
            System.Windows.Input.FocusManager.SetFocusedElement(System.Windows.Input.FocusManager.GetFocusScope(GetWindow()), this);
            System.Windows.Input.Keyboard.Focus(this);
        }

        #endregion
        #region Background Worker

        /// <summary>
        /// Start up a background worker based on the information passed in
        /// </summary>
        /// <param name="parameter"></param>
        public void StartBackgroundWorker(object parameter = null, Action<BackgroundWorkerWindowCover, object> completedCallback = null)
        {
            // The worker is created lazily on the first start and reused for every later run.
            InitBackgroundWorker();

            //Do nothing if the worker is busy
            if (!_worker.IsBusy)
            {
                // A call made while a job is running is ignored entirely, callback included.
                // Progress is reset first so that a Canceled flag left from the previous run
                // cannot cancel this one.
                ResetProgress();
                DisableParent();
                PreventParentFocus();

                IsWorking = true;
                _completedCallback = completedCallback;
                _worker.RunWorkerAsync(parameter);
            }
        }


        /// <summary>
        /// Start up a background worker based on the information passed in, and focus on the new element after databinding is complete.  
        /// </summary>
        /// <param name="parameter"></param>
        public void StartBackgroundWorkerAfterDataBindingUpdate(FrameworkElement newFocus, object parameter = null, Action<BackgroundWorkerWindowCover, object> completedCallback = null)
        {
            // The start is wrapped in an action handed to ControlEx.WaitForDataBindingUpdate along
            // with newFocus; parameter and callback are captured now and used when that action
            // runs.
            ControlEx.WaitForDataBindingUpdate(
            this,
            newFocus,
            new Action(() =>
            {
                StartBackgroundWorker(parameter, completedCallback);
            })
        );
        }

        /// <summary>
        /// Init the background worker with the appropriate information
        /// </summary>
        private void InitBackgroundWorker()
        {
            if (_worker == null)
            {
                _worker = new BackgroundWorker();
                // Handlers are attached only here, once per worker, so repeated starts never raise
                // events twice.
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
            // Raised on the thread that started the worker, so Progress can be updated here. The
            // integer percentage is ignored and only the WorkerProgress state is copied.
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
            // Unlocks and hides the cover before any handler runs, so a handler that closes the
            // window or moves focus is not blocked by window_Closing.
            EnableParent();

            //Error in doing work in background.  Log error and/or call user error function
            if (e.Error != null)
            {
                // Exceptions thrown inside DoWork are caught by BackgroundWorker and arrive here
                // as e.Error.
                LoggingWrapper.Error("Error in background worker", e.Error);

                if (OnError != null)
                {
                    OnError(this, e.Error);
                }
                else
                {
                    // Thrown from the completion event on the UI thread, so it propagates to the
                    // dispatcher, not to the code that started the job.
                    IsWorking = false;
                    throw new Exception("Background worker failed", e.Error);
                }
            }
            else
            {
                //only perform the return work if the worker wasn't cancelled
                if (!e.Cancelled)
                {
                    // Result is read only on this path because RunWorkerCompletedEventArgs.Result
                    // throws for a cancelled run.
                    if (WorkComplete != null)
                    {
                        WorkComplete(this, e.Result);
                    }

                    if(_completedCallback != null)
                    {
                        _completedCallback(this, e.Result);
                    }
                }
            }

            IsWorking = false;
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
                // Runs on a thread-pool thread, so the handler must not touch UI elements
                // directly; UpdateProgress is the way to report back.
                e.Result = DoWork(this, e.Argument);
            }

            //If not changed by user work function, then use the value in the class.
            e.Cancel = Canceled;
        }

        /// <summary>
        /// Zeroes the shared progress and clears Canceled before every run.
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
            // Reports made while no job is running are dropped. A totalRecords of zero sends a
            // percentage of 0 instead of dividing by zero, and the progress handler uses only the
            // WorkerProgress fields anyway.
            if (_worker != null && _worker.IsBusy)
            {
                _worker.ReportProgress(totalRecords == 0 ? 0 : currentRecord / totalRecords, //Break into percentages to avoid potential rounding of a number
                    new WorkerProgress()
                    {
                        Current = currentRecord,
                        Total = totalRecords,
                        Message = message
                    }
                );
            }
        }

        #endregion
        #region Dependency / UI Events

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the flag. The job keeps running until DoWork returns; the run then
            // completes as cancelled and WorkComplete is skipped.
            Canceled = true;
        }

        #endregion
    }
}
