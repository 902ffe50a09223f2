/*
 * Pushes submissions and their entries into a search index, widening the set to entries that
 * reference them and filling each reference's display fields before anything is indexed.
 * IndexSubmissionsForSearch indexes each submission, gathers the entries of its declarations and
 * passes them to IndexEntriesForSearch. That method adds referring entries loaded from the
 * repository, copies state and numbers from each referenced entry onto the reference, and only
 * then indexes every entry. Each private step opens its own EntryReader on the shared repository.
 */
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;


namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    public class SearchManagerHelper
    {
        private readonly DataRepository _repository;
        private readonly ISearchIndexer _searchManager;

        public SearchManagerHelper(DataRepository repository, ISearchIndexer searchManager)
        {
            _repository = repository;
            _searchManager = searchManager;
        }

        public void IndexSubmissionsForSearch(IEnumerable<PR3Submission> submissions)
        {
            // A missing input or a missing indexer makes the call do nothing.
            if (submissions == null) return;
            if (_searchManager == null) return;

            var allEntries = new List<PR3Entry>();

            foreach (var submission in submissions)
            {
                _searchManager.IndexObject(submission);

                // Entries whose InternalID is already collected are skipped, so an entry reached
                // through several submissions is kept once; a submission with null Declarations
                // adds no entries.
                allEntries.AddRange((submission.Declarations ?? Enumerable.Empty<PR3Declaration>())
                    .SelectMany(d => d.Entries)
                    .Where(e => allEntries.All(e2 => e2.InternalID != e.InternalID)));
            }

            IndexEntriesForSearch(allEntries);
        }

        public void IndexEntriesForSearch(IEnumerable<PR3Entry> entries)
        {
            if (entries == null) return;
            if (_searchManager == null) return;

            // The result holds the given entries plus entries that reference them, because a
            // referrer's indexed data shows fields of what it references.
            var entriesToIndex = GetEntriesToReindex(entries);

            //before indexing entries, we need the headers for referenced entries, so that when we index the entries
            //referencing them they contain all the information necessary for proper display
            UpdateEntryReferencesForIndexing(entriesToIndex);

            foreach (var entry in entriesToIndex)
            {
                _searchManager.IndexObject(entry);
            }
        }

        /// <summary>
        /// Example: for input A and B, where B and C both reference A, the referrer ids are B and
        /// C; B is dropped as already in the input, C is loaded, and the result is A, B, C.
        /// </summary>
        private List<PR3Entry> GetEntriesToReindex(IEnumerable<PR3Entry> entries)
        {
            using (var reader = new EntryReader(_repository))
            {
                //we need to re-index all the entries that reference the given entry collection
                var entryIds = entries
                    .Where(e => e != null)
                    .Select(e => e.InternalID)
                    .Distinct()
                    .SelectMany(GetReferencedEntryIds)
                    .Distinct()
                    .Where(id => entries.All(e => e.InternalID != id))
                    .ToArray();

                var list = new List<PR3Entry>(entries);

                var q = reader.GetEntryById(entryIds);
                if (q != null)
                    list.AddRange(q.Where(e => e != null));

                return list;
            }
        }

        /// <summary>
        /// Passes null for the four remaining filters and returns the ReferrerID of each matching
        /// record, or an empty list when the reader returns null.
        /// </summary>
        private IEnumerable<string> GetReferencedEntryIds(string id)
        {
            using (var reader = new EntryReader(_repository))
            {
                var ids = new List<string>();

                var q = reader.GetEntriesThatReference(id, null, null, null, null);
                if (q != null)
                    ids.AddRange(q.Select(r => r.ReferrerID));

                return ids;
            }
        }

        /// <summary>
        /// A referenced entry in the batch is used directly; otherwise its header is read once per
        /// id and cached, with null results cached too, so a missing id is not queried again.
        /// </summary>
        private void UpdateEntryReferencesForIndexing(IEnumerable<PR3Entry> entries)
        {
            using (var reader = new EntryReader(_repository))
            {
                //collect all the references from the entries list
                var allReferences = entries.Where(e => e.References != null)
                    .SelectMany(e => e.References)
                    .Where(r => r != null && !string.IsNullOrWhiteSpace(r.InternalID));

                var headers = new Dictionary<string, PR3Entry>();
                foreach (var reference in allReferences)
                {
                    var entry = entries.FirstOrDefault(e => e.InternalID == reference.InternalID);

                    if (entry == null)
                    {
                        if (!headers.ContainsKey(reference.InternalID))
                            headers[reference.InternalID] = reader.GetEntryHeaderById(reference.InternalID);

                        entry = headers[reference.InternalID];
                    }

                    if (entry != null)
                    {
                        // DisplayState is always overwritten, while the number fields change only
                        // when the source value is present.
                        reference.DisplayState = entry.StateCode;

                        if (entry.DeclarationNumber.HasValue)
                            reference.DisplayDeclarationNumber = entry.DeclarationNumber.Value.ToString();

                        if (entry.EntryNumber.HasValue)
                            reference.DisplayEntryNumber = entry.EntryNumber.Value.ToString();
                    }
                }
            }
        }
    }
}
