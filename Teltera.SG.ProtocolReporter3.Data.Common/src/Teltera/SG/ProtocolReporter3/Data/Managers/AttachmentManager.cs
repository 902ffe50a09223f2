/*
 * Stores attachment files in the repository's attachment storage area. When binary-identical
 * content is already stored, it reuses that attachment's ID instead of saving a copy, and it can
 * remove attachments that no entry references. The constructor opens a transaction only when none
 * is active, Dispose closes only that one, and every operation requires an active transaction. The
 * path-based save opens the file read-only and hands the stream to the stream-based save, which
 * wraps file-system errors in AttachmentException.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using System.IO;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
    public class AttachmentManager : IDisposable
    {
        #region Fields
        private readonly DataRepository _repository;
        /// <summary>
        /// Set only when the constructor opened the transaction, which is the only case in which
        /// Dispose closes it.
        /// </summary>
        private readonly Transaction _trans;
        #endregion Fields

        /// <summary>
        /// Set up configuration for the data manager.
        /// </summary>
        /// <param name="repository">A <see cref="DataRepository"/> object that specifies the database and exchange root folder.</param>
        public AttachmentManager(DataRepository repository)
        {
            _repository = repository;
            // Works inside an outer transaction when one is active instead of starting another.
            if (!_repository.DataSource.IsInTransaction)
            {
                // Open new transaction
                _trans = _repository.StartTransaction();
            }
        }

        /// <summary>
        /// Delete any attachments in the attachment storage area that are not
        /// referenced by an entry in the database.
        /// </summary>
        public void DeleteUnusedAttachments()
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            // The data source does the deletion inside the current transaction.
            _repository.DataSource.DeleteUnusedAttachments();
        }

        /// <summary>
        /// Create a new file in the attachment storage area and return
        /// its ID. Only creates a new attachment if a binary-identical one
        /// does not already exist.
        /// </summary>
        /// <param name="filename">Path to the attachment file to save.</param>
        /// <returns>The ID of the file in the attachment storage area.</returns>
        /// <exception cref="AttachmentException">If there are problems accessing the file system.</exception>
        public string SaveAttachment(string filename)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                // Checked before the file is opened, so no file handle is taken when the call
                // would fail anyway.
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            // The using block closes the file whether the save returns an ID or throws.
            using (var stream = File.Open(filename, FileMode.Open, FileAccess.Read))
            {
                return SaveAttachment(stream);
            }
        }

        /// <summary>
        /// Create a new file in the attachment storage area and return
        /// its ID. Only creates a new attachment if a binary-identical one
        /// does not already exist.
        /// </summary>
        /// <param name="stream">The attachment file contents to save.</param>
        /// <returns>The ID of the file in the attachment storage area.</returns>
        /// <exception cref="AttachmentException">If there are problems accessing the file system.</exception>
        public string SaveAttachment(Stream stream)
        {
            if (!_repository.DataSource.IsInTransaction)
            {
                throw new InvalidOperationException("Start a transaction before interacting with the database.");
            }

            string name = null;
            try {
                // An ID from the lookup means identical content is already stored. A null, empty
                // or whitespace result means there is no match, and the content is then saved as a
                // new attachment.
                name = _repository.DataSource.GetExistingAttachmentID(stream);
                if (!string.IsNullOrWhiteSpace(name)) {
                    return name;
                }

                return _repository.DataSource.SaveNewAttachment(stream);
            }
            catch (IOException ex) {
                // name holds the lookup result at the time of failure, which is null if the lookup
                // itself threw. Only these four exception types are wrapped; all others propagate
                // unchanged.
                throw new AttachmentException(name, "Error saving or reading attachment", ex);
            }
            catch (UnauthorizedAccessException ex) {
                throw new AttachmentException(name, "Error saving or reading attachment", ex);
            }
            catch (NotSupportedException ex) {
                throw new AttachmentException(name, "Error saving or reading attachment", ex);
            }
            catch (ObjectDisposedException ex) {
                throw new AttachmentException(name, "Error saving or reading attachment", ex);
            }
        }
        #region IDisposable Implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only a transaction this manager opened is disposed.
                if (_trans != null)
                {
                    _trans.Dispose();
                }
            }
        }
        #endregion IDisposable Implementation
    }
}
