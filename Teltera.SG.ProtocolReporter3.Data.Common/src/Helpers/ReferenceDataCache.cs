/*
 * Keeps an in-memory lookup of entry reference details, so that references between entries can be
 * filled in without reading the repository each time. Each entry is filed once by its ID and, when
 * it has both numbers, again under its state and state code, then declaration number, then entry
 * number. StoreEntry is the single point that fills these caches; the Submission and Entry
 * notification methods keep them in step by re-storing or purging entries. Lookups check the
 * caches first and fall back to an EntryReader on the repository, storing whatever it returns. A
 * process-wide instance is reached through Current once Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    public class ReferenceDataCache
    {
        #region Static Members
        /// <summary>
        /// Shared instance set by Initialize; Current throws until it is set.
        /// </summary>
        private static ReferenceDataCache _current;
        #endregion

        #region Private Members
        /// <summary>
        /// Null when built with the parameterless constructor, in which case every repository
        /// fallback is skipped and UpdateReferencesTemporary/UpdateReferencesPermanent return
        /// without doing anything.
        /// </summary>
        private DataRepository _repo;
        /// <summary>
        /// Primary cache keyed by entry InternalID; every stored entry is here, whether or not it
        /// has numbers.
        /// </summary>
        private Dictionary<string, ReferenceInformation> _idCache = new Dictionary<string, ReferenceInformation>();
        /// <summary>
        /// State code, then declaration number, then entry number, to the entries filed there; a
        /// list because several entries can carry the same three keys.
        /// </summary>
        private Dictionary<string, Dictionary<int, Dictionary<int, List<ReferenceInformation>>>> _stateCodeNumberCache = new Dictionary<string, Dictionary<int, Dictionary<int, List<ReferenceInformation>>>>();
        /// <summary>
        /// Same layout as the state code cache, but keyed by State; an entry can sit in both at
        /// once.
        /// </summary>
        private Dictionary<string, Dictionary<int, Dictionary<int, List<ReferenceInformation>>>> _stateNumberCache = new Dictionary<string, Dictionary<int, Dictionary<int, List<ReferenceInformation>>>>();

        //This function is O(n). Probably okay since these should be pretty rare.
        private void DeleteNumberCacheBySubmissionId(Dictionary<string, Dictionary<int, Dictionary<int, List<ReferenceInformation>>>> cache, params string[] submissionIds)
        {
            // Keys are copied with ToList at each level because removing from a Dictionary while
            // enumerating it would throw.
            foreach (string st in cache.Keys.ToList())
            {
                foreach (int dn in cache[st].Keys.ToList())
                {
                    foreach (int en in cache[st][dn].Keys.ToList())
                    {
                        // Drops every record of the given submissions; any level left empty is
                        // then pruned, so no empty list or dictionary stays behind to satisfy
                        // ContainsKey in lookups.
                        cache[st][dn][en].RemoveAll(r => submissionIds.Contains(r.SubmissionID));
                        if (!cache[st][dn][en].Any())
                        {
                            cache[st][dn].Remove(en);
                        }
                    }
                    if (!cache[st][dn].Any())
                    {
                        cache[st].Remove(dn);
                    }
                }
                if (!cache[st].Any())
                {
                    cache.Remove(st);
                }
            }
        }

        public void SubmissionDeleted(string[] submissionIds)
        {
            // The ID list is materialised before removing, since _idCache cannot be changed while
            // its Values are being enumerated.
            foreach (var id in _idCache.Values.Where(e => submissionIds.Contains(e.SubmissionID)).Select(e => e.EntryID).ToList())
            {
                _idCache.Remove(id);
            }
            DeleteNumberCacheBySubmissionId(_stateNumberCache, submissionIds);
            DeleteNumberCacheBySubmissionId(_stateCodeNumberCache, submissionIds);
        }

        /// <summary>
        /// Re-stores every entry the submissions now contain, then purges cached entries of those
        /// submissions that are no longer present. Example: cache holds A, B and C of submission S,
        /// and S arrives with only A and B; C is removed from all three caches.
        /// </summary>
        public void SubmissionUpdated(PR3Submission[] submissions)
        {
            // Lazy query, re-evaluated for each cache item tested below; containedEntries is
            // already an array, so the entries are walked only once.
            var submissionIds = submissions.Select(s => s.InternalID);
            var containedEntries = submissions.SelectMany(s => s.Declarations).SelectMany(d => d.Entries).ToArray();
            Array.ForEach(containedEntries, e => StoreEntry(e));
            var containedEntryIds = containedEntries.Select(e => e.InternalID);
            // ToList takes the keys first so the loop can remove from _idCache.
            foreach (var dead in _idCache.Where(ri => submissionIds.Contains(ri.Value.SubmissionID) && !containedEntryIds.Contains(ri.Key)).Select(ri => ri.Key).ToList())
            {
                _idCache.Remove(dead);
                DeleteNumberCacheById(dead);
            }
        }

        /// <summary>
        /// Same work as SubmissionUpdated; openerName and isEditingComplete are not read here.
        /// </summary>
        public void SubmissionUpdated2(string openerName, bool isEditingComplete, PR3Submission[] submissions)
        {
            var submissionIds = submissions.Select(s => s.InternalID);
            var containedEntries = submissions.SelectMany(s => s.Declarations).SelectMany(d => d.Entries).ToArray();
            Array.ForEach(containedEntries, e => StoreEntry(e));
            var containedEntryIds = containedEntries.Select(e => e.InternalID);
            foreach (var dead in _idCache.Where(ri => submissionIds.Contains(ri.Value.SubmissionID) && !containedEntryIds.Contains(ri.Key)).Select(ri => ri.Key).ToList())
            {
                _idCache.Remove(dead);
                DeleteNumberCacheById(dead);
            }
        }

        /// <summary>
        /// Refreshes the display details of every reference held by any entry of the submission;
        /// declarations and entries with null or empty lists are skipped.
        /// </summary>
        public void UpdateReferencesTemporary(PR3Submission submission)
        {
            foreach (var c in submission.Declarations.Where(d => d.Entries != null && d.Entries.Any()))
            {
                foreach (var e in c.Entries.Where(e => e.References != null && e.References.Any()))
                {
                    UpdateReferencesTemporary(e.References);
                }
            }
        }
        #endregion

        #region Reference info objects
        /// <summary>
        /// Same three-level walk and pruning as DeleteNumberCacheBySubmissionId, matching on
        /// EntryID instead.
        /// </summary>
        private void DeleteNumberCacheById(Dictionary<string, Dictionary<int, Dictionary<int, List<ReferenceInformation>>>> cache, params string[] entryIds)
        {
            foreach (string st in cache.Keys.ToList())
            {
                foreach (int dn in cache[st].Keys.ToList())
                {
                    foreach (int en in cache[st][dn].Keys.ToList())
                    {
                        cache[st][dn][en].RemoveAll(r => entryIds.Contains(r.EntryID));
                        if (!cache[st][dn][en].Any())
                        {
                            cache[st][dn].Remove(en);
                        }
                    }
                    if (!cache[st][dn].Any())
                    {
                        cache[st].Remove(dn);
                    }
                }
                if (!cache[st].Any())
                {
                    cache.Remove(st);
                }
            }
        }

        /// <summary>
        /// Purges the given entries from both number caches; _idCache is left to the caller.
        /// </summary>
        private void DeleteNumberCacheById(params string[] entryIds)
        {
            DeleteNumberCacheById(_stateNumberCache, entryIds);
            DeleteNumberCacheById(_stateCodeNumberCache, entryIds);
        }

        /// <summary>
        /// Removes the entries from the ID cache and from both number caches; unknown IDs are
        /// ignored.
        /// </summary>
        public void EntryDeleted(string[] entryIds)
        {
            foreach (string eid in entryIds)
            {
                _idCache.Remove(eid);
            }
            DeleteNumberCacheById(entryIds);
        }

        /// <summary>
        /// Each entry is re-stored so its new state or numbers replace the old filing; StoreEntry
        /// also clears the old number-cache records.
        /// </summary>
        public void EntryUpdated(PR3Entry[] entries)
        {
            foreach (var entry in entries)
            {
                if (_idCache.ContainsKey(entry.InternalID))
                {
                    _idCache.Remove(entry.InternalID);
                }
                StoreEntry(entry);
            }
        }

        /// <summary>
        /// Behaves the same as EntryUpdated; openerName and isEditingComplete are not read.
        /// </summary>
        public void EntryUpdated2(string openerName, bool isEditingComplete, PR3Entry[] entries)
        {
            foreach (PR3Entry entry in entries)
            {
                if (_idCache.ContainsKey(entry.InternalID))
                {
                    _idCache.Remove(entry.InternalID);
                }
                StoreEntry(entry);
            }
        }

        #endregion
        #region Constructor(s)Initializers
        /// <summary>
        /// Leaves _repo null, so this instance answers only from what has been stored into it.
        /// </summary>
        public ReferenceDataCache()
        { }

        public ReferenceDataCache(DataRepository repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// Replaces any earlier shared instance, so anything cached by it is dropped.
        /// </summary>
        public static void Initialize(DataRepository repo)
        {
            _current = new ReferenceDataCache(repo);
        }

        public static bool IsInitialized
        {
            get { return _current != null; }
        }

        public static ReferenceDataCache Current
        {
            get
            {
                if (_current == null)
                {
                    throw new InvalidOperationException("Call Initialize before using Current on ReferenceDataCache");
                }
                return _current;
            }
        }
        #endregion

        #region Public Methods
        #endregion

        #region Utility Methods for Clients

        /// <summary>
        /// Builds the cached record for an entry and files it in every cache it qualifies for;
        /// returns null only for a null entry.
        /// </summary>
        public ReferenceInformation? StoreEntry(PR3Entry entry)
        {
            if (entry == null)
            {
                return null;
            }

            // Removes earlier records of this entry first, so a changed state or number does not
            // leave it under its old keys and re-storing does not add a duplicate to a list.
            DeleteNumberCacheById(entry.InternalID);

            var ri = new ReferenceInformation
                     {
                         SubmissionID = entry.SubmissionID,
                         LocalID = entry.LocalID,
                         ObjectTitle = entry.ObjectTitle,
                         State = entry.State,
                         StateCode = entry.StateCode,
                         DeclarationNumber = entry.DeclarationNumber,
                         EntryNumber = entry.EntryNumber,
                         EntryID = entry.InternalID,
                         EntryToString = entry.ToString()
                     };
            // Indexer assignment overwrites any previous record, so no ContainsKey check is needed
            // here.
            _idCache[entry.InternalID] = ri;

            // Entries lacking either number go only into _idCache and cannot be found by explicit
            // number.
            if (entry.DeclarationNumber != null && entry.EntryNumber != null)
            {
                // Each missing level of the nested dictionaries is created on demand before the
                // record is added.
                if (!string.IsNullOrWhiteSpace(entry.State))
                {
                    if (!_stateNumberCache.ContainsKey(entry.State))
                    {
                        _stateNumberCache[entry.State] = new Dictionary<int, Dictionary<int, List<ReferenceInformation>>>();
                    }
                    if (!_stateNumberCache[entry.State].ContainsKey(entry.DeclarationNumber.Value))
                    {
                        _stateNumberCache[entry.State][entry.DeclarationNumber.Value] = new Dictionary<int, List<ReferenceInformation>>();
                    }
                    if (!_stateNumberCache[entry.State][entry.DeclarationNumber.Value].ContainsKey(entry.EntryNumber.Value))
                    {
                        _stateNumberCache[entry.State][entry.DeclarationNumber.Value][entry.EntryNumber.Value] = new List<ReferenceInformation>();
                    }
                    _stateNumberCache[entry.State][entry.DeclarationNumber.Value][entry.EntryNumber.Value].Add(ri);
                }

                // Filed independently of State, so an entry with both values is reachable through
                // either lookup.
                if (!string.IsNullOrWhiteSpace(entry.StateCode))
                {
                    if (!_stateCodeNumberCache.ContainsKey(entry.StateCode))
                    {
                        _stateCodeNumberCache[entry.StateCode] = new Dictionary<int, Dictionary<int, List<ReferenceInformation>>>();
                    }
                    if (!_stateCodeNumberCache[entry.StateCode].ContainsKey(entry.DeclarationNumber.Value))
                    {
                        _stateCodeNumberCache[entry.StateCode][entry.DeclarationNumber.Value] = new Dictionary<int, List<ReferenceInformation>>();
                    }
                    if (!_stateCodeNumberCache[entry.StateCode][entry.DeclarationNumber.Value].ContainsKey(entry.EntryNumber.Value))
                    {
                        _stateCodeNumberCache[entry.StateCode][entry.DeclarationNumber.Value][entry.EntryNumber.Value] = new List<ReferenceInformation>();
                    }
                    _stateCodeNumberCache[entry.StateCode][entry.DeclarationNumber.Value][entry.EntryNumber.Value].Add(ri);
                }
            }

            return ri;
        }

        /// <summary>
        /// Only entries that have at least one reference are visited.
        /// </summary>
        public void UpdateReferencesTemporary(IEnumerable<PR3Entry> entries)
        {
            foreach (var entry in entries.Where(e=>e.References != null && e.References.Any()))
            {
                UpdateReferencesTemporary(entry.References);
            }
        }

        /// <summary>
        /// Returns null for a blank ID or when neither the cache nor the repository knows the
        /// entry.
        /// </summary>
        public ReferenceInformation? GetReferenceInfoForId(string entryId)
        {
            if (string.IsNullOrWhiteSpace(entryId))
            {
                return null;
            }

            if (!_idCache.ContainsKey(entryId))
            {
                if (_repo != null)
                {
                    // A miss is loaded as a header from the repository; a hit there is stored and
                    // returned at once.
                    using (var entryReader = new EntryReader(_repo))
                    {
                        var entry = entryReader.GetEntryHeaderById(new[] { entryId }).FirstOrDefault();
                        if (entry != null)
                        {
                            return StoreEntry(entry);
                        }
                    }
                }
            }

            // Reached on a cache hit, or when the repository is absent or returned nothing.
            if (!_idCache.ContainsKey(entryId))
            {
                return null;
            }

            return _idCache[entryId];
        }

        /// <summary>
        /// Fills ObjectTitle and LocalID for references typed as explicit numbers rather than
        /// linked by InternalID; the entry's own declaration, state and state code stand in for any
        /// the reference leaves out.
        /// </summary>
        public void MergeDetailsForExplicitNumberReferences(PR3Entry entry)
        {
            if (entry.References == null)
            {
                return;
            }

            foreach (var refi in entry.References.Where(x => string.IsNullOrWhiteSpace(x.InternalID)))
            {
                if (refi == null)
                {
                    continue;
                }

                if (!refi.Entry.HasValue)
                {
                    continue;
                }

                // Example: an entry in declaration 4 referencing entry 7 with no declaration given
                // looks up declaration 4, entry 7.
                var dn = refi.Declaration ?? entry.DeclarationNumber;
                if (dn == null)
                {
                    continue;
                }

                //If these are empty then the user didn't actually enter a number - it may be valid
                var state = !string.IsNullOrWhiteSpace(refi.State) ? refi.State : entry.State;
                // Either value is enough to search; the state code cache is tried first by
                // GetReferenceInfoForExplictNumber.
                var stateCode = !string.IsNullOrWhiteSpace(refi.StateCode) ? refi.StateCode : entry.StateCode;
                if (string.IsNullOrWhiteSpace(state) && string.IsNullOrWhiteSpace(stateCode))
                {
                    continue;
                }

                var refs = GetReferenceInfoForExplictNumber(state, stateCode, dn.Value, refi.Entry.Value);
                // The lookup may return null; when several entries match, the first is used and
                // the rest are ignored.
                var matchingRef = refs?.Select(r => (ReferenceInformation?)r).FirstOrDefault();
                if (matchingRef != null)
                {
                    refi.ObjectTitle = matchingRef.Value.ObjectTitle;
                    refi.LocalID = matchingRef.Value.LocalID;
                }
            }
        }
        #endregion

        #region Merging References methods

        /// <summary>
        /// Sets the display fields of a reference from the cache; when the ID is unknown the fields
        /// are cleared and the title is replaced with a not-found message.
        /// </summary>
        private void MergeReferenceWithTemporaryInfo(PR3Reference reference)
        {
            if (!_idCache.ContainsKey(reference.InternalID))
            {
                reference.LocalID = null;
                reference.ObjectTitle = "Entry reference not found";
                reference.DisplayState = null;
                reference.DisplayDeclarationNumber = null;
                reference.DisplayEntryNumber = null;
                return;
            }
            
            var ri = _idCache[reference.InternalID];
            reference.LocalID = ri.LocalID;
            reference.ObjectTitle = ri.ObjectTitle;

            // The display state comes from StateCode, not State.
            reference.DisplayState = ri.StateCode;
            // Numbers are turned into strings for display; a missing number becomes null.
            reference.DisplayDeclarationNumber = ri.DeclarationNumber.HasValue ? ri.DeclarationNumber.Value.ToString() : null;
            reference.DisplayEntryNumber = ri.EntryNumber.HasValue ? ri.EntryNumber.Value.ToString() : null;
        }

        /// <summary>
        /// Writes the cached State and numbers back into the reference's own fields; an unknown ID
        /// leaves the reference as it was.
        /// </summary>
        private void MergeReferenceWithPermanentInfo(PR3Reference reference)
        {
            if (_idCache.ContainsKey(reference.InternalID))
            {
                var ri = _idCache[reference.InternalID];
                reference.LocalID = ri.LocalID;
                reference.ObjectTitle = ri.ObjectTitle;
                reference.State = ri.State;
                reference.Declaration = ri.DeclarationNumber;
                reference.Entry = ri.EntryNumber;
            }
        }

        public void UpdateReferencesTemporary(IEnumerable<PR3Reference> references)
        {
            if (_repo == null)
            {
                return;
            }

            UpdateReferences(references, MergeReferenceWithTemporaryInfo);
        }

        public void UpdateReferencesPermanent(IEnumerable<PR3Reference> references)
        {
            if (_repo == null)
            {
                return;
            }

            UpdateReferences(references, MergeReferenceWithPermanentInfo);
        }

        /// <summary>
        /// References without an InternalID are neither loaded nor merged. Missing entries are
        /// loaded in a single repository call and stored, so the merge step below finds them in
        /// _idCache.
        /// </summary>
        private void UpdateReferences(IEnumerable<PR3Reference> references, Action<PR3Reference> mergeAction)
        {
            var validReferences = references.Where(r => !string.IsNullOrWhiteSpace(r.InternalID)).ToList();
            if (!validReferences.Any())
            {
                return;
            }

            var uncachedRecords = validReferences.Where(r => !_idCache.ContainsKey(r.InternalID)).ToList();
            if (uncachedRecords.Any())
            {
                IList<Common.Storage.PR3EntryHeader> results = null;
                if (_repo != null)
                {
                    using (var entryReader = new EntryReader(_repo))
                    {
                        results = entryReader.GetEntryHeaderById(uncachedRecords.Select(r => r.InternalID).ToArray());
                    }
                }

                if (results != null)
                {
                    foreach (var result in results)
                    {
                        StoreEntry(result);
                    }
                }
            }

            // Every valid reference is merged, including ones still not found, which the temporary
            // merge marks as not found.
            foreach (var reference in validReferences)
            {
                mergeAction(reference);
            }
        }

        /// <summary>
        /// Searches the state code cache, then the state cache, then the repository; returns null,
        /// not an empty sequence, when nothing matches.
        /// </summary>
        public IEnumerable<ReferenceInformation> GetReferenceInfoForExplictNumber(string state, string stateCode, int declarationNumber, int entryNumber)
        {
            if (!string.IsNullOrWhiteSpace(stateCode) && _stateCodeNumberCache.ContainsKey(stateCode) && _stateCodeNumberCache[stateCode].ContainsKey(declarationNumber) &&
                _stateCodeNumberCache[stateCode][declarationNumber].ContainsKey(entryNumber))
            {
                return _stateCodeNumberCache[stateCode][declarationNumber][entryNumber];
            }
            if (!string.IsNullOrWhiteSpace(state) && _stateNumberCache.ContainsKey(state) && _stateNumberCache[state].ContainsKey(declarationNumber) &&
                _stateNumberCache[state][declarationNumber].ContainsKey(entryNumber))
            {
                return _stateNumberCache[state][declarationNumber][entryNumber];
            }

            if (_repo == null)
            {
                return null;
            }

            using (var entryReader = new EntryReader(_repo))
            {
                // Blank IDs are dropped before the header read; each header found is stored, so
                // later calls with the same numbers are answered from the caches.
                var ids = entryReader.GetEntryIdsByReference(state, stateCode, declarationNumber, entryNumber);
                if (ids.Any())
                {
                    return entryReader.GetEntryHeaderById(ids.Where(id=>!string.IsNullOrWhiteSpace(id)).ToArray()).Where(ent => ent != null).Select(StoreEntry).Where(ri => ri != null).Select(ri => ri.Value).ToList();
                }
                return null;
            }
        }
        #endregion

        #region Cross instance cache

        /// <summary>
        /// Dump all of the cached information
        /// </summary>
        public void Clear()
        {
            // Empties all three caches; the shared instance and its repository stay in place, so
            // later lookups reload from the repository.
            _idCache.Clear();
            _stateNumberCache.Clear();
            _stateCodeNumberCache.Clear();
        }
        #endregion
    }
}
