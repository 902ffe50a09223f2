/*
 * Keeps a Lucene full-text index of entries and submissions on disk, with a shared instance
 * created by Initialize and reached through Current. A caller opens a transaction with
 * StartTransaction. IndexObject, RemoveObjectFromIndex or Rebuild then turn objects into Lucene
 * documents keyed by the InternalID term and pass them to the single IndexWriter, and every method
 * that changes documents throws if no transaction is open. Committing or disposing the transaction
 * commits the writer and reopens the searcher, so Search sees data only as of the last commit.
 * Per-field keyword analyzers are kept in a dictionary and folded into one analyzer shared by the
 * writer and the query parser.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;

    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
    using Teltera.SG.ProtocolReporter3.Data.Common.Search;
    using Teltera.SG.ProtocolReporter3.Data.Search;

    using Lucene.Net.Analysis;
    using Lucene.Net.Analysis.Core;
    using Lucene.Net.Analysis.Miscellaneous;
    using Lucene.Net.Analysis.Standard;
    using Lucene.Net.Documents;
    using Lucene.Net.Index;
    using Lucene.Net.QueryParsers.Classic;
    using Lucene.Net.Search;
    using Lucene.Net.Store;
    using Lucene.Net.Util;

    /// <summary>
    /// Handles searching of the PR3 file database using the Lucene.NET full-text search library. 
    /// </summary>
    public class SearchManager : IDisposable, ISearchIndexer
    {
        /// <summary>
        /// Matches a * or ? at the very start of the query, after any spaces or colons, and keeps
        /// the text around it in groups 1 and 2 so the replacement drops only that one character.
        /// </summary>
        private static readonly Regex StartsWithWildcard = new Regex("^([\\s\\:]*)[\\*\\?]([^\\s]+)");

        /// <summary>
        /// Because group 1 may match nothing, this matches a * or ? anywhere it is followed by a
        /// non-space character, not only at a word start; ab*c becomes abc, while a wildcard ending
        /// a word, as in ab*, is left in place.
        /// </summary>
        private static readonly Regex WordStartsWithWildcard = new Regex("([\\s\\:]*)[\\*\\?]([^\\s]+)");

        /// <summary>
        /// Matches two 6 to 8 digit values joined by a lowercase to, the digit form that
        /// day-resolution DateTools strings take; the classic query parser accepts only uppercase
        /// TO, and the match is case sensitive.
        /// </summary>
        private static readonly Regex FixDateRange = new Regex("(\\[[0-9]{6,8})\\s+to\\s+([0-9]{6,8}\\])");

        /// <summary>
        /// Single instance of the search manager. 
        /// </summary>
        private static SearchManager _current;

        /// <summary>
        /// Maximum number of records in any returned result set.
        /// </summary>
        private const int MAX_RESULTS = 5000;

        /// <summary>
        /// Handles mapping from query term to field using appropriate analyzer
        /// </summary>
        private PerFieldAnalyzerWrapper _analyzer;

        /// <summary>
        /// Database directory handle.
        /// </summary>
        private FSDirectory _db;

        /// <summary>
        /// Lucene indexer.
        /// </summary>
        private IndexWriter _writer;

        /// <summary>
        /// Lucene searcher.
        /// </summary>
        private IndexSearcher _searcher;

        /// <summary>
        /// Lucene version specifier.
        /// </summary>
        private LuceneVersion _version;

        /// <summary>
        /// Object that globally locks access to transactions.
        /// </summary>
        private object _transactionStartLock = new object();

        /// <summary>
        /// Current open transaction, or null
        /// </summary>
        private Transaction _transaction;

        /// <summary>
        /// Timeout, at which a thread waiting for a transaction will automatically fail. (10 seconds)
        /// </summary>
        private const Int32 _transactionWaitTimeout = 10000;

        /// <summary>
        /// Maps field names to their analyzers; unlisted fields fall back to StandardAnalyzer.
        /// CreateAnalyzer copies this dictionary, so a change here takes effect only after
        /// CreateAnalyzer runs again.
        /// </summary>
        private Dictionary<string, Analyzer> _perFieldAnalyzers = new Dictionary<string, Analyzer>();

        /// <summary>
        /// Signalled while no transaction is open; the Transaction constructor resets it and
        /// Transaction.Dispose sets it, which lets StartTransaction on another thread wait for the
        /// current transaction to close.
        /// </summary>
        private ManualResetEvent _transactionWaitHandle = new ManualResetEvent(true);
        
        /// <summary>
        /// True after Initialize until Dispose runs on any instance, because Dispose clears the
        /// shared reference.
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                return _current != null;
            }
        }
        
        public static SearchManager Current
        {
            get
            {
                // Throws until Initialize has run, and again after Dispose has cleared the shared
                // instance.
                if (_current == null)
                {
                    throw new InvalidOperationException("Call SearchManager.Initialize before calling Current.");
                }

                return _current;
            }
        }

        /// <summary>
        /// Initializes and establishes connection to index database. If the database does not exist, it is created.
        /// </summary>
        /// <param name="filename">database filename</param>
        public static void Initialize(string filename)
        {
            // Disposing the previous instance first commits its open transaction and releases its
            // write lock on the directory, so the new writer on the same path can open.
            if (_current != null)
            {
                _current.Dispose();
            }

            _current = new SearchManager(filename);
        }

        /// <summary>
        /// Starts a new transaction for reading/writing to the index.
        /// </summary>
        /// <returns>The new transaction object.</returns>
        public ISearchTransaction StartTransaction()
        {
            // The lock is held for the whole wait, so a third caller blocks on the lock behind a
            // waiting one rather than on the event.
            lock (_transactionStartLock)
            {
                if (_transaction != null)
                {
                    // Wait on this thread to see if the transaction completes.
                    if (_transaction.ThreadId != Thread.CurrentThread.ManagedThreadId)
                    {
                        // WaitOne returns after at most 10 seconds whether or not the event was
                        // set; the null check that follows decides the outcome.
                        _transactionWaitHandle.WaitOne(_transactionWaitTimeout);
                    }
                    if (_transaction != null)
                    {
                        throw new InvalidOperationException(
                            "A transaction is already open on this search index.");
                    }
                }
                // The Transaction constructor resets the wait handle, marking the index busy until
                // that transaction is disposed.
                _transaction = new Transaction(this);
                return _transaction;
            }
        }

        /// <summary>
        /// Reads the field without taking the lock, so the answer can change right after it
        /// returns.
        /// </summary>
        public bool HasOpenTransaction()
        {
            return _transaction != null;
        }

        /// <summary>
        /// The analyzer is built before Connect because the writer takes it at creation; each
        /// registration below then rebuilds the analyzer and reopens the writer, since _analyzer is
        /// already set. KeywordAnalyzer makes each listed field one token, so a query term must
        /// equal the whole stored value and InternalID works as the exact key for UpdateDocument
        /// and DeleteDocuments.
        /// </summary>
        public SearchManager(string filename)
        {
            _version = LuceneVersion.LUCENE_48;
            CreateAnalyzer();
            Connect(filename);

            RegisterSearchAnalyzer("Notes", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("APArticle", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("DeclarationType", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("EntryType", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("LocalID", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("InternalID", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("DeclarationDataType", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("References.Notes", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("Declarations.References.Notes", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("Declarations.APArticle", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("Declarations.InternalID", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("Declarations.DeclarationType", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("Declarations.Entries.InternalID", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("Declarations.Entries.References.Notes", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("Declarations.Entries.APArticle", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("Declarations.Entries.EntryType", Common.Search.IndexingMode.Keyword);
            RegisterSearchAnalyzer("Declarations.Entries.LocalID", Common.Search.IndexingMode.Keyword);
        }

        /// <summary>
        /// Connect to lucene index database.
        /// </summary>
        /// <param name="filename">database filename</param>
        private void Connect(string filename)
        {
            _db = FSDirectory.Open(filename);
            ReopenWriter();
            // An empty commit is written at once so a new, empty directory holds a commit point;
            // DirectoryReader.Open in ReopenSearcher throws on a directory with no commit.
            _writer.Commit();
            ReopenSearcher();
        }

        /// <summary>
        /// Order matters: the open transaction is disposed first so its changes are committed
        /// through the writer before the writer is closed. The reader, not the searcher, holds the
        /// index files, so the reader is disposed. _current is set to null even when this instance
        /// is not the shared one.
        /// </summary>
        public void Dispose()
        {
            if (_transaction != null)
            {
                _transaction.Dispose();
            }
            if (_writer != null)
            {
                _writer.Dispose();
            }

            if (_searcher != null)
            {
                _searcher.IndexReader.Dispose();
            }

            if (_db != null)
            {
                _db.Dispose();
            }
            _current = null;
        }

        /// <summary>
        /// Creates an analyzer for indexing and parsing.
        /// </summary>
        private void CreateAnalyzer()
        {
            // StandardAnalyzer handles every field not in the copied map.
            _analyzer = new PerFieldAnalyzerWrapper(new StandardAnalyzer(_version), new Dictionary<string, Analyzer>(_perFieldAnalyzers));
        }

        /// <summary>
        /// Creates (or reopens) an indexer for reading and writing index data.
        /// </summary>
        private void ReopenWriter()
        {
            // Disposing the old writer first releases the directory write lock, which a second
            // IndexWriter on the same directory could not obtain otherwise.
            if (_writer != null)
            {
                _writer.Dispose();
            }
            _writer = new IndexWriter(_db, new IndexWriterConfig(_version, _analyzer));
        }

        /// <summary>
        /// Creates (or reopens) a searcher for handling searches. will only see index that 
        /// exists when this is called.
        /// </summary>
        private void ReopenSearcher()
        {
            if (_searcher != null)
            {
                _searcher.IndexReader.Dispose();
            }
            // The new reader opens the last commit in the directory; uncommitted writer changes
            // stay invisible to Search until the next Commit reopens it.
            _searcher = new IndexSearcher(DirectoryReader.Open(_db));
        }

        /// <summary>
        /// Indexes an object.
        /// </summary>
        /// <param name="obj">object to index</param>
        public void IndexObject(IDeclarationData obj)
        {
            LoggingWrapper.Debug("Indexing {0} with ID {1}", obj.GetType().FullName, obj.InternalID);
            var indexing = GetIndexedValues(obj);
            if (indexing != null)
            {
                Document doc = BuildDocument(indexing);
                SaveDocument(doc, obj.InternalID);
            }
            else
            {
                LoggingWrapper.Warn(
                    string.Format(
                        "Failed indexing object with ID {0}, type {1}",
                        obj.InternalID,
                        obj.GetType().FullName));

                // An object that cannot be indexed also loses any document stored earlier under
                // its ID, so search no longer returns it.
                RemoveObjectFromIndex(obj.InternalID);
            }
        }

        private IndexingResult GetIndexedValues(IDeclarationData obj)
        {
            var indexable = obj as IIndexable;
            if (indexable != null)
            {
                // The IndexingResult goes through a fixed sequence: StartIndexing here, the object
                // adding its own fields in IndexForSearch, then FinishIndexing in BuildDocument
                // before its fields are read.
                var indexing = new IndexingResult();
                indexing.StartIndexing(obj);
                indexable.IndexForSearch(indexing);
                return indexing;
            }
            LoggingWrapper.Warn(string.Format("Object type was not recognized as indexable", obj.GetType().FullName));
            return null;
        }

        private Document BuildDocument(IndexingResult indexing)
        {
            var doc = new Document();

            indexing.FinishIndexing();

            foreach (var field in indexing)
            {
                // Fields with a null value add nothing, and a field type matched by neither case
                // below is skipped as well.
                if (field.Value != null)
                {
                    LoggingWrapper.Debug(
                        "Indexing {0} with Value '{1}' (Store: {2})",
                        field.Name,
                        field.Value,
                        field.Stored);

                    switch (field.Type)
                    {
                        case IndexingResult.FieldType.String:
                            // Analyzed values become TextField, split into tokens by the field's
                            // analyzer; other values become StringField and are indexed as one
                            // unchanged token. Store.YES keeps the original value retrievable,
                            // which Search needs for InternalID and DeclarationDataType.
                            doc.Add(
                                field.Analyzed
                                    ? new TextField(
                                        field.Name,
                                        field.Value.ToString(),
                                        field.Stored ? global::Lucene.Net.Documents.Field.Store.YES : global::Lucene.Net.Documents.Field.Store.NO)
                                    : new StringField(
                                        field.Name,
                                        field.Value.ToString(),
                                        field.Stored ? global::Lucene.Net.Documents.Field.Store.YES : global::Lucene.Net.Documents.Field.Store.NO));
                            break;

                        case IndexingResult.FieldType.Date:
                            // Dates are indexed as the calendar day given, not shifted to UTC.
                            var day = DateTools.DateToString(DateTime.SpecifyKind((DateTime)field.Value, DateTimeKind.Utc), DateResolution.DAY);
                            // Day-resolution DateTools strings are eight digits in year, month,
                            // day order, so range queries compare them as text; FixDateRange
                            // targets this digit form.
                            doc.Add(
                                field.Analyzed
                                    ? new TextField(
                                        field.Name,
                                        day,
                                        field.Stored ? global::Lucene.Net.Documents.Field.Store.YES : global::Lucene.Net.Documents.Field.Store.NO)
                                    : new StringField(
                                        field.Name,
                                        day,
                                        field.Stored ? global::Lucene.Net.Documents.Field.Store.YES : global::Lucene.Net.Documents.Field.Store.NO));
                            break;
                    }
                }
            }

            return doc;
        }

        private void SaveDocument(Document doc, string id)
        {
            // Writes go straight to the shared writer; the check only makes sure an open
            // transaction will later commit or roll them back.
            if (_transaction == null)
            {
                throw new InvalidOperationException("Open a transaction before writing to the search index.");
            }
            try
            {
                // UpdateDocument deletes every document whose InternalID term equals id and then
                // adds doc, so indexing the same object twice leaves one document. An IOException
                // is logged and swallowed, so the caller is not told the write failed; other
                // exceptions propagate.
                _writer.UpdateDocument(new Term("InternalID", id), doc);
            }
            catch (System.IO.IOException ioex)
            {
                LoggingWrapper.Error(string.Format("Could not write document with ID {0} to search index", id), ioex);
            }
        }

        /// <summary>
        /// A failed delete for one ID is logged and the remaining IDs are still tried; an ID with
        /// no document is not an error.
        /// </summary>
        public void RemoveObjectFromIndex(params string[] internalIds)
        {
            if (_transaction == null)
            {
                throw new InvalidOperationException("Open a transaction before writing to the search index.");
            }

            LoggingWrapper.Debug("Removing objects with IDs {0} from search index", string.Join(", ", internalIds));

            foreach (var id in internalIds)
            {
                try
                {
                    _writer.DeleteDocuments(new Term("InternalID", id));
                }
                catch (System.IO.IOException ioex)
                {
                    LoggingWrapper.Error(string.Format("Could not remove document with ID {0} from search index", id), ioex);
                }
            }
        }

        /// <summary>
        /// Set back to false when Rebuild returns normally, including after cancellation.
        /// </summary>
        public bool IsRebuilding { get; private set; }

        /// <summary>
        /// Needs an open transaction, because ClearIndex throws without one. Nothing is committed
        /// here, so the rebuilt index reaches Search only after the caller commits or disposes that
        /// transaction. With a null repo the index is cleared and left empty.
        /// </summary>
        public void Rebuild(
            DataRepository repo, Action<RebuildIndexProgress> progressCallback = null, Action completeCallback = null)
        {
            LoggingWrapper.Info("Rebuilding search index");
            IsRebuilding = true;
            // The same progress object goes to every callback call, so a callback can set Cancel
            // to stop both loops before the next record.
            RebuildIndexProgress statusUpdate = new RebuildIndexProgress();

            ClearIndex();

            if (repo != null)
            {
                IList<PR3Entry> allEntries;

                // Records are counted only when progress is reported; TotalRecords is entries plus
                // submissions, matching the two loops below, so PercentComplete reaches 100 when
                // both finish without cancellation.
                if (progressCallback != null)
                {
                    using (var subReader = new SubmissionReader(repo))
                    using (var entrReader = new EntryReader(repo))
                    {
                        statusUpdate.TotalRecords = entrReader.GetEntryCount() + subReader.GetSubmissionCount();
                    }
                    statusUpdate.DoUpdate();
                    progressCallback(statusUpdate);
                }

                using (var entr = new EntryReader(repo))
                {
                    // All entries are loaded into memory first because each entry's references are
                    // resolved against the full list below.
                    allEntries = entr.GetAllEntries();
                }

                foreach (var e in allEntries)
                {
                    // After a break here the submission loop also stops at its first check, and
                    // the completion callback still runs.
                    if (statusUpdate.Cancel)
                    {
                        break;
                    }

                    if (e.References != null)
                    {
                        foreach (var reference in e.References)
                        {
                            if (!string.IsNullOrWhiteSpace(reference.InternalID))
                            {
                                // A linear search over all entries for each reference, so this
                                // step grows with entries times references. The referenced entry's
                                // state, declaration number and entry number are copied into
                                // display fields before IndexObject, so they become part of the
                                // indexed values; a reference matching no entry keeps its display
                                // fields unchanged.
                                var matchingEntry = 
                                    allEntries.Where(
                                        (PR3Entry e1) => e1.InternalID == reference.InternalID).FirstOrDefault();

                                if (matchingEntry != null)
                                {
                                    reference.DisplayState = matchingEntry.StateCode;
                                    reference.DisplayDeclarationNumber = matchingEntry.DeclarationNumber.HasValue ? matchingEntry.DeclarationNumber.Value.ToString() : null;
                                    reference.DisplayEntryNumber = matchingEntry.EntryNumber.HasValue ? matchingEntry.EntryNumber.Value.ToString() : null;
                                }
                            }
                        }
                    }

                    IndexObject(e);

                    if (progressCallback != null)
                    {
                        statusUpdate.CurrentRecord++;
                        statusUpdate.DoUpdate();
                        progressCallback(statusUpdate);
                    }
                }

                using (var subRdr = new SubmissionReader(repo))
                {
                    foreach (var sub in subRdr.GetAllSubmissions())
                    {
                        if (statusUpdate.Cancel)
                        {
                            break;
                        }

                        IndexObject(sub);

                        if (progressCallback != null)
                        {
                            statusUpdate.CurrentRecord++;
                            statusUpdate.DoUpdate();
                            progressCallback(statusUpdate);
                        }
                    }
                }
            }
            IsRebuilding = false;

            // Runs on normal completion and after cancellation alike.
            if (completeCallback != null)
            {
                completeCallback();
            }
        }

        private void ClearIndex()
        {
            if (_transaction == null)
            {
                throw new InvalidOperationException("Open a transaction before writing to the search index.");
            }

            try
            {
                // DeleteAll drops every document in the writer's uncommitted state; like other
                // writes, a transaction rollback undoes it.
                _writer.DeleteAll();
            }
            catch (System.IO.IOException ioex)
            {
                LoggingWrapper.Error("Could not clear search index.", ioex);
            }
        }

        public void RegisterSearchAnalyzer(string field, Common.Search.IndexingMode mode)
        {
            // A second registration for a field is logged and ignored, so the first mode wins.
            if (_perFieldAnalyzers.ContainsKey(field))
            {
                LoggingWrapper.Info(
                    "Attempted to register analyzer {0} for already-registered field {1}", mode.ToString(), field);
                return;
            }

            Analyzer analyzer = null;
            switch (mode)
            {
                case Common.Search.IndexingMode.Default:
                    // Default stores nothing, so the field keeps StandardAnalyzer.
                    return;
                case Common.Search.IndexingMode.Keyword:
                    analyzer = new KeywordAnalyzer();
                    break;
            }

            _perFieldAnalyzers[field] = analyzer;

            // _analyzer is null only before the constructor's first CreateAnalyzer; otherwise the
            // wrapper is rebuilt from the updated map and the writer reopened so new documents use
            // it. Search builds its QueryParser from _analyzer on every call, so queries use the
            // new analyzer at once.
            if (_analyzer != null)
            {
                CreateAnalyzer();
                ReopenWriter();
            }
        }

        /// <summary>
        /// Each new, non-default field rebuilds the analyzer and reopens the writer once.
        /// </summary>
        public void RegisterSearchAnalyzer(params FieldAnalyzer[] analyzers)
        {
            foreach (FieldAnalyzer cur in analyzers)
            {
                RegisterSearchAnalyzer(cur.FieldName, cur.Mode);
            }
        }
        /// <summary>
        /// Upper-cases "to" in date ranges and removes wildcards (*, ?) 
        /// that begin a search word so that the query will not crash with a "
        /// Parse error: Leading wildcard is not allowed".
        /// </summary>
        /// <param name="text">text to search</param>
        /// <returns>Corrected text</returns>
        private string FixSearchQuery(string text)
        {
            // Ranges are fixed first, then a wildcard at the start of the text, then the remaining
            // wildcards; for example, *abc [123456 to 654321] becomes abc [123456 TO 654321].
            text = FixDateRange.Replace(text, "$1 TO $2");
            text = StartsWithWildcard.Replace(text, "$1$2");
            text = WordStartsWithWildcard.Replace(text, "$1$2");
            return text;
        }

        /// <summary>
        /// Searches the index for a given string and returns the IDs and types of any matching entries and submissions.
        /// </summary>
        /// <param name="freeText">free text to search</param>
        /// <returns>list of matching entries and submissions</returns>
        public IList<SearchResult> Search(string freeText)
        {
            var results = new List<SearchResult>();
            // Terms without a field prefix search FullText; the parser uses the same per-field
            // analyzer as the writer, so keyword fields match only whole values.
            QueryParser queryMgr = new QueryParser(_version, "FullText", _analyzer);
            Query q = null;

            try
            {
                // A ParseException is logged with the original, unfixed text and rethrown as
                // SearchException.
                q = queryMgr.Parse(FixSearchQuery(freeText));
            }
            catch (ParseException pex)
            {
                LoggingWrapper.Error(string.Format("Failed to parse query string: {0}", freeText), pex);
                throw new SearchException("Error parsing query", pex);
            }

            TopDocs hits = null;
            try
            {
                // Returns at most MAX_RESULTS hits ranked by score, read from the last commit.
                // Exceeding BooleanQuery's clause limit is reported with the same SearchException
                // message as a parse error.
                hits = _searcher.Search(q, MAX_RESULTS);
            }
            catch (global::Lucene.Net.Search.BooleanQuery.TooManyClausesException tmcex)
            {
                LoggingWrapper.Error(string.Format("Too many clauses searching: {0}", freeText), tmcex);
                throw new SearchException("Error parsing query", tmcex);
            }

            // A hit whose stored document cannot be read is logged and skipped, so the result list
            // can be shorter than the hit count.
            foreach (ScoreDoc match in hits.ScoreDocs)
            {
                Document doc = null;

                try
                {
                    doc = _searcher.Doc(match.Doc);
                }
                catch (CorruptIndexException ciex)
                {
                    LoggingWrapper.Error(string.Format("Could not retrieve document ID: {0}", match.Doc), ciex);
                    continue;
                }
                catch (System.IO.IOException ioex)
                {
                    LoggingWrapper.Error(string.Format("Could not retrieve document ID: {0}", match.Doc), ioex);
                    continue;
                }

                // Doc returns only stored fields, so a hit needs DeclarationDataType and
                // InternalID stored; a hit missing either is logged and left out. A data type
                // other than Entry or Submission maps to Unknown.
                var dataType = GetDocumentValueIfExists(doc, "DeclarationDataType");
                if (dataType != null)
                {
                    var internalId = GetDocumentValueIfExists(doc, "InternalID");
                    if (!string.IsNullOrWhiteSpace(internalId))
                    {
                        results.Add(
                            new SearchResult
                                {
                                    InternalID = internalId,
                                    DeclarationDataType =
                                        dataType == "Entry"
                                            ? SearchResultType.Entry
                                            : dataType == "Submission"
                                                ? SearchResultType.Submission
                                                : SearchResultType.Unknown,
                                });
                    }
                    else
                    {
                        LoggingWrapper.Warn(
                            "Failed returning search result for document {0} of type {1}: no internal ID found",
                            match.Doc,
                            dataType);
                    }
                }
                else
                {
                    LoggingWrapper.Warn(
                        "Failed returning search result for document {0}: no data type found",
                        match.Doc);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the first value of a field that may hold several, or null when the document has
        /// none stored for it.
        /// </summary>
        private static string GetDocumentValueIfExists(Document doc, string fieldName)
        {
            var docValues = doc.GetValues(fieldName);
            if (docValues.Length == 0) return null;
            return docValues[0];
        }

        public int GetEntryCount()
        {
            return GetDataTypeCount("Entry");
        }

        public int GetSubmissionCount()
        {
            return GetDataTypeCount("Submission");
        }

        /// <summary>
        /// Opens a fresh reader on each call, so the count reflects the latest commit rather than
        /// the long-lived searcher, and disposes it before returning; uncommitted writes are not
        /// counted. TotalHits counts every match, so the result is not capped at MAX_RESULTS even
        /// though only that many top documents are collected.
        /// </summary>
        private int GetDataTypeCount(string type)
        {
            var term = new Term("DeclarationDataType", type);
            var query = new TermQuery(term);
            using (IndexReader reader = DirectoryReader.Open(_db))
            {
                IndexSearcher searcher = new IndexSearcher(reader);
                var hitResults = searcher.Search(query, MAX_RESULTS);
                return hitResults.TotalHits;
            }
        }

        /// <summary>
        /// MaxDoc includes deleted documents that still occupy space until merged away; NumDocs
        /// excludes them, so the gap between the two is that count.
        /// </summary>
        public int GetMaxDocs()
        {
            return _writer.MaxDoc;
        }

        public int GetNumDocs()
        {
            return _writer.NumDocs;
        }

        public void Optimize()
        {
            // With MaxDoc 120 and NumDocs 100, for example, 20 deleted documents remain, so
            // ForceMerge(1, true) merges down to one segment, waiting until done, which drops them
            // before the searcher is reopened.
            if (GetMaxDocs() > GetNumDocs())
            {
                _writer.ForceMerge(1, true);
                ReopenSearcher();
            }
        }

        /// <summary>
        /// For debug purposes, returns a LUCENE.NET query object after parsing using the default analyzer.
        /// </summary>
        /// <param name="text">text to parse</param>
        /// <returns>new query</returns>
        public Query GetAnalyzedSearch(string text)
        {
            // Unlike Search, the text does not go through FixSearchQuery, so a leading wildcard
            // makes Parse throw ParseException to the caller.
            QueryParser parser = new QueryParser(_version, "FullText", _analyzer);
            return parser.Parse(text);
        }

        #region Transaction Support

        /// <summary>
        /// Manages a read/write transaction on the search index. Only one transaction
        /// can be open at a time, and will throw an exception on Start. If it is an explicit 
        /// transaction, it will be committed with Dispose unless Rollback is called.
        /// </summary>
        public class Transaction : IDisposable, ISearchTransaction
        {
            /// <summary>
            /// StartTransaction compares this with the calling thread to skip waiting when the same
            /// thread asks again.
            /// </summary>
            internal Int32 ThreadId;

            private SearchManager _srch;

            /// <summary>
            /// Set by Rollback so that Dispose does not commit afterward.
            /// </summary>
            private bool _wasRolledBack = false;

            internal Transaction(SearchManager searchManager)
            {
                _srch = searchManager;
                LoggingWrapper.Debug("Opening search transaction");
                ThreadId = Thread.CurrentThread.ManagedThreadId;
                // Resetting the event makes other threads in StartTransaction wait until Dispose
                // sets it.
                _srch._transactionWaitHandle.Reset();
            }

            public void Commit()
            {
                LoggingWrapper.Debug("Committing search transaction");
                // Pending changes are committed and the searcher reopened, so Search sees them
                // from now on; Commit can run several times, and Dispose commits once more unless
                // rolled back.
                _srch._writer.Commit();
                _srch.ReopenSearcher();
            }

            public void Rollback()
            {
                LoggingWrapper.Debug("Rolling back search transaction");
                // Lucene's Rollback discards changes since the last commit and closes the writer,
                // so a new writer is opened for later writes; the searcher needs no reopen because
                // committed data is unchanged.
                _srch._writer.Rollback();
                _srch.ReopenWriter();
                _wasRolledBack = true;
            }

            public void Dispose()
            {
                if (!this._wasRolledBack)
                {
                    Commit();
                }

                LoggingWrapper.Debug("Closing search transaction");
                // Clearing the field makes later writes throw until a new transaction starts; the
                // event is set after it so waking threads find no open transaction.
                _srch._transaction = null;
                _srch._transactionWaitHandle.Set();
            }
        }

        #endregion

        public class RebuildIndexProgress : PropertyChangeBase
        {
            /// <summary>
            /// CurrentRecord counts records indexed so far; TotalRecords is filled only when
            /// Rebuild has a progress callback.
            /// </summary>
            public long CurrentRecord { get; set; }
            public long TotalRecords { get; set; }

            public bool Cancel { get; set; }

            public float PercentComplete
            {
                get
                {
                    // Zero when TotalRecords is 0, which avoids dividing by zero; otherwise the
                    // share times 100, so 25 of 200 gives 12.5.
                    return (TotalRecords > 0 ? ((float)CurrentRecord / (float)TotalRecords) : 0.0f) * 100.0f;
                }
            }

            /// <summary>
            /// The auto-implemented properties raise no notice themselves, so Rebuild calls this
            /// after each change to raise change notices for all three.
            /// </summary>
            internal void DoUpdate()
            {
                OnPropertyChanged("CurrentRecord");
                OnPropertyChanged("TotalRecords");
                OnPropertyChanged("PercentComplete");
            }
        }
    }
}
