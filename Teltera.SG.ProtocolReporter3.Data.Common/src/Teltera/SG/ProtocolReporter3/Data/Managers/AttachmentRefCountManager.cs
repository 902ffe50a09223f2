/*
 * Tells the data source which attached documents each submission and each entry refers to, so it
 * can track which attachments are still in use. For a submission, the ids from its own document
 * references and from all its declarations' references are sent under the submission's id. Every
 * entry of those declarations then goes through the entry overload, which sends the entry's
 * current and previous attachment ids under the entry's id. Delete removes the records kept for
 * the given owner ids, and all three methods need an active transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    public class AttachmentRefCountManager : IDisposable
    {
        private readonly DataRepository _repository;
        private readonly Transaction _trans;

        public AttachmentRefCountManager(DataRepository repository)
        {
            this._repository = repository;
            // start transaction if no other transaction is in progress
            if (_repository.DataSource.IsInTransaction == false)
            {
                _trans = repository.StartTransaction();
            }
        }

        
        public void UpdateAttachmentRefCounts(IEnumerable<PR3Submission> submissions)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            foreach (var submission in submissions)
            {
                // Blank or whitespace ids are skipped and duplicates are dropped. A null reference
                // list counts as no attachments.
                var entryAttachments = submission.DocumentReferences == null ? new string[0] : submission.DocumentReferences.Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID).Distinct();

                var declarationAttachmentIds = submission.Declarations == null
                                                   ? new string[0]
                                                   : submission.Declarations
                                                  .Where(d => d.DocumentReferences != null)
                                                  .SelectMany(d => d.DocumentReferences)
                                                  .Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID))
                                                  .Select(dr => dr.AttachedDataID)
                                                  .Distinct();
                var declarationAttachments = declarationAttachmentIds;

                // Union drops ids that the submission and its declarations share, for example
                // {"a","b"} with {"b","c"} gives {"a","b","c"}. The queries are lazy and run when
                // UpdateAttachmentRefs enumerates them.
                var allAttachmendIds = entryAttachments.Union(declarationAttachments);

                _repository.DataSource.UpdateAttachmentRefs(submission.InternalID, allAttachmendIds);

                // Declarations without an Entries list are skipped, and a null Declarations list
                // gives no entries.
                var entries = submission.Declarations == null
                                  ? new PR3Entry[0]
                                  : submission.Declarations.Where(d => d.Entries != null).SelectMany(d => d.Entries);
                // Each submission's entries are updated right after the submission itself, within
                // the same active transaction.
                UpdateAttachmentRefCounts(entries);
            }
        }
        


        public void UpdateAttachmentRefCounts(IEnumerable<PR3Entry> entries)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            foreach (var entry in entries)
            {
                var entryAttachments = entry.DocumentReferences == null ? new string[0] : entry.DocumentReferences.Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID).Distinct();
                //Attention: with when the attachments are added with the backup/restore procedure
                //It may cause potential issues when updating used to be used or unused attachments
                //From the backup point of view it is necessary to consider attachments unused initially
                //and then mark those attached to existing entries as used
                //Please note: When restoring backup there are no previous entries recorded.
                //Please call Update on entries whereby the PreviousEntry is set
               

                var previousAttachments = entry.PreviousEntry == null || entry.PreviousEntry.DocumentReferences == null
                                              ? new string[0]
                                              : entry.PreviousEntry.DocumentReferences.Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID)).Select(dr => dr.AttachedDataID).Distinct();


                // Previous ids are sent together with the current ones, so an attachment dropped
                // in the latest edit is still sent for this entry. For example, current {"x"} and
                // previous {"x","y"} send {"x","y"}. A null PreviousEntry adds nothing.
                _repository.DataSource.UpdateAttachmentRefs(entry.InternalID, entryAttachments.Union(previousAttachments).Distinct());
            }
        }

        public void DeleteAttachmentRefCounts(params string[] internalIds)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }
            LoggingWrapper.Debug("Deleting AttachmentRefCounts with IDs {0}", string.Join(", ", internalIds));
            // Makes one data-source call per id, in the order given. An empty call deletes nothing
            // but still logs.
            foreach (var id in internalIds)
            {
                _repository.DataSource.DeleteAttachmentRefCounts(id);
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
