using System;
using System.IO;
using System.Linq;
using SQLite;
using System.Collections.Generic;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Data.Storage.DataSources
{
    public class SqliteSource : IPR3DataProvider, IDisposable
    {
        #region Nested classes
        private class StringResult
        {
            public string String { get; set; }
        }
        #endregion

        private SQLiteConnection _db;
        private string _databasePath;
        private const int PARAMETER_BATCH = 500;

        public string DatabasePath { get { return _databasePath; } }
        public string LockFilename { get { return String.Format("{0}.lock", Path.GetFullPath(_databasePath)); } }

        public SqliteSource(string databasePath)
        {
            _databasePath = databasePath;
        }

        public void Dispose()
        {
            if (_db != null)
                _db.Dispose();
        }

        /// <summary>
        /// Prepare the database file and tables.
        /// </summary>
        public void Prepare()
        {
            //If the database directory doesn't exist, make it
            String fullPath = Path.GetFullPath(_databasePath);

            CreateDirectoryIfNotExist(fullPath);
            CreateDatabase(fullPath);
            CreateTables();
            DeleteUnusedAttachments();
            DefragmentDatabase();
            CreateLastGoodBackup(fullPath);
        }

        /// <summary>
        /// Creates the table structure.
        /// </summary>
        private void CreateTables()
        {
            _db.CreateTable<PR3DatabaseSettings>();
            this.GetVersion();

            _db.CreateTable<StoredEntry>();
            _db.CreateTable<StoredSubmission>();
            _db.CreateTable<StoredReference>();

            _db.CreateTable<StoredAttachment>();
            _db.CreateTable<AttachmentRefCount>();

            this.SetVersion(typeof(IPR3DataProvider).Assembly.GetName().Version);

        }

        private void CreateDatabase(string fullPath)
        {
            _db = new SQLiteConnection(fullPath, storeDateTimeAsTicks: false);
        }

        /// <summary>
        /// Create the database directory if it doesn't exist.
        /// </summary>
        /// <param name="fullPath">The full path to the working directory.</param>
        private void CreateDirectoryIfNotExist(string fullPath)
        {
            string dir = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// Defragments the database. See https://www.sqlite.org/lang_vacuum.html
        /// </summary>
        private void DefragmentDatabase()
        {
            _db.Execute("VACUUM");
        }

        private void CreateLastGoodBackup(string databasePath)
        {
            string dbBakPath = string.Format("{0}.bak", databasePath);
            File.Copy(databasePath, dbBakPath, true);
        }

        /// <summary>
        /// Commits changes to the database.
        /// </summary>
        public void Commit()
        {
            try
            {
                if (_db.IsInTransaction)
                    _db.Commit();
            }
            catch(SQLiteException ex)
            {
                LoggingWrapper.Error("Could not commit transaction", ex);
                throw;
            }
        }

        /// <summary>
        /// Rolls the current database transaction back to its beginning state.
        /// </summary>
        public void Rollback()
        {
            _db.Rollback();
        }

        /// <summary>
        /// Save a list of database records of the specified type. Regardless of whether if changed or not.
        /// </summary>
        /// <typeparam name="TContainer">The type of container.</typeparam>
        /// <param name="objects">The objects.</param>
        /// <param name="exceptions">This can be null. Adds any exceptions that happen as part of the operation.</param>
        public void Save<TContainer>(IEnumerable<TContainer> objects, List<Exception> exceptions) where TContainer : StoredBase
        {
            foreach (TContainer obj in objects)
            {
                object temp = obj;
                if (temp is StoredEntry)
                {
                    StoredEntry go = temp as StoredEntry;
                    if (go != null)
                    {
                        _db.InsertOrReplace(go);
                        go.WasSaved();
                    }
                }
                if (temp is StoredSubmission)
                    _db.InsertOrReplace((StoredSubmission)temp);
                if (temp is StoredReference)
                    _db.InsertOrReplace((StoredReference)temp);
            }
        }

        /// <summary>
        /// Save a database record of the specified type and mark it as saved.
        /// </summary>
        /// <typeparam name="TContainer">The type of container.</typeparam>
        /// <typeparam name="T">The type of object being stored.</typeparam>
        /// <param name="obj">The object.</param>
        public void SaveIfChanged<TContainer, T>(TContainer obj) where TContainer : HashedStoredBase<T>, new() where T : class, IDeclarationData
        {
            _db.InsertOrReplace(obj);
            obj.WasSaved();
        }

        /// <summary>
        /// Gets the specified submission's entry pointers.
        /// </summary>
        /// <param name="submission">The submission.</param>
        private void PopulateSubmissionEntryPointers(StoredSubmission submission)
        {
            submission.EntryPointers = _db.CreateCommand("SELECT InternalID as EntryID, EntryNumber, DeclarationNumber, DeclarationID FROM Entries WHERE SubmissionID = ?", submission.InternalID).ExecuteQuery<StoredEntryPointer>().ToArray();
            submission.EntryCount = submission.EntryPointers.Count();
        }

        /// <summary>
        /// Gets all items of the specified type from the database.
        /// </summary>
        /// <typeparam name="TContainer">The type of container.</typeparam>
        public IEnumerable<TContainer> GetAll<TContainer>() where TContainer : StoredBase
        {
            if (typeof(TContainer) == typeof(StoredEntry))
            {
                return (from item in _db.Table<StoredEntry>() select item).ToList().Cast<TContainer>();
            }
            else if(typeof(TContainer) == typeof(StoredSubmission))
            {
                List<StoredSubmission> list = (from item in _db.Table<StoredSubmission>() select item).ToList();
                foreach (StoredSubmission submission in list)
                    PopulateSubmissionEntryPointers(submission);
                return list.Cast<TContainer>();
            }
            else if(typeof(TContainer) == typeof(StoredReference))
            {
                return (from item in _db.Table<StoredReference>() select item).ToList().Cast<TContainer>();
            }
            return null;
        }

        /// <summary>
        /// Gets the count of objects of the specified type from the database.
        /// </summary>
        public long GetCount<TContainer>() where TContainer : StoredBase
        {
            if (typeof(TContainer) == typeof(StoredEntry))
            {
                return _db.Table<StoredEntry>().Count();
            }
            else if (typeof(TContainer) == typeof(StoredSubmission))
            {
                return _db.Table<StoredSubmission>().Count();
            }
            else if (typeof(TContainer) == typeof(StoredReference))
            {
                return _db.Table<StoredReference>().Count();
            }
            return 0;
        }

        /// <summary>
        /// Gets objects of the specified type from the database with the specified internal IDs.
        /// </summary>
        /// <typeparam name="TContainer">The type of container.</typeparam>
        /// <param name="internalIds">The internal IDs of the objects to retrieve.</param>
        public IList<TContainer> GetById<TContainer>(IEnumerable<string> internalIds) where TContainer : StoredBase
        {
            if (typeof(TContainer) == typeof(StoredEntry))
            {
                return (from item in BatchExecuteQuery<StoredEntry>("SELECT * FROM Entries WHERE InternalID in ({0})", internalIds)
                        select item).ToList().Cast<TContainer>().ToList();
            }
            else if (typeof(TContainer) == typeof(StoredSubmission))
            {
                List<StoredSubmission> list = (from item in BatchExecuteQuery<StoredSubmission>("SELECT * FROM Submissions WHERE InternalID in ({0})", internalIds) select item).ToList();
                foreach (StoredSubmission submission in list)
                    PopulateSubmissionEntryPointers(submission);
                return list.Cast<TContainer>().ToList();
            }
            else if (typeof(TContainer) == typeof(StoredReference))
            {
                return (from item in BatchExecuteQuery<StoredReference>("SELECT * FROM EntryReferences WHERE InternalID in ({0})", internalIds) select item).ToList().Cast<TContainer>().ToList();
            }
            return null;
        }

        public void DeleteById<TContainer>(IEnumerable<string> internalIds, List<Exception> exceptions) where TContainer : StoredBase
        {
            if (typeof(TContainer) == typeof(StoredEntry))
            {
                BatchExecuteNonQuery("DELETE FROM Entries WHERE InternalID IN ({0})", internalIds);
                return;
            }
            if (typeof(TContainer) == typeof(StoredSubmission))
            {
                BatchExecuteNonQuery("DELETE FROM Submissions WHERE InternalID IN ({0})", internalIds);
                return;
            }
            if (typeof(TContainer) == typeof(StoredReference))
            {
                BatchExecuteNonQuery("DELETE FROM EntryReferences WHERE InternalID IN ({0})", internalIds);
                return;
            }
        }

        public bool IsInTransaction { get { return _db.IsInTransaction; } }

        /// <summary>
        /// Begin a transaction. Not currently thread safe.
        /// </summary>
        public void StartTransaction()
        {
            if (!_db.IsInTransaction)
                _db.BeginTransaction();
        }

        /// <summary>
        /// Commits the current transaction, if one is in place.
        /// </summary>
        public void EndTransaction()
        {
            try
            {
                if (_db.IsInTransaction)
                    _db.Commit();
            }
            catch (SQLiteException ex)
            {
                LoggingWrapper.Error("Could not commit transaction", ex);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the stored entries of the specified articles and data template that are not part of a submission.
        /// </summary>
        /// <param name="dataTemplate">The data template code.</param>
        /// <param name="entryArticles">The entry articles.</param>
        public IList<StoredEntry> GetEntriesEligibleForAdditionToSubmission(string dataTemplate, IEnumerable<string> entryArticles)
        {
            return BatchExecuteQuery<StoredEntry>("SELECT Entries.* FROM Entries " +
                "WHERE APArticle IN ({0}) AND DataTemplateCode = ? AND (SubmissionID IS NULL OR SubmissionID = '')", entryArticles, dataTemplate).ToList();
        }

        /// <summary>
        /// Gets all submissions that contain entries with the specified internal ids.
        /// </summary>
        /// <param name="entryIds">The entry ids.</param>
        public IList<StoredSubmission> GetContainingStoredSubmissions(IEnumerable<string> entryIds)
        {
            var submissions = BatchExecuteQuery<StoredSubmission>("SELECT DISTINCT Submissions.* FROM Submissions JOIN Entries ON Entries.SubmissionID=Submissions.InternalID WHERE Entries.InternalID IN ({0})", entryIds);

            foreach (StoredSubmission submission in submissions)
                PopulateSubmissionEntryPointers(submission);

            return submissions;
        }

        /// <summary>
        /// Retrieves the entries that have had their "Submission ID" removed. This does not imply that the "Submission ID" value held is invalid, or detached from the entry header.
        /// </summary>
        /// <param name="submissionIds">The submission ids.</param>
        /// <param name="currentEntryIds">The entry ids that can be removed</param>
        public IEnumerable<StoredEntry> GetEntriesRemovedFromSubmission(IEnumerable<string> submissionIds, IEnumerable<string> currentEntryIds)
        {
            return BatchExecuteQuery<StoredEntry>("SELECT Entries.* FROM Entries " +
                "WHERE SubmissionID IN ({0})", submissionIds).Where(e => !currentEntryIds.Contains(e.InternalID));
        }

        /// <summary>
        /// Saves the submission structure, including updated subentries if they've changed.
        /// </summary>
        /// <param name="submissions">The submissions to save.</param>
        /// <param name="containedEntries">The entries that are being contained in the submissions.</param>
        /// <param name="exceptions">The containing database manager's exception list</param>
        public void SaveSubmission(IEnumerable<StoredSubmission> submissions, IEnumerable<StoredEntry> containedEntries, List<Exception> exceptions)
        {
            Save(submissions, exceptions);
            foreach (StoredEntry entry in containedEntries)
                SaveIfChanged<StoredEntry, PR3Entry>(entry);
        }

        public void DeleteSubmissionIDInEntries(IEnumerable<string> submissionIds, List<Exception> exceptions)
        {
            BatchExecuteNonQuery("UPDATE Entries SET SubmissionTitle = NULL, SubmissionID = NULL, DeclarationNumber = NULL, DeclarationID = NULL, EntryNumber = NULL, LegacyImport = 0 WHERE SubmissionID IN ({0})", submissionIds);
        }

        #region Helper methods
        private T ExecuteSingleResult<T>(string sql, params object[] parameters)
        {
            try
            {
                return _db.CreateCommand(sql, parameters).ExecuteScalar<T>();
            }
            catch //if the query fails, e.g. document type mismatch
            {
                return default(T);
            }
        }
        /// <summary>
        /// Executes a query with a list of params that are processed in batches of <see cref="PARAMETER_BATCH"/>. For example: SELECT Entries.* FROM Entries WHERE ID IN ({0}), where {0} is the collection parameters.
        /// </summary>
        /// <typeparam name="T">The type</typeparam>
        /// <param name="sql">The SQL.</param>
        /// <param name="parameterCollection">The parameter collection.</param>
        /// <param name="otherParameters">Other parameters for the SQL. Note that "?" must match the appropriate values. Parameters are not to be passed in the formatted string value of <paramref name="sql"/>.</param>
        private IList<T> BatchExecuteQuery<T>(string sql, IEnumerable<object> parameterCollection, params object[] otherParameters) where T : StoredBase
        {
            Dictionary<string, T> results = new Dictionary<string, T>();
            List<object> args = new List<object>();
            for (int i = 0; i < parameterCollection.Count(); i += PARAMETER_BATCH)
            {
                var paramsForBatch = parameterCollection.Skip(i).Take(PARAMETER_BATCH);
                string finalParameters = string.Join(", ", paramsForBatch.Select(id => "?").ToArray());
                args.Clear();
                args.AddRange(paramsForBatch);
                args.AddRange(otherParameters);
                foreach (T result in _db.CreateCommand(string.Format(sql, finalParameters), args.ToArray()).ExecuteQuery<T>())
                {
                    if(!results.ContainsKey(result.InternalID))
                        results[result.InternalID] = result;
                }
            }
            return results.Values.ToList();
        }

        private IList<string> BatchExecuteStringQuery(string sql, IEnumerable<object> parameterCollection, params object[] otherParameters)
        {
            List<string> results = new List<string>();
            List<object> args = new List<object>();
            for (int i = 0; i < parameterCollection.Count(); i += PARAMETER_BATCH)
            {
                var paramsForBatch = parameterCollection.Skip(i).Take(PARAMETER_BATCH);
                string finalParameters = string.Join(", ", paramsForBatch.Select(id => "?").ToArray());
                args.Clear();
                args.AddRange(paramsForBatch);
                args.AddRange(otherParameters);
                results.AddRange(_db.CreateCommand(string.Format(sql, finalParameters), args.ToArray()).ExecuteQuery<StringResult>().Select(r => r.String));
            }
            return results.Distinct().ToList();
        }

        /// <summary>
        /// Executes a query with a list of params that are processed in batches of <see cref="PARAMETER_BATCH"/>. For example: DELETE FROM Entries WHERE ID IN ({0}), where {0} is a placeholder for the interpolated parameters string.
        /// </summary>
        /// <param name="sql">The SQL.</param>
        /// <param name="parameterCollection">The parameter collection.</param>
        /// <param name="otherParameters">Other parameters for the SQL. Note that "?" must match the appropriate values. Parameters are not to be passed in the formatted string value of <paramref name="sql"/>.</param>
        private void BatchExecuteNonQuery(string sql, IEnumerable<object> parameterCollection, params object[] otherParameters)
        {
            List<object> args = new List<object>();
            for (int i = 0; i < parameterCollection.Count(); i += PARAMETER_BATCH)
            {
                var paramsForBatch = parameterCollection.Skip(i).Take(PARAMETER_BATCH);
                string finalParameters = string.Join(", ", paramsForBatch.Select(id => "?").ToArray());
                args.Clear();
                args.AddRange(paramsForBatch);
                args.AddRange(otherParameters);
                _db.CreateCommand(string.Format(sql, finalParameters), args.ToArray()).ExecuteNonQuery();
            }
        }

        #endregion

        #region Submission methods
        /// <summary>
        /// Gets the highest declaration number in the submission number and the state codes specified.
        /// </summary>
        /// <param name="dataTemplateCode">The data template code.</param>
        /// <param name="state">The state.</param>
        /// <param name="stateCode">The state code.</param>
        /// <param name="internalId">The submission's internal id. Set to empty for new submissions.</param>
        /// <returns></returns>
        public int GetNextDeclarationNumber(string dataTemplateCode, string state, string stateCode, string internalId)
        {
            if (string.IsNullOrWhiteSpace(state))
                state = null;
            if (string.IsNullOrWhiteSpace(stateCode))
                stateCode = null;
            if (internalId == null)
                internalId = string.Empty;

            int nextNumber = ExecuteSingleResult<int>("SELECT MAX(InitialDeclarationNumber + DeclarationCount)\r\n\t\t\t\tFROM Submissions\r\n\t\t\t\tWHERE DataTemplateCode = ? AND (State = ? OR StateCode = ? OR (? IS NULL AND ? IS NULL)) AND InternalID != ?", dataTemplateCode, state, stateCode, state, stateCode, internalId);

            return nextNumber;
        }

        /// <summary>
        /// Determines whether the specified declaration range is valid for the specified state and state code.
        /// </summary>
        /// <param name="dataTemplateCode">The data template code.</param>
        /// <param name="state">The state.</param>
        /// <param name="stateCode">The state code.</param>
        /// <param name="submissionId">This should be set to NULL or "" if it is a new submission. If not, override enforcement for the specified internal id will be enforced, allowing the user to rollback or re-submit their declaration without error.</param>
        /// <param name="startingDeclarationNumber">The starting declaration number.</param>
        /// <param name="declarationCount">The declaration count.</param>
        public bool IsDeclarationNumberValid(string dataTemplateCode, string state, string stateCode, string submissionId, int startingDeclarationNumber, int declarationCount)
        {
            if (string.IsNullOrWhiteSpace(state))
                state = null;
            if (string.IsNullOrWhiteSpace(stateCode))
                stateCode = null;

            int endingDeclarationNumber = (startingDeclarationNumber + declarationCount) - 1;

            int count = ExecuteSingleResult<int>("SELECT COUNT(InternalID)\r\n\t\t\t\tFROM Submissions\r\n\t\t\t\tWHERE DataTemplateCode = ? AND (State = ? OR StateCode = ? OR (? IS NULL AND ? IS NULL))\r\n\t\t\t\tAND InternalID != ?\r\n\t\t\t\tAND\r\n\t\t\t\t(\r\n\t\t\t\t\t(? <= InitialDeclarationNumber AND ? >= (InitialDeclarationNumber + DeclarationCount - 1)) OR /* Completely overlapping */\r\n\t\t\t\t\t(? >= InitialDeclarationNumber AND ? <= (InitialDeclarationNumber + DeclarationCount - 1)) OR /* Completely contained */\r\n\t\t\t\t\t(? >= InitialDeclarationNumber AND ? <= (InitialDeclarationNumber + DeclarationCount - 1)) OR /* Overlap, with end number contained */\r\n\t\t\t\t\t(? >= InitialDeclarationNumber AND ? <= (InitialDeclarationNumber + DeclarationCount - 1)) /* Overlap, with start number contained */\r\n\t\t\t\t)", dataTemplateCode, state, stateCode, state, stateCode, submissionId, startingDeclarationNumber, endingDeclarationNumber, startingDeclarationNumber, endingDeclarationNumber, endingDeclarationNumber, endingDeclarationNumber, startingDeclarationNumber, startingDeclarationNumber);

            return count == 0;
        }

        public bool ValidateReference(string state, string stateCode, int declarationNumber, int entryNumber)
        {
            if (string.IsNullOrWhiteSpace(state))
                state = null;
            if (string.IsNullOrWhiteSpace(stateCode))
                stateCode = null;

            int count = ExecuteSingleResult<int>("SELECT COUNT(Entries.InternalID)\r\n\t\t\t\tFROM Entries\r\n\t\t\t\tJOIN Submissions ON Entries.SubmissionID = Submissions.InternalID\r\n\t\t\t\tWHERE (Submissions.State = ? OR Submissions.StateCode = ? OR (? IS NULL AND ? IS NULL))\r\n\t\t\t\tAND (Entries.DeclarationNumber = ?)\r\n\t\t\t\tAND (Entries.EntryNumber = ?)", state, stateCode, state, stateCode, declarationNumber, entryNumber);

            return count > 0;
        }

        public bool ValidateReference(string internalId)
        {
            int count = ExecuteSingleResult<int>("SELECT COUNT(Entries.InternalID)\r\n\t\t\t\tFROM Entries WHERE InternalID = ?", internalId);

            return count > 0;
        }

        /// <summary>
        /// Validates the specified declaration number. If there are no gaps found, NULL is returned. If a gap is found, the closest number above the specified number is returned. If there are no numbers used above the closest gap, NULL is returned.
        /// </summary>
        /// <param name="dataTemplateCode">The data template code.</param>
        /// <param name="state">The state.</param>
        /// <param name="stateCode">The state code.</param>
        /// <param name="submissionId">This should be set to NULL or "" if it is a new submission. If not, override enforcement for the specified internal id will be enforced, allowing the user to rollback or re-submit their declaration without error.</param>
        /// <param name="startingDeclarationNumber">The starting declaration number.</param>
        /// <param name="declarationCount">The declaration count.</param>
        /// <returns>The next number in the gap, if a gap occurs above the specified number. Otherwise, NULL.</returns>
        /// <remarks>This requires the starting declaration number be valid before testing to ensure there are no gaps, before the candidate declaration number.</remarks>
        public int? ValidateDeclarationNumberGap(string dataTemplateCode, string state, string stateCode, string submissionId, int startingDeclarationNumber, int declarationCount)
        {
            if (string.IsNullOrWhiteSpace(state))
                state = null;
            if (string.IsNullOrWhiteSpace(stateCode))
                stateCode = null;

            //Current declaration number above the desired one
            int maxEndingDeclaration = ExecuteSingleResult<int>("SELECT MAX(InitialDeclarationNumber+DeclarationCount) AS MaxDeclarationNumber\r\n\t\t\t\tFROM Submissions\r\n\t\t\t\tWHERE DataTemplateCode = ?\r\n\t\t\t\tAND (State = ? OR StateCode = ? OR (? IS NULL AND ? IS NULL))\r\n\t\t\t\tAND InternalID != ?\r\n\t\t\t\tAND (InitialDeclarationNumber + DeclarationCount) < ?", dataTemplateCode, state, stateCode, state, stateCode, submissionId, startingDeclarationNumber);

            //No valid declaration numbers in range, or user set the submission directly below another: use next smallest max declaration: valid
            if (maxEndingDeclaration == startingDeclarationNumber || maxEndingDeclaration == 0)
                return null;

            //We know there is a gap if we get here

            //There's a gap between the current declaration number and the old one, but:
            //1. Is the same declaration count going to fit down there in the gap?
            if (!this.IsDeclarationNumberValid(dataTemplateCode, state, stateCode, submissionId, maxEndingDeclaration, declarationCount))
            {
                return null;
            }

            //Gap is available for specified number
            if (this.IsDeclarationNumberValid(dataTemplateCode, state, stateCode, submissionId, maxEndingDeclaration, declarationCount))
                return maxEndingDeclaration;

            //Otherwise, select the next available declaration number after the one selected, to take its place.
            //Call IsDeclarationNumberValid after that to ensure there are no additional gaps
            return GetNextDeclarationNumber(dataTemplateCode, state, stateCode, submissionId);
        }
        #endregion

        #region Entry methods

        /// <summary>
        /// Determines whether an unaltered, single submission entry has been updated by another one.
        /// </summary>
        /// <param name="entryId">The internal id.</param>
        /// <param name="state">The state.</param>
        /// <param name="stateCode">The state code.</param>
        /// <param name="declarationNumber">The declaration number.</param>
        /// <param name="entryNumber">The entry number.</param>
        /// <returns></returns>
        public bool HasBeenUpdated(string entryId, string state, string stateCode, int? declarationNumber, int? entryNumber)
        {
            //Method 1: "Updated by" entry will have this one's ID as PreviousEntryID
            int count = _db.CreateCommand("SELECT COUNT(*) FROM Entries WHERE PreviousEntryID = ?", entryId).ExecuteScalar<int>();
            if (count > 0)
                return true;

            //Method 2: "Update" or "Update & Copy" reference will exist in destination entry if it has a valid internal ID.
            count = _db.CreateCommand("SELECT COUNT(*) FROM EntryReferences WHERE ToInternalID = ? AND (ReferenceType = ? OR ReferenceType = ?)", entryId, PR3ReferenceType.Update, PR3ReferenceType.Update).ExecuteScalar<int>();
            if (count > 0)
                return true;

            //If empty state and empty state code, no correct entries would be found anyhow
            if (String.IsNullOrWhiteSpace(state) && String.IsNullOrWhiteSpace(stateCode))
                return false;

            //Method 3: Join entries and references tables on Entries.INTID=EntryReferences.FromINTID, where the ToStateName or ToStateCode is specified and the ToDN&EN. Referencing entry not needed.
            if (declarationNumber.HasValue && entryNumber.HasValue)
            {
                count = _db.CreateCommand("SELECT COUNT(*)\r\n\t\t\t\t\t\t\tFROM EntryReferences\r\n\t\t\t\t\t\t\tWHERE (ToStateName = ? OR ToStateCode = ?)\r\n\t\t\t\t\t\t\t\tAND ToDeclarationNumber = ?\r\n\t\t\t\t\t\t\t\tAND ToEntryNumber = ?\r\n\t\t\t\t\t\t\t\tAND (ReferenceType = ? OR ReferenceType = ?)", state, stateCode, declarationNumber, entryNumber, PR3ReferenceType.Update, PR3ReferenceType.Update).ExecuteScalar<int>();
                if (count > 0)
                    return true;
                //Method 4: Join entries and references tables on Entries.INTID=EntryReferences.FromINTID on its ToStIN ToStCD and this ones SubmIN, where the ToStateName or ToStateCode are not specified (as in, they're null or equal to an empty string) and the ToDN&EN.
                count = _db.CreateCommand("SELECT COUNT(*)\r\n\t\t\t\t\t\t\tFROM EntryReferences\r\n\t\t\t\t\t\t\tINNER JOIN Entries ON EntryReferences.FromInternalID=Entries.InternalID\r\n\t\t\t\t\t\t\tWHERE ToStateCode IS NULL AND ToStateName IS NULL AND\r\n\t\t\t\t\t\t\t\t(\r\n\t\t\t\t\t\t\t\t\t(Entries.State = ? AND Entries.State IS NOT NULL AND Entries.State <> '') OR\r\n\t\t\t\t\t\t\t\t\t(Entries.StateCode = ? AND Entries.StateCode IS NOT NULL AND Entries.StateCode <> '')\r\n\t\t\t\t\t\t\t\t)\r\n\t\t\t\t\t\t\t\tAND ToDeclarationNumber = ?\r\n\t\t\t\t\t\t\t\tAND ToEntryNumber = ?\r\n\t\t\t\t\t\t\t\tAND (ReferenceType = ? OR ReferenceType = ?)", state, stateCode, declarationNumber, entryNumber, PR3ReferenceType.Update, PR3ReferenceType.Update).ExecuteScalar<int>();
                if (count > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks for duplicate references when updating an entry, to see if all the references have been used before. Used when editing existing entries, not new ones.
        /// </summary>
        /// <param name="internalId">The internal Id.</param>
        /// <param name="references">The references.</param>
        /// <param name="duplicateReferences">Returns a list of references of the model that are duplicates.</param>
        /// <returns>True if no duplicates found.</returns>
        public bool ValidateMultipleUpdateReferences(string internalId, IEnumerable<PR3Reference> references, string defaultState, string defaultStateCode, int? defaultDeclarationNumber, out List<StoredReference> duplicateReferences)
        {
            var checkedReferences = (from rf in references
                                     where rf.ReferenceType == PR3ReferenceType.Update && String.IsNullOrWhiteSpace(rf.InternalID)
                                     select EntryRef.FromPR3Reference(rf, defaultState, defaultStateCode, defaultDeclarationNumber));

            var actualInternal_Ids = (from x in references
                                      where x.ReferenceType == PR3ReferenceType.Update && !String.IsNullOrWhiteSpace(x.InternalID)
                                      select x.InternalID);

            List<StoredReference> results = new List<StoredReference>();

            //Method 1: Check for previously entered Internal ID's for "Update" or "Update & Copy" references.
            IList<StoredReference> matchingQuery = BatchExecuteQuery<StoredReference>("SELECT * FROM EntryReferences WHERE ReferenceType = 1 AND ToInternalID IN ({0}) AND FromInternalID <> ?", actualInternal_Ids, internalId);
            results.AddRange(matchingQuery);

            //Method 1.5: Check for previously existing references by IDs added, even if they weren't in the check
            foreach (EntryRef refStrings in checkedReferences)
            {
                List<StoredReference> query1_5 = _db.Query<StoredReference>("SELECT * FROM EntryReferences WHERE ReferenceType = 1 AND FromInternalID <> ? AND\r\n\t\t\t\t\t\t(\r\n\t\t\t\t\t\t\t((? IS NOT NULL AND ToStateName = ?) OR (? IS NOT NULL AND ToStateCode = ?)) AND\r\n\t\t\t\t\t\t\tToDeclarationNumber = ? AND ToEntryNumber = ?\r\n\t\t\t\t\t\t)", internalId, refStrings.State, refStrings.State, refStrings.StateCode, refStrings.StateCode, refStrings.Declaration, refStrings.Entry);
                results.AddRange(query1_5);
                if (!String.IsNullOrWhiteSpace(refStrings.State) || !String.IsNullOrWhiteSpace(refStrings.StateCode))
                {
                    //Method 2: Join entries and references tables on Entries.INTID=EntryReferences.FromINTID, where the ToStateName or ToStateCode is specified and the ToDN&EN. Referencing entry not needed.
                    List<StoredReference> query2 = _db.Query<StoredReference>("SELECT EntryReferences.* FROM EntryReferences\r\n\t\t\t\t\t\tINNER JOIN Entries ON EntryReferences.FromInternalID=Entries.InternalID\r\n\t\t\t\t\t\tWHERE ReferenceType = 1 AND FromInternalID <> ? AND\r\n\t\t\t\t\t\t(\r\n\t\t\t\t\t\t\tToStateName IS NULL AND ToStateCode IS NULL AND\r\n\t\t\t\t\t\t\t(State = ? OR StateCode = ?) AND\r\n\t\t\t\t\t\t\tToDeclarationNumber = ? AND ToEntryNumber = ?\r\n\t\t\t\t\t\t)", internalId, refStrings.State, refStrings.StateCode, refStrings.Declaration, refStrings.Entry);
                    results.AddRange(query2);
                    if (refStrings.Declaration > 0)
                    {
                        //Method 3: Join entries and references tables on Entries.INTID=EntryReferences.FromINTID on its ToStIN ToStCD and this ones SubmIN, where the ToStateName or ToStateCode are not specified (as in, they're null or equal to an empty string) and the ToDN&EN.
                        List<StoredReference> query3 = _db.Query<StoredReference>("SELECT EntryReferences.* FROM EntryReferences\r\n\t\t\t\t\t\tINNER JOIN Entries ON EntryReferences.FromInternalID=Entries.InternalID AND Entries.DeclarationNumber IS NOT NULL\r\n\t\t\t\t\t\tWHERE ReferenceType = 1 AND FromInternalID <> ? AND\r\n\t\t\t\t\t\t(\r\n\t\t\t\t\t\t\tToStateName IS NULL AND ToStateCode IS NULL AND ToDeclarationNumber IS NULL AND\r\n\t\t\t\t\t\t\t(State = ? OR StateCode = ?) AND\r\n\t\t\t\t\t\t\tDeclarationNumber = ? AND ToEntryNumber = ?\r\n\t\t\t\t\t\t)", internalId, refStrings.State, refStrings.StateCode, refStrings.Declaration, refStrings.Entry);
                        results.AddRange(query3);
                    }
                }
            }

            if (results != null && results.Any())
            {
                duplicateReferences = results;
                return false;
            }
            else
            {
                duplicateReferences = null;
                return true;
            }
        }

        #endregion

        #region Queries

        public IEnumerable<LookupValue> GetSubmissionStates(string templateCode)
        {
            if (templateCode == null)
                return (_db.CreateCommand("SELECT DISTINCT StateCode AS Key, State AS Description FROM Submissions WHERE State <> '' AND State IS NOT NULL ORDER BY State").ExecuteQuery<LookupValue>()).ToList();
            else
                return (_db.CreateCommand("SELECT DISTINCT StateCode AS Key, State AS Description FROM Submissions WHERE State <> '' AND State IS NOT NULL AND DataTemplateCode=? ORDER BY State", templateCode).ExecuteQuery<LookupValue>()).ToList();
        }

        public IEnumerable<LookupValue> GetEntryStates(string templateCode)
        {
            if (templateCode == null)
                return (_db.CreateCommand("SELECT DISTINCT StateCode AS Key, State AS Description FROM Entries WHERE State <> '' AND State IS NOT NULL ORDER BY State").ExecuteQuery<LookupValue>()).ToList();
            else
                return (_db.CreateCommand("SELECT DISTINCT StateCode AS Key, State AS Description FROM Entries WHERE State <> '' AND State IS NOT NULL AND DataTemplateCode=? ORDER BY State", templateCode).ExecuteQuery<LookupValue>()).ToList();
        }

        public IEnumerable<StoredSubmission> GetSubmissionsForHistory(string dataTemplate, DateTime startDate, DateTime endDate, SubmissionHistoryStatusFilter statusFilter, IEnumerable<string> states)
        {
            List<object> parms = new List<object>();
            bool statesDefined = (states != null && states.Any());

            string stateFilter = statesDefined ? "State IN ({0}) AND" : string.Empty;
            string statusFilterText = string.Empty;
            if (statusFilter == SubmissionHistoryStatusFilter.Submitted)
            {
                statusFilterText = "Status IN (?, ?) AND";
                parms.Add((int)PR3SubmissionStatus.SubmittedToAgency);
                parms.Add((int)PR3SubmissionStatus.AcceptedByAgency);
            }

            parms.Add(dataTemplate);
            parms.Add(startDate);
            parms.Add(endDate);

            string query = string.Format(@"SELECT * FROM Submissions
											WHERE {0}
											{1}
											DataTemplateCode = ?
											AND (SubmissionDate IS NOT NULL AND SubmissionDate >= ? AND SubmissionDate <= ?)", stateFilter, statusFilterText);

            if (statesDefined)
                return BatchExecuteQuery<StoredSubmission>(query, states, parms.ToArray());
            else
                return _db.CreateCommand(query, parms.ToArray()).ExecuteQuery<StoredSubmission>();
        }

        /// <summary>
        /// Determines whether a header is in the database.
        /// </summary>
        /// <param name="internalId">The internal id.</param>
        public bool SubmissionExists(string internalId)
        {
            int count = ExecuteSingleResult<int>("SELECT COUNT(InternalID) FROM Submissions WHERE InternalID = ?", internalId);

            return count > 0;
        }

        /// <summary>
        /// Determines whether an entry is in the database.
        /// </summary>
        /// <param name="internalId">The internal id.</param>
        public bool EntryExists(string internalId)
        {
            int count = ExecuteSingleResult<int>("SELECT COUNT(InternalID) FROM Entries WHERE InternalID = ?", internalId);

            return count > 0;
        }

        /// <summary>
        /// Gets all the entry ids in a the parent submission.
        /// </summary>
        /// <param name="submissionId">The submission id.</param>
        public IEnumerable<string> GetEntryIdsInSubmission(string submissionId)
        {
            return _db.CreateCommand("SELECT InternalID AS String FROM Entries WHERE SubmissionID IS NOT NULL AND SubmissionID = ?", submissionId).ExecuteQuery<StringResult>().Select(s => s.String);
        }

        public StoredSubmission GetLastSubmissionForType(string dataTemplateCode, string state, string stateCode, string[] articleCodes)
        {
            var lastSubmission = BatchExecuteQuery<StoredSubmission>(@"SELECT Submissions.*
					FROM Submissions
					WHERE APArticle in ({0})
					AND DataTemplateCode = ?
					AND Status IN (?, ?, ?)
					AND SubmissionDate IS NOT NULL
					AND (
						((? IS NULL OR ? = '') AND (? IS NULL OR ? = '')) OR State = ? OR StateCode = ?)
					ORDER BY SubmissionDate DESC
					LIMIT 1", articleCodes, dataTemplateCode, PR3SubmissionStatus.AgencyRevisionRequested, PR3SubmissionStatus.SubmittedToAgency, PR3SubmissionStatus.AcceptedByAgency, state, state, stateCode, stateCode, state, stateCode).FirstOrDefault();

            return lastSubmission;
        }

        public string[] GetEntryIdsByReference(string state, string stateCode, int declarationNumber, int entryNumber)
        {
            return _db.CreateCommand("SELECT Entries.InternalID AS String FROM Entries WHERE (State = ? OR StateCode = ? OR (? IS NULL AND ? IS NULL)) AND DeclarationNumber = ? AND EntryNumber = ?", state, stateCode, state, stateCode, declarationNumber, entryNumber).ExecuteQuery<StringResult>().Select(sr => sr.String).ToArray();
        }

        #endregion

        #region Attachments Handling

        /// <summary>
        /// Gets an existing attachment reference by computing its hash. Null can be returned if one doesn't exist.
        /// </summary>
        /// <param name="stream">The file.</param>
        /// <returns>The ID of the prior attachment, if one exists.</returns>
        public string GetExistingAttachmentID(Stream stream)
        {
            string md5Hash = StoredAttachment.ComputeHash(stream);
            string existingAttachmentId = _db.CreateCommand("SELECT AttachmentID AS String FROM Attachments WHERE MD5Hash = ?", md5Hash)
                                                     .ExecuteQuery<StringResult>()
                                                     .Select(sr => sr.String)
                                                     .FirstOrDefault();
            return existingAttachmentId;
        }

        public string SaveNewAttachment(Stream stream)
        {
            StoredAttachment attachment = new StoredAttachment(stream);
            _db.InsertOrReplace(attachment);
            return attachment.AttachmentID;
        }

        public bool RetrieveAttachment(string internalId, Stream stream)
        {
            StoredAttachment attachment = _db.CreateCommand("SELECT * FROM Attachments WHERE AttachmentID = ?", internalId).ExecuteQuery<StoredAttachment>().FirstOrDefault();
            if (attachment != null)
            {
                attachment.CopyTo(stream);
                return true;
            }
            return false;
        }

        public void DeleteAttachmentRefCounts(string internalId)
        {
            _db.CreateCommand("DELETE FROM AttachmentRefCounts WHERE InternalID = ?", internalId).ExecuteNonQuery();
        }

        /// <summary>
        /// Updates the reference list for an entry by its internal ID.
        /// </summary>
        /// <param name="internalId">The internal ID of the containing entry.</param>
        /// <param name="attachmentIds">The list of attachment IDs to place in the entry. If NULL, Any attachments held will be removed.</param>
        public void UpdateAttachmentRefs(string internalId, IEnumerable<string> attachmentIds)
        {
            if (attachmentIds == null || !attachmentIds.Any())
            {
                DeleteAttachmentRefCounts(internalId);
                return;
            }

            BatchExecuteNonQuery("DELETE FROM AttachmentRefCounts WHERE AttachmentID NOT IN ({0}) AND InternalID = ?", attachmentIds, internalId);

            //Get existing attachment references for this entry
            List<string> existingIds = _db.CreateCommand("SELECT AttachmentID AS String FROM AttachmentRefCounts where InternalID = ?", internalId).ExecuteQuery<StringResult>().Select(sr => sr.String).ToList();

            //Create a reference for the ones that don't exist
            foreach (string attachmentId in attachmentIds.Where(id => !existingIds.Contains(id)).ToList())
            {
                AttachmentRefCount refCount = new AttachmentRefCount(internalId, attachmentId);
                _db.InsertOrReplace(refCount);
            }
        }

        /// <summary>
        /// Deletes the unused attachments. Call <see cref="DefragmentDatabase"/> afterwards to release space back to the OS.
        /// </summary>
        public void DeleteUnusedAttachments()
        {
            _db.CreateCommand("DELETE FROM Attachments WHERE (SELECT COUNT(*) FROM AttachmentRefCounts WHERE AttachmentRefCounts.AttachmentID = Attachments.AttachmentID) = 0;").ExecuteNonQuery();
        }

        /// <summary>
        /// Gets the attachment refs.
        /// </summary>
        /// <param name="attachmentId">The attachment id.</param>
        public IEnumerable<string> GetAttachmentRefs(string attachmentId)
        {
            return _db.CreateCommand("SELECT InternalID AS String FROM AttachmentRefCounts WHERE AttachmentID = ?", attachmentId).ExecuteQuery<StringResult>().Select(sr => sr.String);
        }

        #endregion

        #region Database Properties / Version

        public Version GetVersion()
        {
            PR3DatabaseSettings settings = _db.Table<PR3DatabaseSettings>().FirstOrDefault();
            if (settings != null)
                return settings.GetDatabaseVersion();

            return new Version(0, 0, 0, 0);
        }

        public void SetVersion(Version version)
        {
            var table = _db.Table<PR3DatabaseSettings>().FirstOrDefault();
            if (table == null)
                table = new PR3DatabaseSettings();

            _db.DeleteAll<PR3DatabaseSettings>();
            table.DatabaseVersionValue = version.ToString();
            _db.InsertOrReplace(table);
        }
        #endregion

        #region Submission Tree Validation
        private struct EntryRef
        {
            public string State;
            public string StateCode;
            public int Declaration;
            public int Entry;

            public static EntryRef FromStoredReference(StoredReference reference, string defaultState, string defaultStateCode, int? defaultDeclarationNumber)
            {
                string state = null, stateCode = null;
                int declaration = 0, entryNumber = 0;

                if (String.IsNullOrWhiteSpace(reference.ToStateName) && String.IsNullOrWhiteSpace(reference.ToStateCode))
                {
                    state = defaultState;
                    stateCode = defaultStateCode;
                }
                else
                {
                    state = !String.IsNullOrWhiteSpace(reference.ToStateName) ? reference.ToStateName : null;
                    stateCode = !String.IsNullOrWhiteSpace(reference.ToStateCode) ? reference.ToStateCode : null;
                }

                if (reference.ToDeclarationNumber != null)
                    declaration = (int)reference.ToDeclarationNumber;
                else if (defaultDeclarationNumber != null)
                    declaration = (int)defaultDeclarationNumber;

                if (reference.ToEntryNumber != null)
                    entryNumber = (int)reference.ToEntryNumber;

                return new EntryRef() { State = state, StateCode = stateCode, Declaration = declaration, Entry = entryNumber };
            }
            public static EntryRef FromPR3Reference(PR3Reference reference, string defaultState, string defaultStateCode, int? defaultDeclarationNumber)
            {
                string state = null, stateCode = null;
                int declaration = 0, entryNumber = 0;

                if (String.IsNullOrWhiteSpace(reference.State) && String.IsNullOrWhiteSpace(reference.StateCode))
                {
                    state = defaultState;
                    stateCode = defaultStateCode;
                }
                else
                {
                    state = !String.IsNullOrWhiteSpace(reference.State) ? reference.State : null;
                    stateCode = !String.IsNullOrWhiteSpace(reference.StateCode) ? reference.StateCode : null;
                }

                if (reference.Declaration != null)
                    declaration = (int)reference.Declaration;
                else if (defaultDeclarationNumber != null)
                    declaration = (int)defaultDeclarationNumber;

                if (reference.Entry != null)
                    entryNumber = (int)reference.Entry;

                return new EntryRef() { State = state, StateCode = stateCode, Declaration = declaration, Entry = entryNumber };
            }
        }

        public bool HasReferenceOfType(IEnumerable<PR3Reference> references, string dataTemplateCode, string apArticle, int? defaultDeclaration = null, string defaultState = null, string defaultStateCode = null)
        {
            var checkedReferences = (from rf in references
                                     where rf.ReferenceType == PR3ReferenceType.Related && String.IsNullOrWhiteSpace(rf.InternalID) && rf.Entry != null && (rf.Declaration != null || defaultDeclaration != null) && (!String.IsNullOrWhiteSpace(rf.StateCode) || !String.IsNullOrWhiteSpace(rf.State) || !String.IsNullOrWhiteSpace(defaultStateCode) || !String.IsNullOrWhiteSpace(defaultState))
                                     select EntryRef.FromPR3Reference(rf, defaultState, defaultStateCode, defaultDeclaration));

            var actualInternal_Ids = (from x in references
                                      where x.ReferenceType == PR3ReferenceType.Related && !String.IsNullOrWhiteSpace(x.InternalID)
                                      select x.InternalID).ToArray();

            int count = 0;

            foreach (EntryRef refString in checkedReferences)
            {
                count += ExecuteSingleResult<int>("SELECT COUNT(Entries.InternalID) FROM Entries WHERE\r\n\t\t\t\t\t\t\t(State = ? OR StateCode = ?) AND DeclarationNumber = ? AND EntryNumber = ? AND APArticle = ? AND DataTemplateCode = ?", refString.State, refString.StateCode, refString.Declaration, refString.Entry, apArticle, dataTemplateCode);
            }
            count += BatchExecuteQuery<StoredEntry>("SELECT Entries.* FROM Entries WHERE InternalID IN ({0}) AND APArticle = ? AND DataTemplateCode = ?", actualInternal_Ids, apArticle, dataTemplateCode).Count();

            return count > 0;
        }
        #endregion

        #region References Handling

        /// <summary>
        /// Gets entries updated by the specified entry, including those that prior entries updated, those that reference the prior entries. Not including those referenced by the current one, because they are irrelevant to this subtree search.
        /// </summary>
        /// <param name="entryId">The current entry's internal id.</param>
        /// <remarks>Does not include entries referenced by this one.</remarks>
        public IEnumerable<UpdateQueryResult> GetEntryUpdateHistory(string entryId)
        {
            var results = new List<UpdateQueryResult>();

            //Add head
            var head = _db.CreateCommand("SELECT * FROM Entries WHERE InternalID = ?", entryId).ExecuteQuery<PR3EntryHeader>().FirstOrDefault();
            if (head == null)
                return results;
            results.Add(new UpdateQueryResult() { EntryHeader = head, ResultType = UpdateQueryResultType.Self });

            //Upwards references, previous updates and their references, and their upwards references
            var previousEntry = head;
            while (previousEntry != null && !String.IsNullOrWhiteSpace(previousEntry.PreviousEntryID))
            {
                previousEntry = _db.CreateCommand("SELECT * FROM Entries WHERE InternalID = ?", previousEntry.PreviousEntryID).ExecuteQuery<PR3EntryHeader>().FirstOrDefault();
                if (previousEntry != null)
                    results.Insert(0, new UpdateQueryResult() { EntryHeader = previousEntry, ResultType = UpdateQueryResultType.Ancestor });
            }

            //Downwards references, where the browsed updated entry ID in one of the Prev's INTIDs;
            previousEntry = head;
            while (previousEntry != null)
            {
                previousEntry = _db.CreateCommand("SELECT * FROM Entries WHERE PreviousEntryID = ?", previousEntry.InternalID).ExecuteQuery<PR3EntryHeader>().FirstOrDefault();
                if (previousEntry != null)
                    results.Add(new UpdateQueryResult() { EntryHeader = previousEntry, ResultType = UpdateQueryResultType.Descendant });
            }

            var tail = results.LastOrDefault(r => r.ResultType == UpdateQueryResultType.Descendant);
            if (tail != null)
                tail.LatestVersion = true;
            var self = results.LastOrDefault(r => r.ResultType == UpdateQueryResultType.Self);
            if (self != null && tail == null)
                self.LatestVersion = true;
            return results;
        }

        public IList<string> GetEntryIdsUpdatedBy(string[] entryIds)
        {
            List<string> results = new List<string>();
            results.AddRange(BatchExecuteStringQuery("SELECT PreviousEntryID AS String FROM Entries WHERE InternalID IN ({0})", entryIds));
            results.AddRange(BatchExecuteStringQuery("SELECT ToInternalID AS String FROM EntryReferences WHERE FromInternalID IN ({0}) AND ReferenceType=?", entryIds, PR3ReferenceType.Update));
            results.AddRange(BatchExecuteStringQuery(@"SELECT updatedEntry.InternalID AS String
						FROM EntryReferences
						INNER JOIN Entries AS updateEntry ON EntryReferences.FromInternalID=updateEntry.InternalID
						INNER JOIN Entries AS updatedEntry ON
						(
							(
								/* Where the candidate updated entry has a state that matches the reference's state/state code or the referrer's state/state code */
								(updatedEntry.State IS NOT NULL AND (
									(EntryReferences.ToStateName IS NOT NULL AND EntryReferences.ToStateName = updatedEntry.State) OR
									(EntryReferences.ToStateName IS NULL AND updateEntry.State = updatedEntry.State)
								)) OR
								(updatedEntry.StateCode IS NOT NULL AND (
									(EntryReferences.ToStateCode IS NOT NULL AND EntryReferences.ToStateCode = updatedEntry.StateCode) OR
									(EntryReferences.ToStateCode IS NULL AND updateEntry.StateCode = updatedEntry.StateCode)		
								))
							) AND
							/* And the candidate updated entry has a matching declaration number and entry number */
							(updatedEntry.DeclarationNumber IS NOT NULL AND EntryReferences.ToDeclarationNumber = updatedEntry.DeclarationNumber) AND 
							(updatedEntry.EntryNumber IS NOT NULL AND EntryReferences.ToEntryNumber = updatedEntry.EntryNumber)
						)
						WHERE EntryReferences.FromInternalID IN ({0}) AND EntryReferences.ReferenceType=? AND EntryReferences.ToEntryNumber IS NOT NULL AND EntryReferences.ToInternalID IS NULL", entryIds, PR3ReferenceType.Update));
            return results.Distinct().ToList();
        }

        /// <summary>
        /// Gets references that can point to the specified entry information in the parameters (PR3EntryHeader properties)
        /// </summary>
        /// <param name="entryId">The internal id of the entry being updated.</param>
        /// <param name="state">The state.</param>
        /// <param name="stateCode">The state code.</param>
        /// <param name="declarationNumber">The declaration number.</param>
        /// <param name="entryNumber">The entry number.</param>
        public IEnumerable<ReferenceQueryResult> GetEntriesThatReference(string entryId, string state, string stateCode, int? declarationNumber, int? entryNumber)
        {
            List<ReferenceQueryResult> results = new List<ReferenceQueryResult>();

            //Query 1 - Get any references that save a specific internal ID

            results.AddRange(_db.CreateCommand("SELECT EntryReferences.InternalID AS ReferenceID, FromInternalID AS ReferrerID, ReferenceType FROM EntryReferences WHERE ToInternalID = ?", entryId).ExecuteQuery<ReferenceQueryResult>());

            if (declarationNumber.HasValue && entryNumber.HasValue)
            {
                //Query 2 - Updating entry will have a STN or STC value in the ToState in the references list, because the references were loaded, but the submission hadn't been saved before the entry update.
                var query2 = _db.CreateCommand(@"SELECT EntryReferences.InternalID AS ReferenceID, FromInternalID AS ReferrerID, ReferenceType
							FROM EntryReferences
							WHERE (ToStateName = ? OR ToStateCode = ?)
								AND ToDeclarationNumber = ?
								AND ToEntryNumber = ?", state, stateCode, declarationNumber, entryNumber).ExecuteQuery<ReferenceQueryResult>();
                results.AddRange(query2.Where(r => !results.Any(x => x.ReferenceID == r.ReferenceID)));

                //Query 3 - Get references where state, state code, DN, EN are null, but the parent DN and EN match the ones in the reference
                var query3 = _db.CreateCommand(@"SELECT EntryReferences.InternalID AS ReferenceID, EntryReferences.FromInternalID AS ReferrerID, EntryReferences.ReferenceType
							FROM EntryReferences
							INNER JOIN Entries ON EntryReferences.FromInternalID=Entries.InternalID
							WHERE ToStateCode IS NULL AND ToStateName IS NULL AND
								(
									(Entries.State = ? AND Entries.State IS NOT NULL AND Entries.State <> '') OR
									(Entries.StateCode = ? AND Entries.StateCode IS NOT NULL AND Entries.StateCode <> '')
								)
								AND ToDeclarationNumber = ?
								AND ToEntryNumber = ?", state, stateCode, declarationNumber, entryNumber).ExecuteQuery<ReferenceQueryResult>();
                results.AddRange(query3.Where(r => !results.Any(x => x.ReferenceID == r.ReferenceID)));

                //Query 4 - Get references where state, state code are parent's, DN is null, and ToEN is the same.
                var query4 = _db.CreateCommand(@"SELECT EntryReferences.InternalID AS ReferenceID, EntryReferences.FromInternalID AS ReferrerID, EntryReferences.ReferenceType
							FROM EntryReferences
							INNER JOIN Entries ON EntryReferences.FromInternalID=Entries.InternalID
							WHERE (
									(Entries.State = ? AND Entries.State IS NOT NULL AND Entries.State <> '') OR
									(Entries.StateCode = ? AND Entries.StateCode IS NOT NULL AND Entries.StateCode <> '')
								)
								AND (Entries.DeclarationNumber = ? AND Entries.DeclarationNumber IS NOT NULL AND ToDeclarationNumber IS NULL)
								AND ToEntryNumber = ?", state, stateCode, declarationNumber, entryNumber).ExecuteQuery<ReferenceQueryResult>();
                results.AddRange(query4.Where(r => !results.Any(x => x.ReferenceID == r.ReferenceID)));
            }

            if (results.Any())
            {
                PR3EntryHeader[] headers = GetById<StoredEntry>(results.Select(r => r.ReferrerID).ToArray()).Select(e => e.ToEntryHeader()).ToList().ToArray();
                foreach (var r in results)
                    r.Referrer = headers.FirstOrDefault(e => e.InternalID == r.ReferrerID);
            }
            return results;
        }

        /// <summary>
        /// Deletes references used in the specified entries in the database.
        /// </summary>
        /// <param name="containingEntryIds">Entry internal ids.</param>
        public void DeleteStoredReferencesInEntries(string[] containingEntryIds)
        {
            BatchExecuteNonQuery("DELETE FROM EntryReferences WHERE FromInternalID IN ({0})", containingEntryIds);
        }

        #endregion

    }
}
