/*
 * Copies attachment entries out of a transfer package's zip archive, either to a temporary file on
 * disk for one document or into storage through an AttachmentManager for every document referenced
 * by an entry or a submission. Each attachment sits in the archive under its attached-data id plus
 * ".attachment", the name GetAttachmentFileName builds for both paths. The disk path opens its own
 * archive from the package given to the constructor. The storage path works on an archive the
 * caller already holds and rewrites each document's AttachedDataID with the id returned by the
 * manager. Failures are logged: the disk path returns null, while the storage path keeps the old
 * id or, for an absent entry, throws.
 */
using System;
using System.IO;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Ionic.Zip;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    /// <summary>
    /// RetrieveAttachment opens and disposes a fresh archive on each call, so no archive stays open
    /// between calls.
    /// </summary>
    public class PR3TransferPackageAttachmentReader
    {
        /// <summary>
        /// Used by RetrieveAttachment to open the archive and by SaveAttachmentFrom only for the
        /// package file name in log messages.
        /// </summary>
        private readonly PR3TransferPackage _package;

        public PR3TransferPackageAttachmentReader(PR3TransferPackage package)
        {
            _package = package;
        }

        /// <summary>
        /// Extracts the attachment named by document.AttachedDataID to a new temporary file whose
        /// extension is document.FileExtension and returns that file's full path, or null when the
        /// entry is missing or one of the caught errors occurs. The returned file is not deleted
        /// here, so the caller owns it.
        /// </summary>
        public string RetrieveAttachment(PR3Document document)
        {
            // The archive is disposed when the method returns, so the returned path is the only
            // thing that outlives it.
            using (var zip = _package.CreateZipFile())
            {
                // resolve the filename for the attachment
                var filename = GetAttachmentFileName(document.AttachedDataID);

                // check if attachment exists in the transfer package
                if (!zip.ContainsEntry(filename))
                {
                    LoggingWrapper.Error("Could not find attachment {0} in transfer package {1}", document.AttachedDataID, filename);
                    return null;
                }

                // locate the attachment
                var attachment = zip.Entries.FirstOrDefault(e => e.FileName == filename);
                // The lookup by exact file name yields the ZipEntry object itself, which
                // ContainsEntry does not provide.
                if (attachment == null)
                {
                    LoggingWrapper.Error("Could not find attachment {0} in transfer package {1}", document.AttachedDataID, filename);
                    return null;
                }

                // GetFullPath runs inside this try, so its ArgumentException for an extension that
                // escapes the temp folder is caught below and becomes a null result like the other
                // caught errors.
                try
                {
                    // read the file and save it to the filesystem
                    using (var entry = attachment.OpenReader())
                    {
                        // open the file for saving
                        var path = GetFullPath(document.FileExtension);
                        // FileMode.Create overwrites any file at the path, and GetFullPath has
                        // already deleted its placeholder file.
                        using (var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                        {
                            entry.CopyTo(stream);
                            // Returning inside the using blocks still closes the file stream, so
                            // the data is flushed before the caller opens the path.
                            return path;
                        }
                    }
                }
                catch (ZipException e)
                {
                    LoggingWrapper.Error(string.Format("Error retrieving attachment {0}:", document.AttachedDataID), e);
                }
                catch (IOException e)
                {
                    LoggingWrapper.Error(string.Format("Error retrieving attachment {0}:", document.AttachedDataID), e);
                }
                catch (ArgumentException e)
                {
                    LoggingWrapper.Error(string.Format("Error retrieving attachment {0}:", document.AttachedDataID), e);
                }
                catch (NotSupportedException e)
                {
                    LoggingWrapper.Error(string.Format("Error retrieving attachment {0}:", document.AttachedDataID), e);
                }
                catch (UnauthorizedAccessException e)
                {
                    LoggingWrapper.Error(string.Format("Error retrieving attachment {0}:", document.AttachedDataID), e);
                }
                catch (System.Security.SecurityException e)
                {
                    LoggingWrapper.Error(string.Format("Error retrieving attachment {0}:", document.AttachedDataID), e);
                }
                catch (ObjectDisposedException e)
                {
                    LoggingWrapper.Error(string.Format("Error retrieving attachment {0}:", document.AttachedDataID), e);
                }
            }

            // Reached only after one of the catch blocks has logged an error.
            return null;
        }

        /// <summary>
        /// Saves the attachments of an entry's current document references and of its previous
        /// entry's references, writing each returned id back onto its PR3Document. A null entry
        /// does nothing, null reference lists count as empty and references with blank ids are
        /// skipped.
        /// </summary>
        public void SaveAttachmentsFrom(ZipFile zip, PR3Entry entry, AttachmentManager attachmentManager)
        {
            if (entry == null)
                return;

            // find attached object ids in document references, current/new
            var newDocs =
                entry.DocumentReferences == null
                    ? new PR3Document[]{}
                    : (from dr in entry.DocumentReferences
                       where !string.IsNullOrWhiteSpace(dr.AttachedDataID)
                       select dr);

            // find attached object ids in document references, old/deleted
            var oldDocs =
                entry.PreviousEntry == null || entry.PreviousEntry.DocumentReferences == null
                    ? new PR3Document[]{}
                    : (from dr in entry.PreviousEntry.DocumentReferences
                       where !string.IsNullOrWhiteSpace(dr.AttachedDataID)
                       select dr);

            // resolve all to unique list, and attempt to save those in the transfer package
            var attachedDocuments = newDocs.Union(oldDocs).ToList();
            // ToList takes a snapshot first, so rewriting AttachedDataID inside the loop cannot
            // change what the deferred where clauses select. An AttachmentException from a missing
            // entry stops the loop, and documents already processed keep their new ids.
            foreach (var attachedDocument in attachedDocuments)
                attachedDocument.AttachedDataID = SaveAttachmentFrom(zip, attachedDocument.AttachedDataID, attachmentManager);
        }

        /// <summary>
        /// Works like the entry overload but gathers references from the submission, from every
        /// declaration, and from each declaration's entries and their previous entries. Null
        /// Declarations, Entries or reference lists are treated as empty.
        /// </summary>
        public void SaveAttachmentsFrom(ZipFile zip, PR3Submission submission, AttachmentManager attachmentManager)
        {
            if (submission == null)
                return;
            
            // find all document references, submission level
            var submissionLevelDocuments =
                (submission.DocumentReferences == null
                     ? new PR3Document[]{}
                     : submission.DocumentReferences.Where(dr => !string.IsNullOrWhiteSpace(dr.AttachedDataID))).ToList();

            // find all document references, declaration level
            var declarations = (System.Collections.Generic.IEnumerable<PR3Declaration>)submission.Declarations ?? new PR3Declaration[]{};
            // Nested from clauses flatten declarations into their references, and declarations
            // without a reference list are dropped before flattening.
            var declarationLevelDocuments = 
                (from d in declarations
                 where d.DocumentReferences != null
                 from dr in d.DocumentReferences
                 where !string.IsNullOrWhiteSpace(dr.AttachedDataID)
                 select dr);

            // find all document references, entry level, current/new
            var entriesNewDocuments =
                (from d in declarations
                 where d.Entries != null
                 from e in d.Entries
                 where e.DocumentReferences != null
                 from dr in e.DocumentReferences
                 where !string.IsNullOrWhiteSpace(dr.AttachedDataID)
                 select dr);

            // find all document references, entry level, old/deleted
            var entriesOldDocuments =
                (from d in declarations
                 where d.Entries != null
                 from e in d.Entries
                 where e.PreviousEntry != null && e.PreviousEntry.DocumentReferences != null
                 from dr in e.PreviousEntry.DocumentReferences
                 where !string.IsNullOrWhiteSpace(dr.AttachedDataID)
                 select dr);

            // resolve all to unique list, and attempt to save those in the transfer package
            var attachedDocuments = submissionLevelDocuments.Union(declarationLevelDocuments).Union(entriesNewDocuments).Union(entriesOldDocuments).ToList();
            // A reference reached from several levels is saved once only when Union treats those
            // PR3Document references as equal.
            foreach (var attachedDocument in attachedDocuments)
                attachedDocument.AttachedDataID = SaveAttachmentFrom(zip, attachedDocument.AttachedDataID, attachmentManager);
        }
        
        /// <summary>
        /// Copies the archive entry for attachmentId into a temporary file, hands that stream to
        /// attachmentManager.SaveAttachment and returns the id it gives back. A missing entry
        /// throws AttachmentException. Any other caught failure is logged and the original
        /// attachmentId is returned, so the caller's write-back leaves the reference unchanged.
        /// </summary>
        private string SaveAttachmentFrom(ZipFile zip, string attachmentId, AttachmentManager attachmentManager)
        {
            // locate the attachment
            var attachment = zip.Entries.FirstOrDefault(e => e.FileName == GetAttachmentFileName(attachmentId));
            if (attachment == null)
            {
                LoggingWrapper.Error("Could not find attachment {0} in transfer package {1}", attachmentId, _package.TransferPackageFilename);
                throw new AttachmentException(attachmentId, "Attachment not found in transfer package", null);
            }

            string tempFilename = null;
            // The temporary file is deleted in finally whether the save succeeds, fails or throws.
            try
            {
                // create a temporary file for the attachment
                tempFilename = Path.GetTempFileName();

                // read the file and save it to the database
                using (var entry = attachment.OpenReader())
                {
                    using (var fs = new FileStream(tempFilename, FileMode.Create, FileAccess.ReadWrite))
                    {
                        // copy the attachment to the temporary location
                        entry.CopyTo(fs);

                        // attempt to save the attachment, returning the result
                        try
                        {                        
                            // Any exception from the manager is logged and not rethrown, so
                            // control reaches the final return of the original id.
                            return attachmentManager.SaveAttachment(fs);
                        }
                        catch (Exception e)
                        {
                            LoggingWrapper.Error(string.Format("Error retrieving attachment {0} to database:", attachmentId), e);
                        }
                    }
                }
            }
            catch (ZipException e)
            {
                LoggingWrapper.Error(string.Format("Error saving attachment {0} to database:", attachmentId), e);
            }
            catch (IOException e)
            {
                LoggingWrapper.Error(string.Format("Error saving attachment {0} to database:", attachmentId), e);
            }
            catch (ArgumentException e)
            {
                LoggingWrapper.Error(string.Format("Error saving attachment {0} to database:", attachmentId), e);
            }
            catch (NotSupportedException e)
            {
                LoggingWrapper.Error(string.Format("Error saving attachment {0} to database:", attachmentId), e);
            }
            catch (UnauthorizedAccessException e)
            {
                LoggingWrapper.Error(string.Format("Error saving attachment {0} to database:", attachmentId), e);
            }
            catch (System.Security.SecurityException e)
            {
                LoggingWrapper.Error(string.Format("Error saving attachment {0} to database:", attachmentId), e);
            }
            catch (ObjectDisposedException e)
            {
                LoggingWrapper.Error(string.Format("Error saving attachment {0} to database:", attachmentId), e);
            }
            finally
            {
                // delete the temporary file
                if (tempFilename != null)
                {
                    // Deletion errors are only logged, so they cannot replace the save result or
                    // an exception already in flight.
                    try
                    {
                        File.Delete(tempFilename);
                    }
                    catch (IOException e)
                    {
                        LoggingWrapper.Error(string.Format("Error deleting temporary file for attachment {0}:", attachmentId), e);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        LoggingWrapper.Error(string.Format("Error deleting temporary file for attachment {0}:", attachmentId), e);
                    }
                }
            }

            // could not save attachment, return the pre-existing attachment id to write back to the document reference
            return attachmentId;
        }
        
        /// <summary>
        /// Example: id "abc" gives the entry name "abc.attachment"; both lookup paths compare
        /// against this exact name.
        /// </summary>
        private string GetAttachmentFileName(string attachmentId)
        {
            return string.Format("{0}.attachment", attachmentId);
        }

        /// <summary>
        /// Builds an unused path in the temp folder that ends in extension. GetTempFileName creates
        /// a uniquely named file, which is deleted so only its name is reused. With a generated
        /// name like tmp1A2B.tmp and extension ".pdf", the result is tmp1A2B.pdf in that folder.
        /// </summary>
        private string GetFullPath(string extension)
        {
            var path = Path.GetTempFileName();
            File.Delete(path);
            
            // get the full path and file name and re-build with extension (this will prevent path/filename length errors)
            var newFilename = string.Format("{0}{1}", Path.GetFileNameWithoutExtension(path), extension);
            
            // re-join and return new path with path + new filename
            var directory = Path.GetDirectoryName(path);
            // GetFullPath resolves ".." segments an extension may carry, so "\..\..\x.pdf" ends up
            // outside the temp folder and fails the check below.
            var fullPath = Path.GetFullPath(Path.Combine(directory, newFilename));

            // the file must stay in the temporary folder
            if (!string.Equals(Path.GetDirectoryName(fullPath), Path.GetFullPath(directory), StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid file extension", "extension");

            return fullPath;
        }
    }
}
