/*
 * Reads submissions and entries out of a zipped transfer package, turning the XML file stored for
 * each internal ID into a typed object. The public Retrieve methods choose the IDs, either from
 * package items filtered by data type or from the caller, and pass them to RetrieveData.
 * RetrieveData opens the zip once and uses RetrieveFiles to find each ID's file. It parses the
 * file, converts it with a shared importer, can save its attachments, and copies failures into the
 * caller's error list when one is given. When CanMergeAndFixupData is set, each result is then
 * enriched from the declaration repository; a submission is enriched by fixing up every entry in
 * its declarations.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    /// <summary>
    /// Holds the package and two repositories: the attachment repository is used only to save
    /// attachments during retrieval, and the declaration repository is used only for merge and
    /// fixup lookups.
    /// </summary>
    public class PR3TransferPackageDataReader
    {
        private readonly PR3TransferPackage _package;
        /// <summary>
        /// One importer instance is reused for every file, and its errors are read through
        /// GetErrors right after each FromXml call.
        /// </summary>
        private PR3XmlImporter _importer;
        private DataRepository _attachRepo;
        private DataRepository _declarationRepo;

        public IEnumerable<PR3Submission> RetrieveAllSubmissions(System.Collections.ObjectModel.ObservableCollection<PackageItem> items, List<XmlImportMessage> errors = null)
        {
            // IDs keep the order of the items, so a duplicated ID loads and returns the same file
            // twice.
            var subs = RetrieveData<PR3Submission>(items.Where(i => i.DataType == "Submission").Select(i => i.InternalID), errors);
            // The count is taken after loading, so it reports objects actually retrieved, not
            // package items; missing, unparseable or wrongly typed files are not counted.
            LoggingWrapper.Info("Attempting to retrieve all submissions from the transfer package; {0} items found", subs.Count());

            // RetrieveData returns a materialized list, so the fixups below change the same
            // objects that are returned.
            if (CanMergeAndFixupData)
            {
                foreach (var sub in subs)
                {
                    MergeAndFixupSubmission(sub);
                }
            }

            return subs;
        }

        public IEnumerable<PR3Submission> RetrieveSubmissions(IEnumerable<string> internalIds, List<XmlImportMessage> errors = null)
        {
            LoggingWrapper.Info("Attempting retrieve submissions from the transfer package: {0}", internalIds != null ? string.Join(", ", internalIds) : string.Empty);

            var subs = RetrieveData<PR3Submission>(internalIds, errors);

            if (CanMergeAndFixupData)
            {
                foreach (var sub in subs)
                {
                    MergeAndFixupSubmission(sub);
                }
            }

            return subs;
        }

        public PR3Submission RetrieveSubmission(string internalId, List<XmlImportMessage> errors = null)
        {
            LoggingWrapper.Info("Attempting retrieve submission from the transfer package: {0}", internalId);

            // Null when the file is missing, cannot be parsed, converts to null or is not a
            // submission; the error list, if supplied, explains which.
            var sub = RetrieveData<PR3Submission>(new[] { internalId }, errors).FirstOrDefault();

            if (sub != null && CanMergeAndFixupData)
            {
                MergeAndFixupSubmission(sub);
            }

            return sub;
        }

        private void MergeAndFixupSubmission(PR3Submission submission)
        {
            // A new reader is opened and disposed for every submission fixed up.
            using (var reader = new SubmissionReader(_declarationRepo))
            {
                // Only agency exports are merged with the stored copy matched by InternalID; when
                // no stored copy exists the submission is left as imported.
                if (_package.IsAgencyExport)
                {
                    var existingSub = reader.GetSubmissionById(submission.InternalID);
                    if (existingSub != null)
                    {
                        PR3InternalDataMerge.MergeInternalData(submission, existingSub);
                    }
                }

                if (submission.Declarations != null)
                {
                    // Declarations with null Entries are skipped, and each entry gets the same
                    // fixup as a standalone entry, so each one opens its own EntryReader.
                    foreach (var entry in submission.Declarations.Where(d => d.Entries != null).SelectMany(d => d.Entries))
                    {
                        MergeAndFixupEntry(entry);
                    }
                }
            }
        }

        public IEnumerable<PR3Entry> RetrieveAllEntries(System.Collections.ObjectModel.ObservableCollection<PackageItem> items, List<XmlImportMessage> errors = null)
        {
            var entries = RetrieveData<PR3Entry>(items.Where(i => i.DataType == "Entry").Select(i => i.InternalID), errors);
            LoggingWrapper.Info("Attempting to retrieve all entries from the transfer package; {0} items found", entries.Count());

            if (CanMergeAndFixupData)
            {
                foreach (var entry in entries)
                {
                    MergeAndFixupEntry(entry);
                }
            }

            return entries;
        }

        public IEnumerable<PR3Entry> RetrieveEntries(IEnumerable<string> internalIds, List<XmlImportMessage> errors = null)
        {
            LoggingWrapper.Info("Attempting retrieve entries from the transfer package: {0}", internalIds != null ? string.Join(", ", internalIds) : string.Empty);

            var entries = RetrieveData<PR3Entry>(internalIds, errors);

            if (CanMergeAndFixupData)
            {
                foreach (var entry in entries)
                {
                    MergeAndFixupEntry(entry);
                }
            }

            return entries;
        }

        public PR3Entry RetrieveEntry(string internalId, List<XmlImportMessage> errors = null)
        {
            LoggingWrapper.Info("Attempting retrieve entry from the transfer package: {0}", internalId);

            var entry = RetrieveData<PR3Entry>(new[] { internalId }, errors).FirstOrDefault();

            if (entry != null && CanMergeAndFixupData)
            {
                MergeAndFixupEntry(entry);
            }

            return entry;
        }

        private void MergeAndFixupEntry(PR3Entry entry)
        {
            using (var reader = new EntryReader(_declarationRepo))
            {
                // As with submissions, only agency exports merge internal data from the stored
                // entry with the same InternalID.
                if (_package.IsAgencyExport)
                {
                    var existingEntry = reader.GetEntryById(entry.InternalID);
                    if (existingEntry != null)
                    {
                        PR3InternalDataMerge.MergeInternalData(entry, existingEntry);
                    }
                }

                // The previous entry is looked up only when the package did not already carry one
                // and a non-blank ID points to it; the result of DeepCopyEntry is attached rather
                // than the fetched object itself.
                if (entry.PreviousEntry == null && !string.IsNullOrWhiteSpace(entry.PreviousEntryID))
                {
                    var prevEntry = reader.GetEntryById(entry.PreviousEntryID);
                    if (prevEntry != null)
                    {
                        entry.PreviousEntry = DataObjectInitializer.DeepCopyEntry(prevEntry);
                    }
                }

                if (entry.PreviousEntry != null)
                {
                    // Applies whether the previous entry came from the package or from the
                    // repository, so the chain is always cut after one level.
                    entry.PreviousEntry.PreviousEntry = null; //don't want previous-previous entry
                }
            }
        }

        public PR3TransferPackageDataReader(PR3TransferPackage package, DataRepository attachRepo, DataRepository declarationRepo)
        {
            _package = package;
            _attachRepo = attachRepo;
            _declarationRepo = declarationRepo;
            // Both flags start true, so retrieval saves attachments and merges by default; callers
            // switch them off before calling a Retrieve method.
            _importer = new PR3XmlImporter(null);
            CanSaveAttachmentsOnRetrieveData = true;
            CanMergeAndFixupData = true;
        }

        public bool CanSaveAttachmentsOnRetrieveData { get; set; }

        public bool CanMergeAndFixupData { get; set; }

        /// <summary>
        /// IDs are processed in order, and each yields at most one object, so the result never
        /// holds more items than there are IDs.
        /// </summary>
        private IEnumerable<T> RetrieveData<T>(IEnumerable<string> internalIds, List<XmlImportMessage> errors = null) where T : IDeclarationData
        {
            var results = new List<T>();
            // The zip stays open for the whole loop because attachment saving below reads from the
            // same instance; it is disposed once all IDs are handled.
            using (var zip = _package.CreateZipFile())
            {
                foreach (var internalId in internalIds)
                {
                    var fileResults = RetrieveFiles(zip, internalId);
                    if (errors != null)
                    {
                        // Lookup failures such as a missing file become error messages with no XML
                        // element, formatted as "filename: message".
                        errors.AddRange(fileResults.Errors.Select(x => new XmlImportMessage((XElement)null, XmlImportMessage.Level.Error, "{0}: {1}", x.Filename, x.Message)));
                    }
                    foreach (var file in fileResults.Loaded.Where(x => x != null))
                    {
                        #region (1) Load XDocument
                        XElement elem = null;
                        try
                        {
                            // A null document or a document without a root is skipped without
                            // adding any error.
                            var doc = XmlHelpers.LoadWithFixes(file.Entry);
                            if (doc == null) continue;
                            var root = doc.Root;
                            if (root == null) continue;
                            elem = root;
                        }
                        catch (ArgumentNullException ex)
                        {
                            LoggingWrapper.Error(string.Format("Could not parse {0} to XML", file.Filename), ex);
                            if (errors != null) errors.Add(new XmlImportMessage(file.Filename, null, XmlImportMessage.Level.Error, "Could not parse {0} to XML: {1}", file.Filename, ex.Message));
                            continue;
                        }
                        catch (System.Security.SecurityException ex)
                        {
                            LoggingWrapper.Error(string.Format("Could not parse {0} to XML", file.Filename), ex);
                            if (errors != null) errors.Add(new XmlImportMessage(file.Filename, null, XmlImportMessage.Level.Error, "Could not parse {0} to XML: {1}", file.Filename, ex.Message));
                            continue;
                        }
                        catch (XmlException ex)
                        {
                            LoggingWrapper.Error(string.Format("Could not parse {0} to XML", file.Filename), ex);
                            if (errors != null) errors.Add(new XmlImportMessage(file.Filename, null, XmlImportMessage.Level.Error, "Could not parse {0} to XML: {1}", file.Filename, ex.Message));
                            continue;
                        }
                        #endregion

                        object obj = null;
                        // The importer may return any type or null, so the result is held as
                        // object until checked below.
                        obj = _importer.FromXml(elem);

                        if (CanSaveAttachmentsOnRetrieveData)
                        {
                            // Attachments are saved before the type check, so a file that is an
                            // entry while a submission was expected still has its attachments
                            // saved before being rejected.
                            var attReader = new PR3TransferPackageAttachmentReader(_package);
                            using (var mgr = new AttachmentManager(_attachRepo))
                            {
                                attReader.SaveAttachmentsFrom(zip, obj as PR3Entry, mgr);
                                attReader.SaveAttachmentsFrom(zip, obj as PR3Submission, mgr);
                            }
                        }

                        // A wrongly typed object is logged with full type names and reported with
                        // short names. It is left out of the results, and the importer's errors
                        // for that file are not collected.
                        if (obj != null && !(obj is T))
                        {
                            LoggingWrapper.Error(string.Format("{0} was an object of type {1}, but {2} was expected", file.Filename, obj.GetType().FullName, typeof(T).FullName));
                            if (errors != null) errors.Add(new XmlImportMessage(file.Filename, elem, XmlImportMessage.Level.Error, "{0} was an object of type {1}, but {2} was expected", file.Filename, obj.GetType().Name, typeof(T).Name));
                        }
                        else
                        {
                            // Importer errors are tagged with the file they came from, and they
                            // are copied only when the caller supplied a list.
                            var errs = _importer.GetErrors();
                            if (errs != null && errors != null)
                            {
                                foreach (var err in errs)
                                {
                                    err.SetFilename(file.Filename);
                                }
                                errors.AddRange(errs);
                            }
                            
                            // A null conversion with no exception adds nothing to the results.
                            if (obj != null) results.Add((T)obj);
                        }
                    }
                }
            }
            return results;
        }

        private RetrieveResult RetrieveFiles(ZipFile zip, string internalId)
        {
            var results = new List<XmlFile>();
            var errors = new List<XmlFile>();

            // Both names are lowercased, so matching ignores case: if the sanitized ID is "Abc",
            // the target is "abc.xml" and an entry named "ABC.xml" matches. The first matching
            // entry wins.
            var filename = GetObjectFilename(internalId).ToLower();
            var entry = zip.Entries.FirstOrDefault(ent => ent.FileName.ToLower() == filename);

            LoggingWrapper.Debug("Attempting to load {0}", entry != null ? entry.FileName : filename);

            // The error carries the lowercased name that was searched for, since no entry name is
            // available.
            if (entry == null)
            {
                errors.Add(new XmlFile { Filename = filename, Message = "Could not find file in transfer package" });
                return new RetrieveResult { Loaded = results, Errors = errors };
            }

            // The entry's contents are not read here; they are read later by LoadWithFixes in
            // RetrieveData.
            try
            {
                results.Add(new XmlFile { Filename = entry.FileName, Entry = entry });
            }
            catch (ZipException ex)
            {
                LoggingWrapper.Error(string.Format("Error loading file {0} from transfer package {1}", entry.FileName, _package.TransferPackageFilename), ex);
                errors.Add(new XmlFile { Filename = entry.FileName, Message = string.Format("Could not load file: {0}", ex.Message) });
            }

            return new RetrieveResult { Loaded = results, Errors = errors };
        }

        private string GetObjectFilename(IDeclarationData data)
        {
            return GetObjectFilename(data.InternalID);
        }

        private string GetObjectFilename(string internalId)
        {
            // This name is what RetrieveFiles searches for, so an object is found only if its file
            // was stored under the same sanitized name plus ".xml".
            return string.Format("{0}.xml", PathHelpers.ToUniqueSantizedFilename(internalId));
        }
    }
}
