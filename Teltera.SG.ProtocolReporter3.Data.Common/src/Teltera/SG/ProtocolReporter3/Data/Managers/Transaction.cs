/*
 * Scopes one database transaction on a repository's data source. The constructor starts the
 * transaction, records the creating thread's id and resets the repository's wait handle. Commit or
 * Rollback settle the transaction, and Dispose ends it.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using System;
using System.Threading;

namespace Teltera.SG.ProtocolReporter3.Data.Managers {
  public class Transaction: IDisposable {
    DataRepository _repository;
    internal int ThreadId;

    internal Transaction(string filename, DataRepository repository) {
      _repository = repository;
      LoggingWrapper.Debug("Opening database transaction");
      _repository.DataSource.StartTransaction();
      ThreadId = Thread.CurrentThread.ManagedThreadId;
      _repository.TransactionWaitHandler.Reset();
    }

    public void Commit() {
      LoggingWrapper.Debug("Committing database transaction");
      _repository.DataSource.Commit();
    }

    public void Rollback() {
      LoggingWrapper.Debug("Rolling back database transaction");
      _repository.DataSource.Rollback();
    }

    public void Dispose() {
      LoggingWrapper.Debug("Closing database transaction");
      try {
        _repository.DataSource.EndTransaction();
      } finally {
        // A failed commit has rolled back; the repository is free for the next transaction.
        _repository.SetTransactionToNull();
        // The handle is signalled only after the repository's transaction is cleared. Because this
        // sits in the finally block, the handle is set again even when ending the transaction
        // throws.
        _repository.TransactionWaitHandler.Set();
      }
    }
  }
}
