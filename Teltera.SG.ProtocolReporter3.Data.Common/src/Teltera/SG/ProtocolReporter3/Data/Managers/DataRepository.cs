/*
 * Keeps one process-wide repository over a single data provider, created by Initialize and reached
 * through Current. Building it prepares the provider and then writes a lock file. Dispose releases
 * the transaction, the wait handle and the provider, deletes the lock file and clears the static
 * instance. Every read, save and delete needs a transaction from StartTransaction first, and only
 * one transaction object is held at a time. Save and delete gather provider errors into a list and
 * throw them together, while reads log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System.Threading;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    /// <summary>
    /// Basic data controller.  Should only be used with synchroous code, uses just 1 database connection.
    /// </summary>
    public class DataRepository : IDisposable
    {
        private const string INTERNAL_ID = "InternalID";

        /// <summary>
        /// Disposing the old instance also deletes its lock file and clears _current, so if the new
        /// constructor throws, no instance remains and IsInitialized is false.
        /// </summary>
        public static void Initialize(IPR3DataProvider provider)
        {
            if(_current != null)
            {
                _current.Dispose(); 
            }
            _current = new DataRepository(provider);
        }

        public static bool IsInitialized { get { return _current != null; } }

        private static DataRepository _current = null;
        /// <summary>
        /// Throws until Initialize has run, and again after any instance's Dispose has cleared the
        /// static slot.
        /// </summary>
        public static DataRepository Current
        {
            get
            {
                if(_current == null)
                {
                    throw new InvalidOperationException("Call DataRepository.Initialize before calling Current."); 
                }
                return _current;
            }
        }

        /// <summary>
        /// Set only by StartTransaction and cleared only by SetTransactionToNull or a new instance;
        /// the data methods check only that it is non-null, not which thread opened it.
        /// </summary>
        private Transaction _transaction = null;

        #region Referenced From ITransactionContext
        /// <summary>
        /// How long we wait to create a transaction (which we wil signal when it's done).
        /// </summary>
        private const int transactionWaitTimeout = 10000;

        /// <summary>
        /// Serializes StartTransaction callers, including any time spent waiting on the handle
        /// below.
        /// </summary>
        private object _transactionCreationLock = new object();
        /// <summary>
        /// Created signaled, so WaitOne returns at once unless a holder of TransactionWaitHandler
        /// resets it; this class never sets or resets it.
        /// </summary>
        private ManualResetEvent _transactionWaitHandler = new ManualResetEvent(true);

        #endregion

        private IPR3DataProvider _dataSource = null;
        public IPR3DataProvider DataSource { get { return _dataSource; } }
        public ManualResetEvent TransactionWaitHandler { get { return _transactionWaitHandler; } }

        




        public DataRepository(IPR3DataProvider dataSource)
        {
            
            _dataSource = dataSource;

            LoggingWrapper.Info("Creating DataRepository for database {0}", _dataSource.DatabasePath);

            DataRepositoryLocker = new DataRepositoryLocker(_dataSource.LockFilename);
            // Prepare first: it creates the database folder the lock file goes into.
            _dataSource.Prepare();
            // Lock writes the file unconditionally, replacing any existing lock instead of
            // refusing to open; an IO or access error from it escapes this constructor.
            DataRepositoryLocker.Lock();
        }

        public DataRepositoryLocker DataRepositoryLocker { get; private set; }

        /// <summary>
        /// Clears the reference without disposing the transaction or signaling the wait handle, so
        /// the next StartTransaction can proceed.
        /// </summary>
        public void SetTransactionToNull()
        {
            _transaction = null; 
        }

        /// <summary>
        /// After the transaction, handle and provider are disposed, the lock file is deleted and
        /// the static slot is cleared, so Current throws afterwards.
        /// </summary>
        public void Dispose()
        {
            if(_transaction != null)
            {
                _transaction.Dispose(); 
            }
            if (_transactionWaitHandler != null)
            {
                _transactionWaitHandler.Dispose();
            }
            if(_dataSource != null)
            {
                _dataSource.Dispose(); 
            }

            DataRepositoryLocker.Unlock();
            _current = null;
        }


        /// <summary>
        /// If thread 7 calls while thread 5's transaction is open, thread 7 waits up to 10000 ms
        /// for the handle and then checks again; if the transaction is still set, it throws. A
        /// second call on the thread that owns the transaction throws at once.
        /// </summary>
        public Transaction StartTransaction()
        {
            lock (_transactionCreationLock)
            {

                //if there is a transaction created on a different thread, we wait a certain timeout for it finish.
                if (_transaction != null)
                {
                    if (_transaction.ThreadId != Thread.CurrentThread.ManagedThreadId)
                    {
                        _transactionWaitHandler.WaitOne(transactionWaitTimeout);
                    }

                }
                //If the transition still exists (same thread or nothing happened in the wait), throw an exception.
                if (_transaction != null)
                {
                    throw new InvalidOperationException("A transaction is already open on this database.");
                }

                _transaction = new Transaction(_dataSource.DatabasePath, this);
                return _transaction;
            }
        }

        /// <summary>
        /// Save objects if they do not already exist in the database, replace if they do
        /// </summary>
        /// <typeparam name="TContainer"></typeparam>
        /// <param name="objs"></param>
        public void SaveWithReplace<TContainer>(params TContainer[] objs) where TContainer : StoredBase
        {
            if(_transaction == null)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database."); 
            }

            // The provider adds failures to this list instead of throwing, and any entry makes the
            // whole call fail; this method does no rollback of its own.
            List<Exception> exceptions = new List<Exception>();

            _dataSource.Save(objs, exceptions);
            if (exceptions.Count > 0)
            {

                throw new AggregateException(exceptions);
            }


        }

        public IEnumerable<TContainer> GetAll<TContainer>() where TContainer : StoredBase
        {
            if (_transaction == null)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            IEnumerable<TContainer> allobjs = null;
            try
            {
                // Only exceptions raised by this call are logged; the sequence is returned as is,
                // so errors during later enumeration pass through unlogged.
                allobjs = _dataSource.GetAll<TContainer>();
            }
            catch (Exception e)
            {
                LoggingWrapper.Error(string.Format("Error retrieving all objects of type {0}", typeof(TContainer).FullName), e);
                throw; 
            }

            return allobjs;
        }

        public long GetCount<TContainer>() where TContainer : StoredBase
        {
            if (_transaction == null)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            long count = 0;
            try
            {
                count = _dataSource.GetCount<TContainer>();
            }
            catch (Exception e)
            {
                LoggingWrapper.Error(string.Format("Error counting all objects of type {0}", typeof(TContainer).FullName), e);
                throw;

            }

            return count;
        }

        public IList<TContainer> GetById<TContainer>(params string[] internalIds) where TContainer : StoredBase
        {
            if (_transaction == null)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            List<TContainer> retrieved = new List<TContainer>();

            try
            {
                // Copies the provider's results into a new list; the log message below prints null
                // ids as an empty list.
                retrieved.AddRange(_dataSource.GetById<TContainer>(internalIds));
            }
            catch (Exception e)
            {
                LoggingWrapper.Error(string.Format("Error retrieving {0} with ID {1} from database.", typeof(TContainer).FullName, string.Join(", ", internalIds ?? new string[0])), e);
                throw;
            }

            return retrieved;
        }

        public void DeleteById<TContainer>(params string[] internalIds) where TContainer : StoredBase
        {
            // An empty id list returns before the transaction check, so deleting nothing succeeds
            // even with no open transaction.
            if (internalIds.Count() == 0)
            {
                return; 
            }

            if (_transaction == null)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            List<Exception> exceptions = new List<Exception>();

            _dataSource.DeleteById<TContainer>(internalIds, exceptions);
            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// Goes through GetById, so it needs an open transaction; returns the first match's
        /// serialized form, or null when the id matches nothing.
        /// </summary>
        public string DumpString<TContainer>(string internalId) where TContainer : StoredBase
        {
            IList<TContainer> all = this.GetById<TContainer>(internalId);
            if(!all.Any())
            {
                return null; 
            }

            return all.First().SerializedObject; 
        }

        #region Pull operations



        /// <summary>
        /// Gets all records of this type in the container table.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IList<T> GetAllStoredObjects<T>() where T : StoredBase
        {
            // ToArray reads the whole sequence before returning, so the caller gets a fixed array
            // rather than a lazy sequence.
            return this.GetAll<T>().ToArray();
        }


        /// <summary>
        /// Gets the first record of this type with the given id in the container table, or null if there is none.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="internalId"></param>
        /// <returns></returns>
        public T GetStoredObject<T>(string internalId) where T : StoredBase
        {

            // Returns null when no record has the id; when several do, only the first one the
            // provider returned is used.
            return this.GetById<T>(internalId).FirstOrDefault();
        }

        #endregion
    }
}
