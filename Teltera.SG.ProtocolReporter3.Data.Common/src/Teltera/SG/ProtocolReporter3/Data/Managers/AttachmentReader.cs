/*
 * Copies a stored attachment into a stream that the caller provides. It works inside a transaction
 * that it opens only when none is running, and it releases that transaction on Dispose.
 */
using System;
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    public class AttachmentReader : IDisposable
    {
        private readonly DataRepository _repository;
        private readonly Transaction _trans;

        public AttachmentReader(DataRepository repository)
        {
            _repository = repository;

            if (_repository.DataSource.IsInTransaction == false)
            {
                _trans = _repository.StartTransaction();
            }
        }

        public void RetrieveAttachment(string internalId, Stream stream)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            // The data source writes into the caller's stream, which is neither reset nor closed
            // here. A false result becomes an AttachmentException carrying the id, so a missing
            // attachment is never returned as an empty read.
            if (!_repository.DataSource.RetrieveAttachment(internalId, stream))
            {
                throw new AttachmentException(internalId, "Attachment not found");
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
