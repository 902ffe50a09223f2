/*
 * Runs every save and delete of submissions, entries, references and attachment reference counts
 * against one repository transaction, which is opened in the constructor. Each manager is created
 * lazily on first property access and shares that repository. Call InjectSearchManager before the
 * first use of SubmissionManager, EntryManager or SearchManagerHelper, because those take the
 * search indexer only when they are created. The save methods read what they need first: removed
 * entries and stored references. They then delete and rewrite references, save the data and update
 * attachment counts, and index last. Cancel rolls back both transactions, and Dispose releases the
 * transactions and every manager that was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    public class UnitOfWork : IDisposable, IInjectSearchManager
    {
        /// <summary>
        /// Each manager field stays null until its property is first read, and Dispose skips any
        /// that are still null.
        /// </summary>
        private SubmissionManager _submissionManager;

        private EntryReader _entryReader;

        private EntryManager _entryManager;

        private EntryReferenceManager _entryReferenceManager;

        private AttachmentManager _attachmentManager;

        private AttachmentRefCountManager _attachmentRefCountManager;


        private SearchManagerHelper _searchManagerHelper;
       

        private readonly DataRepository _repository;

        /// <summary>
        /// Started once in the constructor and never replaced. Cancel rolls it back and Dispose
        /// disposes it.
        /// </summary>
        private readonly Transaction _trans;


        /// <summary>
        /// Stays null unless InjectSearchManager was called. The save methods check it before
        /// indexing, and Cancel checks the search transaction before rolling it back.
        /// </summary>
        private ISearchIndexer _searchManager;

        private ISearchTransaction _searchTransaction;

        public UnitOfWork(DataRepository repository)
        {
            _repository = repository;
            _trans = _repository.StartTransaction();

        }

        /// <summary>
        /// searchManager must be non-null, since StartTransaction is called on it at once. Managers
        /// created before this call keep the indexer they were given when they were built.
        /// </summary>
        public void InjectSearchManager(ISearchIndexer searchManager)
        {
            _searchManager = searchManager;
            _searchTransaction = _searchManager.StartTransaction();
        }

        /// <summary>
        /// The repository transaction is rolled back first, then the search transaction if one was
        /// started.
        /// </summary>
        public void Cancel()
        {
            _trans.Rollback();

            if (_searchTransaction != null)
            {
                _searchTransaction.Rollback();
            }
        }

        #region Manager Properties
        public SubmissionManager SubmissionManager
        {
            get { 
            // The current _searchManager is handed over at creation and may be null if no indexer
            // was injected yet. EntryManager below follows the same rule.
            if(_submissionManager==null)
            {
                _submissionManager=new SubmissionManager(_repository);
                _submissionManager.InjectSearchManager(_searchManager);
            }

                return _submissionManager; 
            }
        }

        public EntryManager EntryManager
        {
            get {
                if (_entryManager == null)
                {
                    _entryManager=new EntryManager(_repository);
                    _entryManager.InjectSearchManager(_searchManager);
                }

                return _entryManager;
            }
        }

        /// <summary>
        /// Used by InitializeRemovedEntries and InitializeReferences to read stored state before
        /// any writes.
        /// </summary>
        public EntryReader EntryReader
        {
            get
            {
                if (_entryReader == null)
                {
                    _entryReader = new EntryReader(_repository);
                }

                return _entryReader;
            }
        }

        public EntryReferenceManager EntryReferenceManager
        {
            get {
                if (_entryReferenceManager == null)
                {
                    _entryReferenceManager = new EntryReferenceManager(_repository);
                }

                return _entryReferenceManager;
            }
        }

        public AttachmentManager AttachmentManager
        {
            get
            {
                if (_attachmentManager == null)
                {
                    _attachmentManager = new AttachmentManager(_repository);
                }

                return _attachmentManager;
            }
        }

        public AttachmentRefCountManager AttachmentRefCountManager
        {
            get
            {
                if (_attachmentRefCountManager == null)
                {
                    _attachmentRefCountManager =new AttachmentRefCountManager(_repository);
                }

                return _attachmentRefCountManager;
            }
        }

        public SearchManagerHelper SearchManagerHelper
        {
            get
            {
                if(_searchManagerHelper==null)
                {
                    // Captures _searchManager at creation. The save methods use it only when
                    // _searchManager is non-null.
                    _searchManagerHelper = new SearchManagerHelper(_repository, _searchManager);
                }

                return _searchManagerHelper;
            }
        }

        #endregion

        #region Adding / Saving Methods

        /// <summary>
        /// Order matters: the lists and references are read, old references for all submitted
        /// entries are deleted, then submissions and entries are saved and references re-added.
        /// Failures from those two calls are collected so every submission is attempted. Attachment
        /// counts are updated even when failures were collected, before the AggregateException is
        /// thrown.
        /// </summary>
        public void SaveSubmissions(params PR3Submission[] submissions)
        {
            LoggingWrapper.Debug("Saving Submissions with type/ID {0}",
                string.Join(", ", submissions.Select(s => string.Format("{0}/{1}", s.GetType().FullName, s.InternalID))));


            // Checked before anything is read or written. If any one of three submissions is a
            // PR3SubmissionHeader, none of them is saved.
            if (submissions.OfType<PR3SubmissionHeader>().Any())
            {
                throw new ArgumentException("Cannot save Submission headers back to the database.");
            }

            List<StoredSubmission> submissionsToSave = new List<StoredSubmission>();

            List<StoredEntry> entriesToSave = new List<StoredEntry>();

            List<PR3Entry> updatedEntries = new List<PR3Entry>();

            List<StoredEntry> removedEntries = new List<StoredEntry>();
            List<StoredReference> references = new List<StoredReference>();

            List<Exception> innerExceptions = new List<Exception>();

            InitializeLists(submissions, submissionsToSave, entriesToSave, updatedEntries, removedEntries, references);

            // delete the references for all entries we are saving
            EntryReferenceManager.DeleteEntryReferences(updatedEntries.Select(e => e.InternalID).ToArray());

            // Current entries and the detached removed entries go in one call. Union drops
            // duplicates according to StoredEntry equality.
            SubmissionManager.SaveSubmissions(submissionsToSave, entriesToSave.Union(removedEntries), innerExceptions);
            EntryReferenceManager.AddEntryReferences(references, innerExceptions);

            AttachmentRefCountManager.UpdateAttachmentRefCounts(submissions);

            if (innerExceptions.Count > 0)
            {
                throw new AggregateException(innerExceptions);
            }

            // Reached only when no failure was collected, so a failed save is never indexed.
            if (_searchManager != null)
            {
                SearchManagerHelper.IndexSubmissionsForSearch(submissions);
            }


        }

        public void SaveSubmission(PR3Submission submission)
        {
            SaveSubmissions(new PR3Submission[] { submission });
        }

        /// <summary>
        /// Fills all five lists in one pass. For a submission with two declarations holding 3 and 1
        /// entries, 4 PR3Entry objects go to updatedEntries and 4 StoredEntry objects to
        /// entriesToSave, in the same order.
        /// </summary>
        private void InitializeLists(PR3Submission[] submissions, List<StoredSubmission> submissionsToSave, List<StoredEntry> entriesToSave, List<PR3Entry> updatedEntries, List<StoredEntry> removedEntries, List<StoredReference> references)
        {
            foreach (var submission in submissions)
            {
                //Refresh child objects to ensure any new anonymous objects have new IDs

                submission.RefreshChildObjectData();

                var storedSubmission = new StoredSubmission(submission);

                submissionsToSave.Add(storedSubmission);
                // This lazy query is enumerated twice, once by AddRange and once by the Select
                // below. Both runs happen after RefreshChildObjectData.
                var submissionEntries = (submission.Declarations ?? Enumerable.Empty<PR3Declaration>()).SelectMany(d => d.Entries);
                updatedEntries.AddRange(submissionEntries);
                var entryObjs = submissionEntries.Select(e => new StoredEntry(e, storedSubmission, e.DeclarationNumber, e.DeclarationID, e.EntryNumber));

                entriesToSave.AddRange(entryObjs);
            }

            // The ID set of entries to save spans every submission in this call, not only the one
            // each entry belongs to.
            InitializeRemovedEntries(removedEntries, submissions.Select(s => s.InternalID), entriesToSave.Select(e => e.InternalID));

            // References are gathered here, before SaveSubmissions deletes the stored references
            // of these entries.
            InitializeReferences(references, updatedEntries.ToArray());
        }


        /// <param name="submissionIds">Submission IDs whose child entries we are saving</param>
        /// <param name="entriesToSaveIds">Entries that we are saving IDs</param>
        private void InitializeRemovedEntries(List<StoredEntry> removedEntries, IEnumerable<string> submissionIds, IEnumerable<string> entriesToSaveIds)
        {
            removedEntries.AddRange(EntryReader.GetEntriesRemovedFromSubmission(submissionIds, entriesToSaveIds));

            // Destroy all reference to the submission, so that when they get saved
            // the submission ID is updated properly

            foreach (var entryObj in removedEntries)
            {
                entryObj.SubmissionID = null;
                entryObj.SubmissionTitle = null;
                entryObj.DeclarationNumber = null;
                entryObj.EntryNumber = null;
                entryObj.LegacyImport = false;
                // These detached entries are not saved here. They are written with the submissions
                // through the Union in SaveSubmissions.
                entryObj.ForceSave = true;
            }
        }

        /// <summary>
        /// Unlike SaveSubmissions, this saves the entries before deleting their old references.
        /// Failures are not collected, so the first exception stops the sequence.
        /// </summary>
        public void SaveEntries(params PR3Entry[] entries)
        {
            List<StoredReference> references = new List<StoredReference>();
            // Read before DeleteEntryReferences runs, so the old stored references are not lost
            // before they are gathered.
            InitializeReferences(references, entries);

            EntryManager.SaveEntries(entries);

            // delete the references for all entries we are saving
            EntryReferenceManager.DeleteEntryReferences(entries.Select(e => e.InternalID).ToArray());

            EntryReferenceManager.AddEntryReferences(references);

            AttachmentRefCountManager.UpdateAttachmentRefCounts(entries);

            if (_searchManager != null)
            {
                SearchManagerHelper.IndexEntriesForSearch(entries);
            }
        }

        private void InitializeReferences(List<StoredReference> references, PR3Entry[] entries)
        {
            // Entries with null or empty References contribute nothing. After the delete in either
            // save method, such entries are left with no stored references.
            foreach (var entry in entries.Where(e => e.References != null && e.References.Any()))
            {
                references.AddRange(EntryReader.GetStoredReferences(entry));
            }
        }

        public void SaveEntry(PR3Entry entry)
        {
            SaveEntries(new PR3Entry[] { entry });
        }
        #endregion

        #region Deletion Methods

        /// <summary>
        /// Entries are not deleted here. Their submission ID is cleared instead, and attachment
        /// counts are removed by submission ID.
        /// </summary>
        public void DeleteSubmissions(params string[] submissionIds)
        {
            // There are cascade triggers on most of these tables, but
            // they don't all exist, so we have to delete everything the long way

            SubmissionManager.DeleteSubmissions(submissionIds);
            AttachmentRefCountManager.DeleteAttachmentRefCounts(submissionIds);
            EntryManager.CleanSubmissionIDInEntries(submissionIds);
        }


        /// <summary>
        /// Same three steps as DeleteSubmissions, applied to one ID.
        /// </summary>
        public void DeleteSubmission(string submissionId)
        {
            SubmissionManager.DeleteSubmissions(new string[] { submissionId });
            AttachmentRefCountManager.DeleteAttachmentRefCounts(new string[] { submissionId });
            EntryManager.CleanSubmissionIDInEntries(new string[] { submissionId });
        }

        /// <summary>
        /// References go first, then the entries and their attachment counts by entry ID. Finally
        /// the pointers to these entries are removed from the submissions.
        /// </summary>
        public void DeleteEntries(params string[] entryIds)
        {
            EntryReferenceManager.DeleteEntryReferences(entryIds);
            EntryManager.DeleteEntries(entryIds);
            AttachmentRefCountManager.DeleteAttachmentRefCounts(entryIds);
            SubmissionManager.RemoveEntryPointers(entryIds);
        }

        public void DeleteEntry(string entryId)
        {
            EntryReferenceManager.DeleteEntryReferences(new string[] { entryId });
            EntryManager.DeleteEntries(new string[] { entryId });
            AttachmentRefCountManager.DeleteAttachmentRefCounts(new string[] { entryId });
            SubmissionManager.RemoveEntryPointers(new string[] { entryId });
        }

        #endregion

        /// <summary>
        /// Standard dispose pattern: release managed resources, then skip finalization.
        /// </summary>
        public void Dispose()
        {

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// All cleanup sits under the _trans null check. Since _trans is set in the constructor,
        /// this runs whenever disposing is true. The repository transaction is disposed first, then
        /// the search transaction, then each manager that was created. When the repository commit
        /// fails it has rolled back, so the search transaction is rolled back and the failure passed on.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_trans != null)
                {
                    try
                    {
                        _trans.Dispose();
                    }
                    catch when (_searchTransaction != null)
                    {
                        _searchTransaction.Rollback();
                        _searchTransaction.Dispose();
                        throw;
                    }
                    if (_searchTransaction != null)
                    {
                        _searchTransaction.Dispose();
                    }

                    if (_submissionManager != null)
                    {
                        _submissionManager.Dispose();
                    }

                    if (_entryReader != null)
                    {
                        _entryReader.Dispose();
                    }

                    if (_entryManager != null)
                    {
                        _entryManager.Dispose();
                    }

                    if (_entryReferenceManager != null)
                    {
                        _entryReferenceManager.Dispose();
                    }

                    if(_attachmentManager != null)
                    {
                        _attachmentManager.Dispose();
                    }

                    if (_attachmentRefCountManager != null)
                    {
                        _attachmentRefCountManager.Dispose();
                    }

                }
            }
        }
    }
}
