/*
 * Reads entries and entry headers from a DataRepository and answers questions about references,
 * update history and submission membership. A new reader opens a transaction only when the data
 * source has none. Dispose closes only a transaction this reader opened, so a reader created
 * inside an existing transaction leaves that transaction to its owner. Queries that call the data
 * source directly require an active transaction and throw InvalidOperationException without one.
 * The reference and update checks log failures and return null or false instead of throwing, while
 * the submission queries log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    /// <summary>
    /// Dispose the reader when finished, for example with a using block, so that any transaction it
    /// opened is released.
    /// </summary>
    public class EntryReader : IDisposable
    {
        #region Fields
        /// <summary>
        /// Shared with the caller; this reader never disposes the repository, only its own
        /// transaction.
        /// </summary>
        private readonly DataRepository _repository;
        /// <summary>
        /// Non-null only when the constructor started the transaction. Null means an outer
        /// transaction was already active and belongs to someone else, and Dispose relies on this
        /// to decide whether to close it.
        /// </summary>
        private readonly Transaction _trans;
        #endregion Fields

        /// <summary>
        /// Set up configuration for the data manager.
        /// </summary>
        /// <param name="repository">A <see cref="DataRepository"/> object that specifies the database and exchange root folder.</param>
        public EntryReader(DataRepository repository)
        {
            _repository = repository;
            // Checking first avoids starting a second transaction on a data source that is already
            // in one; in that case the reader simply works inside the outer transaction.
            if (!_repository.DataSource.IsInTransaction)
            {
                // Open new transaction
                _trans = _repository.StartTransaction();
            }
        }
        #region Retrieve Entries
        /// <summary>
        /// Get an entry by its internal ID from the database.
        /// </summary>
        /// <param name="internalId">Internal ID of the requested entry.</param>
        /// <returns>A <see cref="PR3Entry">data entry</see> object built from the internal ID; <see langword="null"/> if no entry exists with that ID.</returns>
        public PR3Entry GetEntryById(string internalId)
        {
            // GetById returns a sequence, and an unknown ID gives an empty sequence, which the
            // next line turns into null.
            var storedEntry = _repository.GetById<StoredEntry>(internalId);
            // Only the first match is converted, so if several stored entries share the ID the
            // rest are ignored.
            return (!storedEntry.Any() ? null : storedEntry.First().ToEntry());
        }

        /// <summary>
        /// Get entries from database identified by given Ids.
        /// </summary>
        /// <param name="internalIds">The internal IDs of the requested entries.</param>
        /// <returns>A collection of <see cref="PR3Entry">data entry</see> objects.</returns>
        public IList<PR3Entry> GetEntryById(params string[] internalIds)
        {
            // Nulls are dropped before conversion, so IDs with no stored entry are skipped and the
            // list can be shorter than the input; for example, three IDs where one is unknown
            // yield two entries.
            return _repository.GetById<StoredEntry>(internalIds).Where(x => x != null).Select(x => x.ToEntry()).ToList();
        }

        /// <summary>
        /// Get all entries from the database.
        /// </summary>
        /// <returns>A collection of <see cref="PR3Entry">data entry</see> objects.</returns>
        public IList<PR3Entry> GetAllEntries()
        {
            // Here nulls are filtered after conversion, so stored entries whose ToEntry gives null
            // are left out of the list.
            return _repository.GetAll<StoredEntry>().Select(x => x.ToEntry()).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Retrieves all updates to the entry.
        /// </summary>
        /// <param name="entryId">The ID of the entry whose history to retrieve.</param>
        /// <returns>A collection of <see cref="UpdateQueryResult"/> objects.</returns>
        public IEnumerable<UpdateQueryResult> GetEntryUpdateHistory(string entryId)
        {
            // History comes straight from the data source, which needs an active transaction, so
            // the call fails fast with InvalidOperationException when there is none.
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            return _repository.DataSource.GetEntryUpdateHistory(entryId);
        }

        /// <summary>
        /// Get the number of records in the database.
        /// </summary>
        /// <returns>An integer value representing the number of entries in the database.</returns>
        public long GetEntryCount()
        {
            // The count comes from the repository's GetCount for StoredEntry, with no transaction
            // check here.
            return _repository.GetCount<StoredEntry>();
        }

        /// <summary>
        /// Get an entry's header by its internal ID from the database.
        /// </summary>
        /// <param name="internalId">Internal ID of the requested entry.</param>
        /// <returns>A <see cref="PR3Entry">data entry</see> object built from the internal ID; <see langword="null"/> if no entry exists with that ID.</returns>
        public PR3Entry GetEntryHeaderById(string internalId)
        {
            var storedEntry = _repository.GetById<StoredEntry>(internalId);
            // Same lookup and the same null-on-unknown rule as GetEntryById, but converted with
            // ToEntryHeader instead of ToEntry.
            return (!storedEntry.Any() ? null : storedEntry.First().ToEntryHeader());
        }

        /// <summary>
        /// Get entry headers from database identified by given Ids.
        /// </summary>
        /// <param name="internalIds">The internal IDs of the requested entries.</param>
        /// <returns>A collection of <see cref="PR3EntryHeader">data entry header</see> objects.</returns>
        public IList<PR3EntryHeader> GetEntryHeaderById(params string[] internalIds)
        {
            // As in the entry overload, unknown IDs are skipped before conversion.
            return _repository.GetById<StoredEntry>(internalIds).Where(x => x != null).Select(x => x.ToEntryHeader()).ToList();
        }

        /// <summary>
        /// Get all entry headers from the database.
        /// </summary>
        /// <returns>A collection of <see cref="PR3EntryHeader">data entry header</see> objects.</returns>
        public IList<PR3EntryHeader> GetAllEntryHeaders()
        {
            // Headers whose conversion yields null are dropped from the list.
            return _repository.GetAll<StoredEntry>().Select(x => x.ToEntryHeader()).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Get IDs of entries with a given declaration/reference.
        /// </summary>
        /// <param name="state">The state that declared the entry.</param>
        /// <param name="stateCode">The state code.</param>
        /// <param name="declarationNumber">The declaration number.</param>
        /// <param name="entryNumber">The entry number.</param>
        /// <returns>An array of IDs of matching entries.</returns>
        public string[] GetEntryIdsByReference(string state, string stateCode, int declarationNumber, int entryNumber)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            string[] result = _repository.DataSource.GetEntryIdsByReference(state, stateCode, declarationNumber, entryNumber);
            // A null result from the data source becomes an empty array, so callers can test
            // Length without a null check.
            return result ?? new string[0];
        }

        /// <summary>
        /// Get all entries that exist in another root and contain a reference with the IDs of the entries in this root.
        /// </summary>
        /// <param name="entryIds">The IDs of this root's entries referenced in updated ones.</param>
        /// <returns>A collection of newly updated <see cref="PR3Entry">entries</see> in this root.</returns>
        public IList<PR3Entry> GetEntriesUpdatedBy(IEnumerable<string> entryIds)
        {
            // Works in two steps: the data source maps the given IDs to the IDs of entries that
            // update them, then the params overload of GetEntryById loads those, skipping any ID
            // with no stored entry. A null entryIds throws from ToArray.
            return GetEntryById(_repository.DataSource.GetEntryIdsUpdatedBy(entryIds.ToArray()).ToArray());
        }

        /// <summary>
        /// Get headers of entries that exist in this Root and match the Data Template and AP Article of the given Entry
        /// but are not referenced by that entry. These entries are candidates for addition to a submission containing the
        /// given entry.
        /// </summary>
        /// <param name="dataTemplate">Codename of the Data Template of which entries are being retrieved.</param>
        /// <param name="entryArticles">The selected AP Articles.</param>
        /// <returns>Headers of entries in this Root that match the Data Template and AP Article but are not referenced by the given Entry.</returns>
        public IList<PR3EntryHeader> GetEntriesEligibleForAdditionToSubmission(string dataTemplate, IEnumerable<string> entryArticles)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            try {    
                // ToList forces the query inside the try, so errors from running it are caught and
                // logged here rather than later in the caller.
                return _repository.DataSource.GetEntriesEligibleForAdditionToSubmission(dataTemplate, entryArticles).Select(o => o.ToEntryHeader()).ToList();
            }
            catch (Exception ex) {
                // The log message joins the article list into one string; afterwards the exception
                // is rethrown so the caller still sees the failure.
                LoggingWrapper.Error(string.Format("Error retrieving Entries matching Data Template {0} and AP Articles {1} from database.",
                                                   dataTemplate,
                                                   string.Join(", ", entryArticles.ToArray())),
                                     ex);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Retrieves all Entries that are not part of any submission
        /// </summary>
        /// <returns></returns>
        public IList<PR3Entry> GetEntriesNotInSubmissions()
        {
            // Every stored entry is loaded and then filtered in memory; an entry counts as outside
            // any submission when its SubmissionID is null or empty.
            return _repository.GetAll<StoredEntry>().Where(e => string.IsNullOrEmpty(e.SubmissionID)).Select(x => x.ToEntry()).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Retrieves all Entries that are not part of any submission
        /// </summary>
        /// <returns></returns>
        public IList<PR3EntryHeader> GetEntryHeadersNotInSubmissions()
        {
            // Uses the same SubmissionID rule as GetEntriesNotInSubmissions, but builds headers.
            return _repository.GetAll<StoredEntry>().Where(e => string.IsNullOrEmpty(e.SubmissionID)).Select(x => x.ToEntryHeader()).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Get all entries that reference a particular entry by its ID.
        /// </summary>
        /// <param name="entryId">The ID of the target entry.</param>
        /// <param name="state">The declared state of the target entry.</param>
        /// <param name="stateCode">The declared state code of the target entry.</param>
        /// <param name="declarationNumber">The declaration number of the target entry.</param>
        /// <param name="entryNumber">The entry number of the target entry.</param>
        /// <returns>A collection of internal IDs of entries that contain a reference to the target entry.</returns>
        public IEnumerable<ReferenceQueryResult> GetEntriesThatReference(string entryId, string state, string stateCode,
            int? declarationNumber, int? entryNumber)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            // Unlike GetEntryIdsByReference, declarationNumber and entryNumber are nullable here
            // and are passed on unchanged.
            return _repository.DataSource.GetEntriesThatReference(entryId, state, stateCode, declarationNumber, entryNumber);
        }

        /// <summary>
        /// Get a collection of states that have declared an entry with a given Data Template.
        /// </summary>
        /// <param name="templateCode">Codename of the Data Template of entries to retrieve.</param>
        /// <returns>A collection of state names as entered by the declaring state.</returns>
        public IEnumerable<LookupValue> GetEntryStates(string templateCode)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            return _repository.DataSource.GetEntryStates(templateCode);
        }

        /// <summary>
        /// Check if a given entry exists in this Root.
        /// </summary>
        /// <param name="internalId">The ID of the entry.</param>
        /// <returns><see lang="true"/> if an entry with this ID is found; <see lang="false"/> otherwise.</returns>
        public bool EntryExists(string internalId)
        {
            if (!_repository.DataSource.IsInTransaction) {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            // Unlike EntryForReferenceByIdExists, errors from this call are not caught.
            return _repository.DataSource.EntryExists(internalId);
        }

        /// <summary>
        /// Check if this Root contains an entry that has a given declaration/reference.
        /// </summary>
        /// <param name="state">The name of the state that declared the entry.</param>
        /// <param name="stateCode">The numeric or alpha state code.</param>
        /// <param name="declarationNumber">The numeric declaration number.</param>
        /// <param name="entryNumber">The numeric entry number.</param>
        /// <returns>True if this Root has such a matching entry; False otherwise.</returns>
        public bool? EntryForExplicitReferenceExists(string state, string stateCode, int declarationNumber, int entryNumber)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            try {
                // The result is tri-state: true or false come from the data source, while null
                // means the check itself threw and was logged, so callers must treat null as
                // unknown rather than as false.
                return _repository.DataSource.ValidateReference(state, stateCode, declarationNumber, entryNumber);
            }
            catch (Exception ex) {
                LoggingWrapper.Error(string.Format("Error validating reference: {0}-{1}-{2}",
                                                   state, declarationNumber, entryNumber), ex);
                return null;
            }
        }

        /// <summary>
        /// Check if this Root contains an entry that has a given ID.
        /// </summary>
        /// <param name="internalId">The ID of the entry.</param>
        /// <returns>True if this Root has a matching entry; False otherwise.</returns>
        public bool? EntryForReferenceByIdExists(string internalId)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            try {
                // Follows the same tri-state contract as EntryForExplicitReferenceExists: null
                // means the lookup threw.
                return _repository.DataSource.ValidateReference(internalId);
            }
            catch (Exception ex) {
                LoggingWrapper.Error(String.Format("Error validating reference by ID: {0}",
                                                   internalId), ex);
                return null;
            }
        }

        /// <summary>
        /// Retrieves the IDs of entries in a given submission.
        /// </summary>
        /// <param name="submissionId">ID value of the submission from which to retrieve entries.</param>
        /// <returns>The IDs of all entries included in the submission.</returns>
        public IEnumerable<string> GetEntryIdsInSubmission(string submissionId)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            return _repository.DataSource.GetEntryIdsInSubmission(submissionId);
        }

        /// <summary>
        /// Output a JSON representation of an entry.
        /// </summary>
        /// <param name="internalId">The ID of the entry to output.</param>
        /// <returns>A JSON string.</returns>
        public string DumpEntry(string internalId)
        {
            // Serialisation to JSON is done by the repository's DumpString, with no transaction
            // check here.
            return _repository.DumpString<StoredEntry>(internalId);
        }

        /// <summary>
        /// Load the entry with the given ID from the the repository.
        /// </summary>
        /// <param name="internalId">The ID of the entry to load.</param>
        /// <returns>The requested <see cref="StoredEntry"/> instance.</returns>
        public StoredEntry GetStoredEntry(string internalId)
        {
            // Returns the stored form rather than a PR3Entry, for callers that need storage-level
            // data.
            return _repository.GetStoredObject<StoredEntry>(internalId);            
        }

        /// <summary>
        /// Retrieves entries removed from a given collection of submissions.
        /// </summary>
        /// <param name="submissionIds">IDs of submissions from which to pull entries that are no longer included.</param>
        /// <param name="currentEntryIds">IDs of entries still in the submissions referenced by the <see cref="submissionIds">submission IDs</see>.</param>
        /// <returns>Entries that are in no submission referenced by <see cref="submissionIds">the given submission IDs</see>.</returns>
        public IEnumerable<StoredEntry> GetEntriesRemovedFromSubmission(IEnumerable<string> submissionIds, IEnumerable<string> currentEntryIds)
        {
            try {
                // Callers receive the data source's sequence as returned; on failure the
                // submission IDs are logged and the exception is rethrown.
                return _repository.DataSource.GetEntriesRemovedFromSubmission(submissionIds, currentEntryIds);
            }
            catch (Exception ex) {
                LoggingWrapper.Error(string.Format("Error retrieving Entries removed from Submission IDs {0} from database.",
                                                   string.Join(", ", submissionIds)),
                                     ex);
                throw;
            }
        }

        /// <summary>
        /// Checks if an entry with the given reference information has been updated.
        /// </summary>
        /// <param name="entryId">The internal ID of the entry.</param>
        /// <param name="state">The declared state.</param>
        /// <param name="stateCode">The state declaration code.</param>
        /// <param name="declarationNumber">The declaration number.</param>
        /// <param name="entryNumber">The entry number.</param>
        /// <returns><c>true</c> if there are entries in this Root that reference this entry; <c>false</c> otherwise.</returns>
        public bool? HasBeenUpdated(string entryId, string state, string stateCode, int? declarationNumber, int? entryNumber)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            try {
                // As with the reference checks, null means the check threw and was logged, while
                // true or false come from the data source.
                return _repository.DataSource.HasBeenUpdated(entryId, state, stateCode, declarationNumber, entryNumber);
            }
            catch (Exception ex) {
                LoggingWrapper.Error(string.Format("Error checking if ID {0} has been updated.", entryId), ex);
                return null;
            }
        }

        /// <summary>
        /// Check Entry references for a particular AP Article.
        /// </summary>
        /// <param name="references">A collection of <see cref="PR3Reference"/> objects to check.</param>
        /// <param name="dataTemplateCode">Codename for the Data Template.</param>
        /// <param name="apArticle">AP Article number.</param>
        /// <param name="defaultDeclaration">Default value for declaration year.</param>
        /// <param name="defaultState">Default value for state name.</param>
        /// <param name="defaultStateCode">Default value for state code.</param>
        /// <returns><see langword="true"/> if no invalid reference is found; <see langword="false"/> otherwise.</returns>
        public bool HasReferenceOfType(IEnumerable<PR3Reference> references, string dataTemplateCode, string apArticle, int? defaultDeclaration = null, string defaultState = null, string defaultStateCode = null)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            try {
                // A failure here is reported as false, which is the same value returned when an
                // invalid reference is found.
                return _repository.DataSource.HasReferenceOfType(references, dataTemplateCode, apArticle, defaultDeclaration, defaultState, defaultStateCode);
            }
            catch (Exception ex) {
                LoggingWrapper.Error(string.Format("Error validating references of type {0}, {1}: {2}", 
                                                   dataTemplateCode, 
                                                   apArticle,
                                                   references != null ? string.Join(", ", references.Select(r => r.ToString()).ToArray()) : string.Empty), 
                                     ex);
                return false;
            }
        }

        /// <summary>
        /// Retrieves the stored references for the given entry.
        /// </summary>
        /// <param name="entry">The <see cref="PR3Entry">entry</see> from which to load references.</param>
        /// <returns>All <see cref="StoredReference">stored references</see> for the <see cref="PR3Entry">given entry</see>.</returns>
        public IEnumerable<StoredReference> GetStoredReferences(PR3Entry entry)
        {
            // This is an iterator, so nothing runs until the caller enumerates; a null entry
            // therefore throws only then. Each StoredReference is given this reader.
            foreach (PR3Reference reference in entry.References)
            {
                yield return new StoredReference(entry.InternalID, reference, this);
            }
        }
        #endregion Retrieve Entries

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here; the call follows the standard dispose pattern for
            // subclasses.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only a transaction this reader opened is disposed, and an outer transaction
                // stays open for its owner.
                if (_trans != null)
                {
                    _trans.Dispose();
                }
            }
        }

        #endregion IDisposable Implementation
    }
}
