/*
 * Rebuilds the stored submissions and entries on a background worker while this window shows
 * progress and refuses to close. The constructor starts the worker at once. DoWork collects the
 * distinct IDs whose data-template plugin is available, reads the full records, deletes them
 * through a unit of work, then saves the entries (after refreshing their reference display fields)
 * and the submissions back. Progress travels as WorkUpdate objects through ReportProgress to
 * Worker_UpdateProgress, which copies them into the bound RepairDatabaseModel. When the worker
 * finishes, Worker_WorkComplete clears InProgress, shows success or the logged error in a message
 * box and closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Forms that control repairing of the database.
    /// </summary>
    public partial class RepairDatabase : Window
    {
        #region Fields
        /// <summary>
        /// Created once in the constructor and reused by StartButton_Click; its events are wired to
        /// the handlers in the Worker regions.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// Bound as the DataContext; its InProgress flag also decides whether the window may close.
        /// </summary>
        private RepairDatabaseModel _model;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RepairDatabase"/> class.
        /// </summary>
        public RepairDatabase()
        {
            InitializeComponent();
            // The bound values start out as 0 of 1 until the first progress report replaces them.
            _model = new RepairDatabaseModel() { CurrentCount = 0, Total = 1 };
            DataContext = _model;
            // Cancels every close attempt while the repair runs. Worker_WorkComplete clears
            // InProgress before it calls Close, so its own close goes through.
            this.Closing += (sender, args) =>
            {
                if ((_model != null) && (_model.InProgress))
                {
                    args.Cancel = true;
                }
            };

            _worker = new BackgroundWorker();
            _worker.DoWork += Worker_DoWork;
            // Must be true, or the ReportProgress call in UpdateProgress throws
            // InvalidOperationException.
            _worker.WorkerReportsProgress = true;            
            _worker.ProgressChanged += Worker_UpdateProgress;
            _worker.RunWorkerCompleted +=Worker_WorkComplete;

            // Set before RunWorkerAsync so the Closing guard is active from the moment work
            // begins.
            _model.InProgress = true;

            _worker.RunWorkerAsync();
        }
        #endregion

        #region Form Events
        /// <summary>
        /// Runs the same repair again on the shared worker; InProgress is raised first so closing
        /// is blocked during the run.
        /// </summary>
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            _model.InProgress = true;

            _worker.RunWorkerAsync();
        }
        #endregion

        #region Worker
        /// <summary>
        /// Runs on a thread-pool thread, so it reaches the UI only through UpdateProgress. Records
        /// are read while both readers are open; the deletes and saves use a separate unit of work
        /// after the readers are disposed.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            IEnumerable<string> submissionIds;
            IEnumerable<string> entryIds;
            List<PR3Submission> submissions;
            List<PR3Entry> entries;
            long total;
            long count;

            using (var submissionReader = new SubmissionReader(DataRepository.Current))
            using (var entryReader = new EntryReader(DataRepository.Current))
            {
                submissionIds = GetSubmissionIds(submissionReader);
                entryIds = GetEntryIds(entryReader);

                // Each ID is counted three times: once when read, once when deleted and once when
                // saved. Example: 2 submissions and 3 entries give (2 + 3) * 3 = 15; the reads add
                // 5, the deletes 5 and the saves 5, reaching 15.
                total = (submissionIds.LongCount() + entryIds.LongCount()) * 3;
                count = 0L;

                //Read
                UpdateProgress("Retrieving submissions...", count, total);
                submissions = submissionReader.GetSubmissionById(submissionIds.ToArray()).ToList();
                if (submissions != null) 
                { 
                    // Adds the number of records returned, not the number of IDs requested.
                    count += submissions.LongCount();
                }

                UpdateProgress("Retrieving entries...", count, total);
                entries = entryReader.GetEntryById(entryIds.ToArray()).ToList();
                if (entries != null)
                {
                    count += entries.LongCount();
                }
            }
            
            // The records fetched above are held in memory, so they are deleted from storage and
            // then written back from these copies.
            using(var unit = new UnitOfWork(DataRepository.Current))
            { 
                // The current SearchManager is handed to the unit before any delete or save it
                // performs.
                unit.InjectSearchManager(SearchManager.Current);
                
                UpdateProgress("Deleting submissions...", count, total);
                unit.DeleteSubmissions(submissionIds.ToArray());
                count += submissionIds.LongCount();

                UpdateProgress("Deleting entries...", count, total);
                unit.DeleteEntries(entryIds.ToArray());
                count += entryIds.LongCount();
                
                // Entries are saved before submissions. Both helpers take the running count and
                // return it advanced by one per saved record.
                count = SaveEntries(unit, entries, count, total);                    
                count = SaveSubmissions(unit, submissions, count, total);
            }
        }

        /// <summary>
        /// Before each entry is saved, every reference with a non-blank InternalID is matched
        /// against the same in-memory list. Its display state, declaration number and entry number
        /// are then copied from the matching entry, with the numbers turned into strings, or into
        /// null when absent. References with no match are left as they are. Each lookup scans the
        /// whole list. Returns count plus the number of entries saved; a null list returns count
        /// unchanged.
        /// </summary>
        private long SaveEntries(UnitOfWork uow, IEnumerable<PR3Entry> entries, long count, long total)
        {            
            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    if (entry.References != null)
                    {
                        foreach (var reference in entry.References)
                        {
                            if (!String.IsNullOrWhiteSpace(reference.InternalID))
                            {
                                var referenceEntry = entries
                                    .Where(e => e.InternalID == reference.InternalID)
                                    .FirstOrDefault();

                                if (referenceEntry != null)
                                {
                                    reference.DisplayState = referenceEntry.StateCode;
                                    reference.DisplayDeclarationNumber = referenceEntry.DeclarationNumber.HasValue ? referenceEntry.DeclarationNumber.Value.ToString() : null;
                                    reference.DisplayEntryNumber = referenceEntry.EntryNumber.HasValue ? referenceEntry.EntryNumber.Value.ToString() : null;
                                }
                            }
                        }
                    }

                    // Reported before the save, so the displayed count is the number already
                    // saved.
                    UpdateProgress("Saving entries...", count, total);
                    uow.SaveEntry(entry);
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Saves each submission in order, reporting progress before each save. Returns count plus
        /// the number saved; a null list leaves count unchanged.
        /// </summary>
        private long SaveSubmissions(UnitOfWork uow, IEnumerable<PR3Submission> submissions, long count, long total)
        {
            if (submissions != null)
            { 
                foreach (var submission in submissions)
                {
                    UpdateProgress("Saving submissions...", count, total);
                    uow.SaveSubmission(submission);
                    count++;
                }
            }

            return count;
        }
        #endregion

        #region Support

        /// <summary>
        /// The percentage argument is fixed at 0; the real progress is the WorkUpdate payload,
        /// which Worker_UpdateProgress reads on the UI thread.
        /// </summary>
        private void UpdateProgress(string message, long currentCount, long total)
        {
            _worker.ReportProgress(0, new WorkUpdate()
            {
                Message = message,
                CurrentCount = currentCount,
                Total = total
            });
        }

        /// <summary>
        /// Skips headers with a blank InternalID or whose DataTemplateCode has no available plugin,
        /// so those records are neither read, deleted nor saved again. Duplicate IDs collapse to
        /// one. The result is a deferred query that runs again each time DoWork enumerates it; it
        /// is an empty array when no headers come back.
        /// </summary>
        private IEnumerable<string> GetSubmissionIds(SubmissionReader reader)
        {            
            var headers = reader.GetAllSubmissionHeaders();
            if (headers != null)
            { 
                return headers
                    .Where(s => !String.IsNullOrWhiteSpace(s.InternalID) && PluginManager.Current.IsPluginAvailable(s.DataTemplateCode))
                    .Select(s => s.InternalID)
                    .Distinct();
            }

            return new string[] { };
        }

        /// <summary>
        /// Applies the same filtering as GetSubmissionIds to the entry headers.
        /// </summary>
        private IEnumerable<string> GetEntryIds(EntryReader reader)
        {
            var headers= reader.GetAllEntryHeaders();
            if (headers != null)
            { 
                return headers
                    .Where(s => !String.IsNullOrWhiteSpace(s.InternalID) && PluginManager.Current.IsPluginAvailable(s.DataTemplateCode))
                    .Select(s => s.InternalID)
                    .Distinct();
            }

            return new string[] { };
        }
        #endregion

        #region Worker handler

        /// <summary>
        /// Raised on the thread that started the worker, so it can set the bound model directly.
        /// Payloads that are not a WorkUpdate are ignored.
        /// </summary>
        private void Worker_UpdateProgress(object sender, ProgressChangedEventArgs e)
        {
            var progress = e.UserState as WorkUpdate;

            if (progress != null)
            {
                _model.Total = progress.Total;
                _model.CurrentCount = progress.CurrentCount;
                _model.Message = progress.Message;
            }
        }

        /// <summary>
        /// Runs whether DoWork succeeded or threw; an exception from DoWork arrives as e.Error.
        /// Setting CurrentCount to Total fills the bar, and clearing InProgress first lets the
        /// final Close pass the Closing handler.
        /// </summary>
        private void Worker_WorkComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            _model.InProgress = false;
            _model.CurrentCount = _model.Total;
            _model.Message = null;

            if (e.Error != null)
            {
                LoggingWrapper.Error("Error repairing database", e.Error);
                
                Xceed.Wpf.Toolkit.MessageBox.Show(String.Format(FormLabels.RepairDatabase_Error, e.Error.Message), FormLabels.RepairDatabase, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            { 
                Xceed.Wpf.Toolkit.MessageBox.Show(FormLabels.RepairDatabase_Complete, FormLabels.RepairDatabase, MessageBoxButton.OK, MessageBoxImage.Information);        
            }

            Close();
        }

        #endregion

        #region Nested
        /// <summary>
        /// Bindable progress state for the window. Each setter raises PropertyChanged with its own
        /// property name on every assignment, even when the value is unchanged.
        /// </summary>
        public class RepairDatabaseModel : PropertyChangeBase
        {
            private long _total;
            private long _currentCount;
            private bool _inProgress;
            private string _message;
            
            public long Total
            {
                get 
                { 
                    return _total;
                }
                set
                {
                    _total = value;
                    OnPropertyChanged("Total");
                }
            }

            public long CurrentCount
            {
                get 
                { 
                    return _currentCount;
                }
                set
                {
                    _currentCount = value;
                    OnPropertyChanged("CurrentCount");
                }
            }

            public bool InProgress
            {
                get 
                { 
                    return _inProgress;
                }
                set
                {
                    _inProgress = value;
                    OnPropertyChanged("InProgress");
                }
            }

            public string Message
            {
                get 
                { 
                    return _message;
                }
                set
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Progress snapshot passed from the worker thread to Worker_UpdateProgress; UpdateProgress
        /// creates a new one for each report.
        /// </summary>
        public class WorkUpdate
        { 
            public long Total { get; set; }
            public long CurrentCount { get; set; }
            public string Message { get; set; }
        }
        #endregion
    }
}
