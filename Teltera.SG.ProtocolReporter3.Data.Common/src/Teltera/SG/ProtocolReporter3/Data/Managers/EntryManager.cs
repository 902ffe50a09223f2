/*
 * Saves and deletes stored entries for UnitOfWork. It opens its own transaction only when none is
 * active, and every method refuses to run unless some transaction is active when it is called.
 * An entry saved on its own keeps its place in its submission: the stored submission is loaded so
 * that the submission ID, title, declaration and entry numbers are written again. Deleted entries
 * are removed from the search index, and entries cut loose from deleted submissions are re-indexed,
 * when an indexer was injected.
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
    public class EntryManager : IDisposable, IInjectSearchManager
    {
        private readonly DataRepository _repository;
        private readonly Transaction _trans;
        private ISearchIndexer _searchManager;

        public EntryManager(DataRepository repository)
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

        public void SaveEntries(params PR3Entry[] entries)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            LoggingWrapper.Debug("Saving Entries with IDs {0}", string.Join(", ", entries.Select(e => e.InternalID)));

            var submissionIds = entries.Where(e => !string.IsNullOrEmpty(e.SubmissionID)).Select(e => e.SubmissionID).Distinct().ToArray();
            var submissions = submissionIds.Any()
                                  ? _repository.GetById<StoredSubmission>(submissionIds).ToDictionary(s => s.InternalID)
                                  : new Dictionary<string, StoredSubmission>();

            var storedEntries = entries.Select(e => new StoredEntry(e,
                                                                    !string.IsNullOrEmpty(e.SubmissionID) && submissions.ContainsKey(e.SubmissionID) ? submissions[e.SubmissionID] : null,
                                                                    e.DeclarationNumber, e.DeclarationID, e.EntryNumber));

            _repository.SaveWithReplace(storedEntries.ToArray());
        }

        public void DeleteEntries(params string[] entryIds)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            LoggingWrapper.Debug("Deleting Entries with IDs {0}", string.Join(", ", entryIds));
            _repository.DeleteById<StoredEntry>(entryIds);

            if (_searchManager != null)
            {
                _searchManager.RemoveObjectFromIndex(entryIds);
            }
        }

        /// <summary>
        /// Clears the submission ID, title, declaration and entry numbers of every entry in the
        /// given submissions; the entries themselves are kept.
        /// </summary>
        public void CleanSubmissionIDInEntries(params string[] submissionIds)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            LoggingWrapper.Debug("Removing Submission IDs {0} from Entries", string.Join(", ", submissionIds));

            // Read before the IDs are cleared, since afterwards the entries can no longer be found by submission.
            var entryIds = submissionIds.SelectMany(id => _repository.DataSource.GetEntryIdsInSubmission(id)).Distinct().ToArray();

            List<Exception> exceptions = new List<Exception>();
            _repository.DataSource.DeleteSubmissionIDInEntries(submissionIds, exceptions);
            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }

            if (_searchManager != null && entryIds.Any())
            {
                foreach (var entry in _repository.GetById<StoredEntry>(entryIds).Select(e => e.ToEntry()).Where(e => e != null))
                {
                    _searchManager.IndexObject(entry);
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
