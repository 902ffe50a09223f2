/*
 * Saves and deletes stored submissions for UnitOfWork. It opens its own transaction only when none
 * is active, and every method refuses to run unless some transaction is active when it is called.
 * Deleted submissions are removed from the search index when an indexer was injected. Entry
 * pointers are not a column of their own: they are read back from the Entries table, so removing
 * them only needs the containing submissions to be re-indexed without those entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    public class SubmissionManager : IDisposable, IInjectSearchManager
    {
        private readonly DataRepository _repository;
        private readonly Transaction _trans;
        private ISearchIndexer _searchManager;

        public SubmissionManager(DataRepository repository)
        {
            this._repository = repository;
            // start transaction if no other transaction is in progress
            if (_repository.DataSource.IsInTransaction == false)
            {
                _trans = repository.StartTransaction();
            }
        }

        /// <summary>
        /// May be null, in which case the search index is left alone.
        /// </summary>
        public void InjectSearchManager(ISearchIndexer searchManager)
        {
            _searchManager = searchManager;
        }

        /// <summary>
        /// Saves the submissions and the entries they contain. Failures are added to
        /// <paramref name="exceptions"/> for the caller to throw.
        /// </summary>
        public void SaveSubmissions(List<StoredSubmission> submissions, IEnumerable<StoredEntry> containedEntries, List<Exception> exceptions)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            LoggingWrapper.Debug("Saving Submissions with IDs {0}", string.Join(", ", submissions.Select(s => s.InternalID)));
            _repository.DataSource.SaveSubmission(submissions, containedEntries, exceptions);
        }

        public void DeleteSubmissions(params string[] submissionIds)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            LoggingWrapper.Debug("Deleting Submissions with IDs {0}", string.Join(", ", submissionIds));
            _repository.DeleteById<StoredSubmission>(submissionIds);

            if (_searchManager != null)
            {
                _searchManager.RemoveObjectFromIndex(submissionIds);
            }
        }

        /// <summary>
        /// Drops the pointers to the given entries from the submissions that contain them and
        /// re-indexes those submissions.
        /// </summary>
        public void RemoveEntryPointers(string[] entryIds)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            LoggingWrapper.Debug("Removing Entry pointers with Entry IDs {0}", string.Join(", ", entryIds));

            foreach (var submission in _repository.DataSource.GetContainingStoredSubmissions(entryIds))
            {
                submission.EntryPointers = submission.EntryPointers.Where(ep => !ep.EntryID.In(entryIds)).ToArray();
                submission.EntryCount = submission.EntryPointers.Length;

                if (_searchManager != null)
                {
                    var sub = submission.ToSubmission(_repository);
                    if (sub != null)
                    {
                        _searchManager.IndexObject(sub);
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_trans != null)
                {
                    _trans.Dispose();
                }
            }
        }
    }
}
