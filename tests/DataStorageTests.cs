/*
 * Checks the storage layer: creating and locking the SQLite repository, saves and deletes through
 * a UnitOfWork read back through readers, entry update history, attachments stored once, and the
 * search index. The constructor opens a repository at DbPath and a search index in the "search"
 * folder, both inside a per-test temporary directory, and Dispose closes each one that was opened.
 * NewUnitOfWork ties a UnitOfWork to both singletons so saves and deletes reach the index, which
 * the search test depends on. NewSubmission builds a submission with two numbered declarations,
 * only the first of which holds an entry.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Search;
using Teltera.SG.ProtocolReporter3.Data.Storage.DataSources;
using Xunit;

namespace Teltera.SG.ProtocolReporter3.Tests
{
    /// <summary>Database, attachments and search, opened as the startup tasks open them.</summary>
    [Collection("Singletons")]
    public class DataStorageTests : IDisposable
    {
        readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// The ".bak" and ".lock" files that the first test checks sit next to this path.
        /// </summary>
        string DbPath => Path.Combine(_dir, "data", "test.sqlite");

        public DataStorageTests()
        {
            DataRepository.Initialize(new SqliteSource(DbPath));
            SearchManager.Initialize(Path.Combine(_dir, "search"));
        }

        public void Dispose()
        {
            // Each singleton is disposed only if it was initialised, so a failed setup does not
            // throw here as well.
            if (SearchManager.IsInitialized) SearchManager.Current.Dispose();
            if (DataRepository.IsInitialized) DataRepository.Current.Dispose();
        }

        internal static UnitOfWork NewUnitOfWork()
        {
            var unit = new UnitOfWork(DataRepository.Current);
            // Injecting SearchManager.Current links the unit to whichever index is current,
            // including the one created partway through the search test.
            unit.InjectSearchManager(SearchManager.Current);
            return unit;
        }

        static PR3Submission NewSubmission(string title)
        {
            // InitialDeclarationNumber 1 and declaration numbers 1 and 2 produce the header text
            // "1-2" checked later.
            var sub = new PR3Submission { InternalID = Guid.NewGuid().ToString(), ObjectTitle = title, DataTemplateCode = "T", APArticle = "2.a", State = "Ruritania", StateCode = "RU", InitialDeclarationNumber = 1 };
            for (int i = 1; i <= 2; i++)
            {
                sub.Declarations.Add(new PR3Declaration { InternalID = Guid.NewGuid().ToString(), DeclarationNumber = i, DataTemplateCode = "T", APArticle = "2.a.(i)" });
            }
            // Only the first declaration gets an entry, so the header's EntryCount is 1 and the
            // second declaration reads back with no entries.
            sub.Declarations[0].Entries.Add(new PR3Entry { InternalID = Guid.NewGuid().ToString(), DataTemplateCode = "T", APArticle = "2.a.(i)", LocalID = "E-1", ObjectTitle = "Hot cell", EntryNumber = 1 });
            return sub;
        }

        [Fact]
        public void OpeningCreatesTablesAndHoldsTheLockUntilDisposed()
        {
            // A separate raw connection shows the tables exist in the file itself, not just in the
            // repository's own connection.
            using (var db = new SQLiteConnection(DbPath))
            {
                var tables = db.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table'");
                Assert.Subset(tables.ToHashSet(), new[] { "PR3DatabaseSettings", "Entries", "Submissions", "EntryReferences", "Attachments", "AttachmentRefCounts" }.ToHashSet());
            }
            Assert.True(File.Exists(DbPath + ".bak"));

            // InitializeDatabaseTask refuses a database for which GetLock finds a lock.
            var found = DataRepositoryLocker.GetLock(DbPath + ".lock");
            Assert.Equal(Environment.UserName, found.Value.User);
            Assert.Equal(Environment.MachineName, found.Value.ComputerName);

            DataRepository.Current.Dispose();
            // Disposing the repository deletes the lock file, so afterwards GetLock finds nothing.
            Assert.False(File.Exists(DbPath + ".lock"));
            Assert.Null(DataRepositoryLocker.GetLock(DbPath + ".lock"));
            // A lock that cannot be written stops the caller instead of letting it open the database.
            Assert.ThrowsAny<IOException>(() => new DataRepositoryLocker(Path.Combine(_dir, "missing", "test.sqlite.lock")).Lock());
        }

        [Fact]
        public void SavedSubmissionIsReadBackAndDeleted()
        {
            var sub = NewSubmission("Annual report");
            var entryId = sub.Declarations[0].Entries[0].InternalID;
            using (var unit = NewUnitOfWork()) unit.SaveSubmission(sub);

            using (var reader = new SubmissionReader(DataRepository.Current))
            {
                Assert.Equal(1, reader.GetSubmissionCount());
                var back = reader.GetSubmissionById(sub.InternalID);
                Assert.Equal("Annual report", back.ObjectTitle);
                Assert.Equal(sub.Declarations.Select(d => d.InternalID), back.Declarations.Select(d => d.InternalID));
                Assert.Equal(entryId, Assert.Single(back.Declarations[0].Entries).InternalID);
                Assert.Empty(back.Declarations[1].Entries);
                var header = Assert.Single(reader.GetAllSubmissionHeaders());
                // "1-2" joins the lowest and highest declaration numbers of the saved submission.
                Assert.Equal("1-2", header.DeclarationNumbersText);
                Assert.Equal(1, header.EntryCount);
            }
            using (var reader = new EntryReader(DataRepository.Current))
            {
                Assert.Equal(1, reader.GetEntryCount());
                Assert.Equal(sub.InternalID, reader.GetEntryById(entryId).SubmissionID);
                Assert.Equal("E-1", Assert.Single(reader.GetEntryHeaderById(new[] { entryId })).LocalID);
            }

            using (var unit = NewUnitOfWork()) unit.DeleteSubmission(sub.InternalID);

            using (var reader = new SubmissionReader(DataRepository.Current))
            {
                Assert.Null(reader.GetSubmissionById(sub.InternalID));
                Assert.Equal(0, reader.GetSubmissionCount());
            }
            using (var reader = new EntryReader(DataRepository.Current))
            {
                // Deleting the submission keeps its entry but clears the entry's SubmissionID.
                Assert.Null(reader.GetEntryById(entryId).SubmissionID);
            }

            // A submission without a declaration list is stored and read back too.
            var empty = NewSubmission("Empty");
            empty.Declarations = null;
            using (var unit = NewUnitOfWork()) unit.SaveSubmission(empty);
            using (var reader = new SubmissionReader(DataRepository.Current))
            {
                // The first submission was deleted, so this header belongs to the one without
                // declarations, which counts zero entries.
                Assert.Equal(0, Assert.Single(reader.GetAllSubmissionHeaders()).EntryCount);
            }

            // A save whose commit fails (another reader holds the file) fails instead of passing for saved, and leaves the next save free.
            var blocked = NewSubmission("Blocked");
            using (var other = new SQLiteConnection(DbPath))
            {
                // A read inside the other connection's open transaction makes SQLite hold a shared
                // lock on the file, so the unit cannot commit and an SQLiteException surfaces.
                other.BeginTransaction();
                other.ExecuteScalar<int>("SELECT COUNT(*) FROM Submissions");
                Assert.ThrowsAny<SQLiteException>(() => { using (var unit = NewUnitOfWork()) unit.SaveSubmission(blocked); });
                other.Rollback();
            }
            // Once the other transaction rolls back, the same submission saves, and the count of 2
            // covers it and the one without declarations.
            using (var unit = NewUnitOfWork()) unit.SaveSubmission(blocked);
            using (var reader = new SubmissionReader(DataRepository.Current)) Assert.Equal(2, reader.GetSubmissionCount());
        }

        [Fact]
        public void EntryHistoryListsTheEntriesBeforeAndAfterAnUpdateOldestFirst()
        {
            // Entries are chained through PreviousEntryID: first, then second updating it, then
            // third updating second, plus one unrelated entry.
            PR3Entry Entry(string previousId) => new PR3Entry { InternalID = Guid.NewGuid().ToString(), DataTemplateCode = "T", APArticle = "2.a.(i)", PreviousEntryID = previousId };
            var first = Entry(null);
            var second = Entry(first.InternalID);
            var third = Entry(second.InternalID);
            // The third entry refers to the first and to an ID that was never stored.
            third.References.Add(new PR3Reference { ReferenceType = PR3ReferenceType.Related, InternalID = first.InternalID });
            third.References.Add(new PR3Reference { ReferenceType = PR3ReferenceType.Related, InternalID = Guid.NewGuid().ToString() });
            using (var unit = NewUnitOfWork()) unit.SaveEntries(first, second, third, Entry(null));

            using (var reader = new EntryReader(DataRepository.Current))
            {
                var history = reader.GetEntryUpdateHistory(second.InternalID);
                Assert.Equal(new[] { first.InternalID, second.InternalID, third.InternalID }, history.Select(h => h.EntryHeader.InternalID));
                // Asking about the middle entry returns its ancestor, itself and its descendant,
                // oldest first.
                Assert.Equal(new[] { UpdateQueryResultType.Ancestor, UpdateQueryResultType.Self, UpdateQueryResultType.Descendant }, history.Select(h => h.ResultType));
                // The newest version alone is the latest, also where nothing updates the entry asked for.
                Assert.Equal(new[] { false, false, true }, history.Select(h => h.LatestVersion));
                // Asking about the third entry, which nothing updates, still marks only that
                // newest entry as latest.
                Assert.Equal(new[] { false, false, true }, reader.GetEntryUpdateHistory(third.InternalID).Select(h => h.LatestVersion));
            }
            // An entry with more than one reference gives one of them.
            using (var references = new EntryReferenceReader(DataRepository.Current))
            {
                // For an entry with two references, the reader returns one, whose FromInternalID
                // is that entry.
                Assert.Equal(third.InternalID, references.GetStoredReferenceByFromId(third.InternalID).FromInternalID);
            }
        }

        [Fact]
        public void AttachmentSavedTwiceIsStoredOnceAndReadBackExactly()
        {
            // 5000 bytes (each i * 7, truncated to a byte) are enough to make a byte-exact
            // comparison meaningful.
            var bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            var file = Path.Combine(_dir, "scan.pdf");
            File.WriteAllBytes(file, bytes);
            string first, second;
            using (var manager = new AttachmentManager(DataRepository.Current))
            {
                first = manager.SaveAttachment(new MemoryStream(bytes));
                second = manager.SaveAttachment(file);
            }
            // The same content saved from a stream and from a file gets the same ID, so it is
            // stored once.
            Assert.Equal(first, second);

            var copy = new MemoryStream();
            using (var reader = new AttachmentReader(DataRepository.Current)) reader.RetrieveAttachment(first, copy);
            Assert.Equal(bytes, copy.ToArray());
        }

        [Fact]
        public void AttachmentOfASavedEntryOutlivesTheNextStartUntilItsDocumentIsRemoved()
        {
            string id;
            using (var manager = new AttachmentManager(DataRepository.Current)) id = manager.SaveAttachment(new MemoryStream(new byte[] { 1, 2, 3 }));
            var entry = new PR3Entry { InternalID = Guid.NewGuid().ToString(), DataTemplateCode = "T", APArticle = "2.a.(i)" };
            entry.DocumentReferences.Add(new PR3Document { Title = "scan", FileExtension = ".pdf", AttachedDataID = id });
            using (var unit = NewUnitOfWork()) unit.SaveEntry(entry);

            // Opening the database again deletes the attachments that nothing refers to.
            DataRepository.Initialize(new SqliteSource(DbPath));
            using (var reader = new AttachmentReader(DataRepository.Current)) reader.RetrieveAttachment(id, new MemoryStream());

            // Clearing the documents and saving drops the last reference, so after the next reopen
            // the attachment is gone and reading it throws an AttachmentException.
            entry.DocumentReferences.Clear();
            using (var unit = NewUnitOfWork()) unit.SaveEntry(entry);
            DataRepository.Initialize(new SqliteSource(DbPath));
            using (var reader = new AttachmentReader(DataRepository.Current))
                Assert.Throws<AttachmentException>(() => reader.RetrieveAttachment(id, new MemoryStream()));
        }

        [Fact]
        public void SearchFindsSavedItemsUntilDeletedAndAfterRebuild()
        {
            var sub = NewSubmission("Zirconium survey");
            using (var unit = NewUnitOfWork()) unit.SaveSubmission(sub);
            // The lowercase query still matches the title "Zirconium survey", and the entry is
            // found by its title "Hot cell".
            Assert.Contains(SearchManager.Current.Search("zirconium"), r => r.InternalID == sub.InternalID && r.DeclarationDataType == SearchResultType.Submission);
            Assert.Contains(SearchManager.Current.Search("cell"), r => r.InternalID == sub.Declarations[0].Entries[0].InternalID && r.DeclarationDataType == SearchResultType.Entry);
            // An unbalanced parenthesis makes the query fail with a SearchException.
            Assert.Throws<SearchException>(() => SearchManager.Current.Search("zirconium AND (survey"));

            // A fresh index, as after a database move, finds nothing until RebuildSearchIndexTask runs.
            SearchManager.Initialize(Path.Combine(_dir, "search2"));
            Assert.Empty(SearchManager.Current.Search("zirconium"));
            // Rebuild runs inside a transaction from StartTransaction, reindexing the one
            // submission and the one entry in the repository.
            using (SearchManager.Current.StartTransaction()) SearchManager.Current.Rebuild(DataRepository.Current);
            Assert.Equal(1, SearchManager.Current.GetSubmissionCount());
            Assert.Equal(1, SearchManager.Current.GetEntryCount());
            Assert.Contains(SearchManager.Current.Search("zirconium"), r => r.InternalID == sub.InternalID);

            // The unit writes to the new current index, so deleting the submission removes it from
            // the results.
            using (var unit = NewUnitOfWork()) unit.DeleteSubmission(sub.InternalID);
            Assert.DoesNotContain(SearchManager.Current.Search("zirconium"), r => r.InternalID == sub.InternalID);
        }
    }
}
