/*
 * Saves and deletes stored entry references. It opens its own transaction only when none is
 * active. Every write method refuses to run unless some transaction is active when it is called,
 * whether its own or an outer one. Dispose ends only a transaction that this object started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    public class EntryReferenceManager : IDisposable
    {
        private readonly DataRepository _repository;
        private readonly Transaction _trans;

        public EntryReferenceManager(DataRepository repository)
        {
            this._repository = repository;
            // start transaction if no other transaction is in progress
            if (_repository.DataSource.IsInTransaction == false)
            {
                _trans = repository.StartTransaction();
            }
        }
        
        public void AddEntryReferences(List<StoredReference> references, List<Exception> exceptions)
        {
            // The check runs at call time because an outer transaction that the constructor saw
            // may have ended since then.
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            // Unlike the overload below, this one saves through the data source directly and hands
            // it the caller's exceptions list.
            _repository.DataSource.Save<Common.Storage.StoredReference>(references, exceptions);
        }
        
        public void AddEntryReferences(List<StoredReference> references)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            // This overload takes no exceptions list and saves through SaveWithReplace instead.
            _repository.SaveWithReplace<StoredReference>(references.ToArray());
        }

       /// <summary>
       /// The ids given are the entries the references start from, not the references' own ids.
       /// Every stored reference whose FromInternalID matches is looked up and deleted by its own
       /// InternalID. For example, passing "E1" deletes references R1 and R2 if both have
       /// FromInternalID "E1".
       /// </summary>
       public void DeleteEntryReferences(params string[] internalIds)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            LoggingWrapper.Debug("Deleting Entry References with IDs {0}", string.Join(", ", internalIds));
            _repository.DeleteById<StoredReference>(_repository.GetAll<StoredReference>().Where(r=> r.FromInternalID.In(internalIds)).Select(r=>r.InternalID).ToArray());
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
