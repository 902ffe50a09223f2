/*
 * Wraps a data repository's data source with read-only checks used while validating. On
 * construction it starts a transaction only if the data source is not already in one, and
 * disposing the reader ends only that transaction. Most checks forward to the data source and turn
 * any exception into a logged fallback: 1 for the next number, null for the tri-state checks,
 * false for the reference-type check. Callers should therefore read null as "could not be
 * determined" rather than as a pass or a fail. Entry headers and the last submission are loaded
 * through the repository and converted to PR3 types, with no exception handling.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Managers
{
    /// <summary>
    /// Class that manages all access to the database for reading (not writing) entries. Specifically, it is used when validating data.
    /// </summary>
    public class ValidationReader : IDisposable
    {
        private readonly DataRepository _repository;
        /// <summary>
        /// Set only when this reader started the transaction itself; it stays null when one was
        /// already open, so disposal never ends a transaction owned by another object.
        /// </summary>
        private readonly Transaction _trans;

        /// <summary>
        /// Constructs a validation reader and starts a transaction if one has not been started already.
        /// </summary>
        /// <param name="repository">The data repository from which to read.</param>
        public ValidationReader(DataRepository repository)
        {
            // With a null repository no transaction is started, but every read method dereferences
            // _repository, so those methods need a non-null repository.
            _repository = repository;
            //start a transaction if we don't already have one
            if (_repository != null && !_repository.DataSource.IsInTransaction)
            {
                _trans = _repository.StartTransaction();
            }
        }

        /// <summary>
        /// Gets the entries with the specified internal IDs
        /// </summary>
        /// <param name="internalIds"></param>
        /// <returns></returns>
        public IList<PR3EntryHeader> GetEntryHeaderById(params string[] internalIds)
        {
            // Null results from GetById are dropped, so the list can be shorter than the ID array
            // and positions need not line up with it. Database errors are not caught here and
            // reach the caller.
            return _repository.GetById<StoredEntry>(internalIds).Where(x => x != null).Select(x => x.ToEntryHeader()).ToList();
        }

        /// <summary>
        /// Returns the next declaration number in the sequence for the combination of the specified fields.
        /// </summary>
        /// <param name="dataTemplateCode"></param>
        /// <param name="state"></param>
        /// <param name="stateCode"></param>
        /// <param name="internalId"></param>
        /// <returns></returns>
        public int GetNextDeclarationNumber(string dataTemplateCode, string state = null, string stateCode = null, string internalId = null)
        {
            try
            {
                var retval = _repository.DataSource.GetNextDeclarationNumber(dataTemplateCode, state, stateCode, internalId);
                // A non-positive value from the data source is raised to 1, so the sequence starts
                // at 1: a result of 0 or -3 gives 1, while 7 stays 7.
                return retval <= 0 ? 1 : retval;
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error("Error getting next declaration number from database", ex);
                // A failure also gives 1, so the caller cannot tell a database error from an empty
                // sequence; the error is only logged.
                return 1;
            }
        }

        /// <summary>
        /// Determine whether the range of declaration numbers in the submission are valid. With the following rules:
        ///   * Check for duplicates in the file itself
        ///   * Check for gaps in die sequence, across the entire submission
        ///   * Check that no declaration numbers conflict
        /// </summary>
        /// <param name="dataTemplateCode"></param>
        /// <param name="state"></param>
        /// <param name="stateCode"></param>
        /// <param name="submissionId"></param>
        /// <param name="startingDeclarationNumber"></param>
        /// <param name="declarationCount"></param>
        /// <returns></returns>
        public bool? AreDeclarationNumbersValid(string dataTemplateCode, string state, string stateCode, string submissionId, int startingDeclarationNumber, int declarationCount)
        {
            // An empty range counts as valid without querying the database. Only a count of
            // exactly zero takes this shortcut; any other count, including a negative one, goes to
            // the data source.
            if (declarationCount == 0) return true;
            try
            {
                return _repository.DataSource.IsDeclarationNumberValid(dataTemplateCode, state, stateCode, submissionId, startingDeclarationNumber, declarationCount);
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error("Error testing declaration number against database", ex);
                // Null means the check could not run, as distinct from false, which means the
                // numbers are invalid.
                return null;
            }
        }

        /// <summary>
        /// Get the ideal starting declaration number for a submission, given the starting declaration number, and the count.
        /// </summary>
        /// <param name="dataTemplateCode"></param>
        /// <param name="state"></param>
        /// <param name="stateCode"></param>
        /// <param name="submissionId"></param>
        /// <param name="startingDeclarationNumber"></param>
        /// <param name="declarationCount"></param>
        /// <returns></returns>
        public int? ValidateDeclarationNumberGap(string dataTemplateCode, string state, string stateCode, string submissionId, int startingDeclarationNumber, int declarationCount)
        {
            try
            {
                // The data source's result is returned unchanged, and null is also the error
                // result, so a null here does not show whether the query ran.
                return _repository.DataSource.ValidateDeclarationNumberGap(dataTemplateCode, state, stateCode, submissionId, startingDeclarationNumber, declarationCount);
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error("Error testing declaration number against database", ex);
                return null;
            }
        }

        /// <summary>
        /// Tests the specified reference pieces against the database to determine whether the entry actually exists.
        /// </summary>
        /// <param name="state">The state prefix in the reference to test</param>
        /// <param name="stateCode">The state prefix in the reference to test.</param>
        /// <param name="declarationNumber">The declaration number in the reference to test</param>
        /// <param name="entryNumber">The entry number in the reference to test</param>
        /// <returns></returns>
        public bool? ValidateReference(string state, string stateCode, int declarationNumber, int entryNumber)
        {
            try
            {
                return _repository.DataSource.ValidateReference(state, stateCode, declarationNumber, entryNumber);
            }
            catch (Exception ex)
            {
                // The logged reference includes state, declaration number and entry number, but
                // not stateCode.
                LoggingWrapper.Error(string.Format("Error validating reference: {0}-{1}-{2}", state, declarationNumber, entryNumber), ex);
                return null;
            }
        }

        /// <summary>
        /// Tests the existence of an entry with the specified ID.
        /// </summary>
        /// <param name="internalId">The ID to test</param>
        /// <returns></returns>
        public bool? ValidateReference(string internalId)
        {
            try
            {
                return _repository.DataSource.ValidateReference(internalId);
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error(string.Format("Error validating reference by ID: {0}", internalId), ex);
                return null;
            }
        }

        /// <summary>
        /// Tests to ensure that none of the specified references exist outside the entry with the specified internal ID.
        /// </summary>
        /// <param name="internalId"></param>
        /// <param name="references"></param>
        /// <param name="defaultState"></param>
        /// <param name="defaultStateCode"></param>
        /// <param name="defaultDeclarationNumber"></param>
        /// <param name="otherReferences"></param>
        /// <returns></returns>
        public bool? ValidateMulitipleUpdateReferences(string internalId, IEnumerable<PR3Reference> references, string defaultState, string defaultStateCode, int? defaultDeclarationNumber, out List<StoredReference> otherReferences)
        {
            // Assigned first so the out parameter is set on every path, including the exception
            // path.
            otherReferences = null;
            try
            {
                List<StoredReference> or;
                var retVal = _repository.DataSource.ValidateMultipleUpdateReferences(internalId, references, defaultState, defaultStateCode, defaultDeclarationNumber, out or);
                // The conflicting references gathered by the data source are passed out only on a
                // definite false; on true or null the caller receives null.
                if(retVal == false && retVal != null)
                {
                    otherReferences = or;
                }

                return retVal;
            }
            catch (Exception ex)
            {
                LoggingWrapper.Error(string.Format("Error validating duplicate references by ID: {0}", internalId), ex);
                return null;
            }
        }

        /// <summary>
        /// Returns true if the specified references contain at least one reference to an entry of the specified data template code.
        /// </summary>
        /// <param name="references"></param>
        /// <param name="dataTemplateCode"></param>
        /// <param name="apArticle"></param>
        /// <param name="defaultDeclaration"></param>
        /// <param name="defaultState"></param>
        /// <param name="defaultStateCode"></param>
        /// <returns></returns>
        public bool HasReferenceOfType(IEnumerable<PR3Reference> references, string dataTemplateCode, string apArticle, int? defaultDeclaration = null, string defaultState = null, string defaultStateCode = null)
        {
            try
            {
                // Any failure returns false, so a database error looks the same to the caller as
                // finding no reference of the requested type.
                return _repository.DataSource.HasReferenceOfType(references,dataTemplateCode, apArticle, defaultDeclaration, defaultState, defaultStateCode);
            }
            catch (Exception ex)
            {
                // The references are joined with their ToString text for the log; a null sequence
                // is logged as an empty string.
                LoggingWrapper.Error(string.Format("Error validating references of type {0}, {1}: {2}", dataTemplateCode, apArticle, (references != null)?string.Join(", ", references.Select(r => r.ToString()).ToArray()):string.Empty), ex);
                return false;
            }

        }

        /// <summary>
        /// Returns the last submission of the specified type and possibly state, from the database, to use as the previous submission for the given submission.
        /// </summary>
        /// <param name="dataTemplate">The data template involved (AF, IR)</param>
        /// <param name="state">The state whose submissions are being checked</param>
        /// <param name="stateCode">The state whose submissions are being checked</param>
        /// <param name="submissionArticleCodes">The article codes to which to check for this state</param>
        /// <returns></returns>
        public PR3Submission GetLastSubmissionForType(string dataTemplate, string state, string stateCode, string[] submissionArticleCodes)
        {
            // Exceptions are not caught here. A null stored submission returns null; otherwise the
            // repository is passed into the conversion to a PR3Submission.
            var stored = _repository.DataSource.GetLastSubmissionForType(dataTemplate, state, stateCode, submissionArticleCodes);
            return stored == null ? null : stored.ToSubmission(_repository);
        }

        /// <summary>
        /// Ends only the transaction started by the constructor; the repository itself is left
        /// open.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_trans != null) _trans.Dispose();
            }
        }
    }
}
