/*
 * Imports one submission from a transfer package: keeps the chosen import type, rebuilds the
 * import warnings, and builds a preview copy of the packaged submission. The constructor and each
 * real change of ImportType run GenerateWarnings. GenerateWarnings clears Warnings and, for a
 * checked item, checks the package's submission ID and entry IDs against DataRepository.Current.
 * GetViewable turns off attachment saving and merge/fixup on the package's data reader while it
 * reads. It then clones the submission, prefixes its IDs with PREVIEW_, loads the attachments and
 * caches the result. Last, it turns both reader flags back on.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using System.Windows;

namespace Teltera.SG.ProtocolReporter3.Controls.Models {
    #region ImportingModels
    public class ImportingSubmissionItemModel : ImportingItemModel {
        private SubmissionImportType _importType;
        /// <summary>
        /// Preview cache filled by the first GetViewable call that gets a non-null clone; later
        /// calls return it without reading the package again.
        /// </summary>
        private PR3Submission _viewable = null;

        #region Properties

        /// <summary>
        /// Invoked by GenerateWarnings for FullSubmission, and for EntriesOnly only when the
        /// package has no entries; never invoked for an unchecked item.
        /// </summary>
        private Action CallbackOnImportTypeChanged { get; set; }


        public SubmissionImportType ImportType {
            get { return _importType; }
            set {
                // The old value is compared before it is overwritten, so assigning the same type
                // rebuilds no warnings and raises no notification.
                var hasChanges = _importType != value;
                _importType = value;
                if (hasChanges) {
                    GenerateWarnings();
                    OnPropertyChanged("ImportType");
                }
            }
        }
        #endregion
        #region Methods

        public PR3Submission GetViewable(PR3TransferPackage package) {
            package.DataReader.CanSaveAttachmentsOnRetrieveData = false;
            package.DataReader.CanMergeAndFixupData = false;

            if (_viewable == null) {
                // The submission is read by the package item's InternalID; if the clone is null
                // nothing is cached, and the next call reads again.
                _viewable = DataObjectInitializer.CloneSubmission(package.DataReader.RetrieveSubmission(Item.InternalID, null), false);
                if (_viewable != null) {
                    // For example "S1" becomes "PREVIEW_S1", so preview IDs differ from the IDs of
                    // the packaged objects.
                    _viewable.InternalID = string.Format("PREVIEW_{0}", _viewable.InternalID);

                    // Each document reference gets its attachment from the package's attachment
                    // reader and a PREVIEW_ AttachedDataID; declarations and entries below repeat
                    // this.
                    foreach (var doc in _viewable.DocumentReferences) {
                        doc.AttachmentTempFile = package.AttachmentReader.RetrieveAttachment(doc);
                        doc.AttachedDataID = string.Format("PREVIEW_{0}", doc.AttachedDataID);
                    }

                    //if the submission has something, update them
                    if (_viewable.Declarations != null) {
                        foreach (var d in _viewable.Declarations) {
                            d.InternalID = string.Format("PREVIEW_{0}", d.InternalID);
                            foreach (var doc in d.DocumentReferences) {
                                doc.AttachmentTempFile = package.AttachmentReader.RetrieveAttachment(doc);
                                doc.AttachedDataID = string.Format("PREVIEW_{0}", doc.AttachedDataID);
                            }

                            // Entries are null-checked the same way as declarations before their
                            // IDs and documents are rewritten.
                            if (d.Entries != null) {
                                foreach (var e in d.Entries) {
                                    e.InternalID = string.Format("PREVIEW_{0}", e.InternalID);
                                    foreach (var doc in e.DocumentReferences) {
                                        doc.AttachmentTempFile = package.AttachmentReader.RetrieveAttachment(doc);
                                        doc.AttachedDataID = string.Format("PREVIEW_{0}", doc.AttachedDataID);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            package.DataReader.CanSaveAttachmentsOnRetrieveData = true;
            package.DataReader.CanMergeAndFixupData = true;
            return _viewable;
        }
        #endregion
        #region Constructor

        public ImportingSubmissionItemModel(PackageItem item, Action callbackOnImportTypeChanged)
            : base(item) {
            // Set through the field, not the setter, so no change notification is raised and the
            // constructor builds the first warnings itself.
            _importType = SubmissionImportType.FullSubmission;
            this.CallbackOnImportTypeChanged = callbackOnImportTypeChanged;
            GenerateWarnings();
        }
        #endregion

        /// <summary>
        /// Warnings is created once and then only cleared, so anything bound to it keeps the same
        /// collection.
        /// </summary>
        protected override void GenerateWarnings() {
            if (Warnings == null) {
                Warnings = new ObservableCollection<ImportWarning>();
            }
            else {
                Warnings.Clear();
            }

            // An unchecked item ends with an empty warning list and no callback.
            if (!IsChecked) { return; }

            //Check import data with external data
            using (SubmissionReader sr = new SubmissionReader(DataRepository.Current)) {
                using (EntryReader er = new EntryReader(DataRepository.Current)) {

                    //check existence
                    var importSubmissionExists = sr.SubmissionExists(Item.InternalID);

                    //check entries
                    var entriesInImport = Item.EntryHeaders != null
                        ? Item.EntryHeaders.Select(eh => eh.InternalID)
                        : Enumerable.Empty<string>();

                    //if there are no entries
                    if (ImportType == SubmissionImportType.EntriesOnly && entriesInImport.Count() == 0) {
                        // EntriesOnly with no entry headers gives only this warning, runs the
                        // callback and skips both existence checks.
                        Warnings.Add(new ImportWarning(FormLabels.TransferPackageSubmissionHasNoEntriesToBeImported));
                        CallbackOnImportTypeChanged.Invoke();
                        return;
                    }

                    // The callback runs before the repository lookups; EntriesOnly with entries
                    // never triggers it.
                    if (ImportType == SubmissionImportType.FullSubmission) { CallbackOnImportTypeChanged.Invoke(); }
                    // Asks the repository for headers with the import's entry IDs, then tests
                    // whether any returned ID is one of them. For example, import {E1, E2} and
                    // repository holding E2 gives true.
                    var importEntriesExists = er.GetEntryHeaderById(entriesInImport.ToArray()).Select(eh => eh.InternalID).Any(id => entriesInImport.Contains(id));

                    // Both operands are already computed bools, so & acts like &&. The
                    // submission-exists warning applies only to full imports, while the entries
                    // warning applies to either type.
                    if (ImportType == SubmissionImportType.FullSubmission & importSubmissionExists) {
                        Warnings.Add(new ImportWarning(FormLabels.TransferPackageImportSubmissionExists));
                    }
                    if (importEntriesExists) {
                        Warnings.Add(new ImportWarning(FormLabels.TransferPackageImportSubmissionEntriesExist));
                    }
                }
            }
        }
    }
    #endregion
}
