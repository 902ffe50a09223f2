/*
 * Reads submissions and submission headers from a DataRepository and answers questions about
 * declaration numbers, submission states and submission history. Like EntryReader, a new reader
 * opens a transaction only when the data source has none, and Dispose closes only a transaction
 * this reader opened. Queries that call the data source directly require an active transaction and
 * throw InvalidOperationException without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    /// <summary>
    /// Dispose the reader when finished, for example with a using block, so that any transaction it
    /// opened is released.
    /// </summary>
    public class SubmissionReader : IDisposable
    {
        #region Fields
        private readonly DataRepository _repository;
        /// <summary>
        /// Non-null only when the constructor started the transaction.
        /// </summary>
        private readonly Transaction _trans;
        #endregion Fields

        /// <summary>
        /// Set up configuration for the data manager.
        /// </summary>
        /// <param name="repository">A <see cref="DataRepository"/> object that specifies the database.</param>
        public SubmissionReader(DataRepository repository)
        {
            _repository = repository;
            if (!_repository.DataSource.IsInTransaction)
            {
                // Open new transaction
                _trans = _repository.StartTransaction();
            }
        }

        #region Retrieve Submissions
        /// <summary>
        /// Get a submission by its internal ID from the database.
        /// </summary>
        /// <param name="internalId">Internal ID of the requested submission.</param>
        /// <returns>A <see cref="PR3Submission"/> with its entries; <see langword="null"/> if no submission exists with that ID.</returns>
        public PR3Submission GetSubmissionById(string internalId)
        {
            var storedSubmission = _repository.GetById<StoredSubmission>(internalId);
            return (!storedSubmission.Any() ? null : storedSubmission.First().ToSubmission(_repository));
        }

        /// <summary>
        /// Get submissions from database identified by given Ids.
        /// </summary>
        /// <param name="internalIds">The internal IDs of the requested submissions.</param>
        /// <returns>A collection of <see cref="PR3Submission"/> objects; unknown IDs are skipped.</returns>
        public IList<PR3Submission> GetSubmissionById(params string[] internalIds)
        {
            return _repository.GetById<StoredSubmission>(internalIds).Where(x => x != null).Select(x => x.ToSubmission(_repository)).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Get all submissions from the database.
        /// </summary>
        /// <returns>A collection of <see cref="PR3Submission"/> objects.</returns>
        public IList<PR3Submission> GetAllSubmissions()
        {
            return _repository.GetAll<StoredSubmission>().Select(x => x.ToSubmission(_repository)).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Get submission headers from database identified by given Ids.
        /// </summary>
        /// <param name="internalIds">The internal IDs of the requested submissions.</param>
        /// <returns>A collection of <see cref="PR3SubmissionHeader">submission header</see> objects.</returns>
        public IList<PR3SubmissionHeader> GetSubmissionHeaderById(params string[] internalIds)
        {
            return _repository.GetById<StoredSubmission>(internalIds).Where(x => x != null).Select(x => x.ToSubmissionHeader()).ToList();
        }

        /// <summary>
        /// Get all submission headers from the database.
        /// </summary>
        /// <returns>A collection of <see cref="PR3SubmissionHeader">submission header</see> objects.</returns>
        public IList<PR3SubmissionHeader> GetAllSubmissionHeaders()
        {
            return _repository.GetAll<StoredSubmission>().Select(x => x.ToSubmissionHeader()).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Get the number of submissions in the database.
        /// </summary>
        public long GetSubmissionCount()
        {
            return _repository.GetCount<StoredSubmission>();
        }

        /// <summary>
        /// Check if a given submission exists in this Root.
        /// </summary>
        /// <param name="internalId">The ID of the submission.</param>
        /// <returns><see langword="true"/> if a submission with this ID is found; <see langword="false"/> otherwise.</returns>
        public bool SubmissionExists(string internalId)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            return _repository.DataSource.SubmissionExists(internalId);
        }

        /// <summary>
        /// Returns the next declaration number in the sequence for the combination of the specified fields.
        /// </summary>
        /// <param name="dataTemplateCode">Codename of the Data Template.</param>
        /// <param name="state">The declaring state.</param>
        /// <param name="stateCode">The state code.</param>
        /// <param name="internalId">ID of the current submission, which is not considered; null for a new one.</param>
        /// <returns>The next free declaration number; 1 when there is none yet.</returns>
        public int GetNextDeclarationNumber(string dataTemplateCode, string state, string stateCode, string internalId)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            var retval = _repository.DataSource.GetNextDeclarationNumber(dataTemplateCode, state, stateCode, internalId);
            return retval <= 0 ? 1 : retval;
        }

        /// <summary>
        /// Retrieves the most recent submitted submission of one of the given articles for a state.
        /// </summary>
        /// <param name="dataTemplateCode">Codename of the Data Template.</param>
        /// <param name="state">The state whose submissions are being checked.</param>
        /// <param name="stateCode">The state code.</param>
        /// <param name="submissionArticleCodes">The submission article codes to look for.</param>
        /// <returns>The last <see cref="PR3Submission"/>; <see langword="null"/> if there is none.</returns>
        public PR3Submission GetLastSubmissionForType(string dataTemplateCode, string state, string stateCode, string[] submissionArticleCodes)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            var stored = _repository.DataSource.GetLastSubmissionForType(dataTemplateCode, state, stateCode, submissionArticleCodes);
            return stored == null ? null : stored.ToSubmission(_repository);
        }

        /// <summary>
        /// Get a collection of states that have declared a submission with a given Data Template.
        /// </summary>
        /// <param name="templateCode">Codename of the Data Template; null for all templates.</param>
        /// <returns>A collection of states (Key is the state code, Description the state name).</returns>
        public IEnumerable<LookupValue> GetSubmissionStates(string templateCode)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            return _repository.DataSource.GetSubmissionStates(templateCode);
        }

        /// <summary>
        /// Retrieves the submissions for the submission history report.
        /// </summary>
        /// <param name="dataTemplate">Codename of the Data Template.</param>
        /// <param name="startDate">Earliest submission date.</param>
        /// <param name="endDate">Latest submission date.</param>
        /// <param name="statusFilter">Which statuses to include.</param>
        /// <param name="states">The states to include; null or empty for all.</param>
        /// <param name="plugin">The plugin of the Data Template, used for article descriptions.</param>
        /// <returns>A collection of <see cref="PastSubmission"/> objects.</returns>
        public IEnumerable<PastSubmission> GetSubmissionHistory(string dataTemplate, DateTime startDate, DateTime endDate, SubmissionHistoryStatusFilter statusFilter, IEnumerable<string> states, DataTemplatePluginBase plugin)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            // Headers carry the declarations (reporting periods) and the declaration numbers text,
            // which is all a PastSubmission needs; ToList runs the query while the transaction is open.
            return _repository.DataSource.GetSubmissionsForHistory(dataTemplate, startDate, endDate, statusFilter, states)
                              .Select(s => new PastSubmission(s.ToSubmissionHeader(), plugin, s.ExistingDeclarationArticles))
                              .ToList();
        }
        #endregion Retrieve Submissions

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only a transaction this reader opened is disposed.
                if (_trans != null)
                {
                    _trans.Dispose();
                }
            }
        }

        #endregion IDisposable Implementation
    }
}
