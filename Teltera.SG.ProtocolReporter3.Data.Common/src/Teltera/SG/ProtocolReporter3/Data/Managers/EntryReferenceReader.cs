/*
 * Reads stored entry references and runs the data source's bulk-update reference check, inside a
 * transaction that this object opens only when none is already running. The constructor decides
 * whether the object owns that transaction, and Dispose releases it, so callers should make their
 * calls inside a using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    public class EntryReferenceReader : IDisposable
    {
        private readonly DataRepository _repository;
        /// <summary>
        /// Set only when the constructor opened the transaction. It stays null when an outer
        /// transaction was already running, so Dispose leaves that one alone.
        /// </summary>
        private readonly Transaction _trans;

        public EntryReferenceReader(DataRepository repository)
        {
            _repository = repository;

            if (_repository.DataSource.IsInTransaction == false)
            {
                _trans = _repository.StartTransaction();
            }
        }

        public StoredReference GetStoredReferenceByFromId(string entryInternalId)
        {
            // FirstOrDefault gives the default value when no reference starts at this entry, and
            // the first one when more than one does.
            return _repository.GetAllStoredObjects<StoredReference>().FirstOrDefault(r => (r.FromInternalID == entryInternalId));
        }

        public bool? ValidateMulitipleUpdateReferences(string internalId, IEnumerable<PR3Reference> references,
            string defaultState, string defaultStateCode, int? defaultDeclarationNumber, out List<StoredReference> otherReferences)
        {
            otherReferences = null;

            try
            {
                List<StoredReference> validatedReferences;
                var result = _repository.DataSource.ValidateMultipleUpdateReferences(internalId, references, defaultState, defaultStateCode, defaultDeclarationNumber, out validatedReferences);
                // Only when the check returns false are the references it reported handed back
                // through otherReferences. On true they stay null.
                if (result == false)
                {
                    otherReferences = validatedReferences;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into a null result, so callers must treat null
                // as neither a pass nor a fail.
                LoggingWrapper.Error(string.Format("Error validating duplicate references by ID: {0}", internalId), ex);
                return null;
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
