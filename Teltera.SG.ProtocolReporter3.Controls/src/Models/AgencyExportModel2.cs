/*
 * Holds the state of an agency export: the submission, the chosen outputs (file, report) with file
 * name and submission date, and the validation gate in front of the export.
 * RefreshValidationResults validates the submission, picks which result categories show, decides
 * whether leaving the validation page needs a confirmation and, only when there are no errors,
 * computes a checksum and writes it onto the submission. ResolveReferences stores the submission's
 * entries and their references in the shared reference cache. Setters also announce the derived
 * HasSelectedExportOptions and CanLeaveValidationPage, so bindings on those update too. Submission
 * must be set before anything that reads its template or validates it.
 */
using System;
using System.Linq;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;


namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    internal class AgencyExportModel2 : PropertyChangeBase
    {
        private PR3Submission _submission;
        public PR3Submission Submission
        {
            get
            {
                return _submission;
            }
            set
            {
                _submission = value;
                // Raised on every set, without an equality check, because TemplateSupportsReports
                // depends on the submission's template code.
                OnPropertyChanged("TemplateSupportsReports");
            }
        }

        private bool _exportFile;
        public bool ExportFile
        {
            get
            {
                return _exportFile;
            }
            set
            {
                if (_exportFile != value)
                {
                    _exportFile = value;
                    OnPropertyChanged("ExportFile");
                    OnPropertyChanged("HasSelectedExportOptions");
                }
            }
        }

        private bool _exportReport;
        public bool ExportReport
        {
            get
            {
                return _exportReport;
            }
            set
            {
                // On a template without detail reports the value is forced to false. Setting true
                // there while the flag is already false changes nothing and raises no notice.
                var supported_value = TemplateSupportsReports ? value : false;

                if (_exportReport != supported_value)
                {
                    _exportReport = supported_value;
                    OnPropertyChanged("ExportReport");
                    OnPropertyChanged("HasSelectedExportOptions");
                }
            }
        }

        private string _exportFilename;
        public string ExportFilename
        {
            get
            {
                return _exportFilename;
            }
            set
            {
                if (_exportFilename != value)
                {
                    _exportFilename = value;
                    OnPropertyChanged("ExportFilename");
                    OnPropertyChanged("HasSelectedExportOptions");
                }
            }
        }


        private DateTime? _submissionDate;
        public DateTime? SubmissionDate
        {
            get
            {
                return _submissionDate;
            }
            set
            {
                // Notices are raised only when a date appears or disappears, or when two dates
                // differ. Null to null, or a date to the same date, stays silent.
                if ((_submissionDate.HasValue != value.HasValue) ||
                    (_submissionDate.HasValue && _submissionDate.Value != value.Value))
                {
                    _submissionDate = value;

                    OnPropertyChanged("SubmissionDate");
                    OnPropertyChanged("HasSelectedExportOptions");
                }
            }
        }


        private string _checksumValue;
        public string ChecksumValue
        {
            get
            {
                return this._checksumValue;
            }
            set
            {
                // No equality check, so every assignment, even of the same text, raises a notice.
                this._checksumValue = value;
                OnPropertyChanged("ChecksumValue");
            }
        }
        
        public bool TemplateSupportsReports
        {
            get
            {
                // Dereferences Submission, so it must already be set when this, the ExportReport
                // setter or a binding reads it.
                return DataTemplateFeatureSupport.SupportsDetailReports(Submission.DataTemplateCode);
            }
        }

        public bool HasSelectedExportOptions
        {
            get
            {
                // A file name is required only when file export is on. For example, ExportFile
                // true with ExportFilename "  " fails, while a report-only export with a date
                // passes without any name.
                bool doesFilenameMatch = (ExportFile == false ||
                                         (ExportFile && !String.IsNullOrWhiteSpace(ExportFilename)));
                bool doesDateExist = this.SubmissionDate != null;
                bool doesOptionExist = this.ExportFile || this.ExportReport;

                return doesDateExist && doesOptionExist && doesFilenameMatch;
            }
        }


        public bool PassedValidation
        {
            get
            {
                // Without a results model there is nothing to judge yet, so the page can't be left
                // before the first RefreshValidationResults.
                return ValidationResultsModel != null && ValidationResultsModel.ErrorCount == 0;
            }
        }

        private bool _LeaveValidationRequiresConfirmation;
        public bool LeaveValidationRequiresConfirmation
        {
            get
            {
                return this._LeaveValidationRequiresConfirmation;
            }
            set
            {
                // Both flags feed CanLeaveValidationPage, so their setters announce it as well.
                if (this._LeaveValidationRequiresConfirmation != value)
                {
                    this._LeaveValidationRequiresConfirmation = value;
                    OnPropertyChanged("LeaveValidationRequiresConfirmation");
                    OnPropertyChanged("CanLeaveValidationPage");
                }
            }
        }

        private bool _ConfirmLeaveValidationPage;
        public bool ConfirmLeaveValidationPage
        {
            get
            {
                return this._ConfirmLeaveValidationPage;
            }
            set
            {
                if (this._ConfirmLeaveValidationPage != value)
                {
                    this._ConfirmLeaveValidationPage = value;
                    OnPropertyChanged("ConfirmLeaveValidationPage");
                    OnPropertyChanged("CanLeaveValidationPage");
                }
            }
        }

        public bool CanLeaveValidationPage
        {
            get
            {
                // Errors always block leaving. Warnings block only until
                // ConfirmLeaveValidationPage is ticked, and a clean result passes straight
                // through.
                bool passed = PassedValidation;
                
                // Validation can be left only when it passed and either no confirmation
                // is required or the confirmation flag is checked.
                return passed && (!this.LeaveValidationRequiresConfirmation || this.ConfirmLeaveValidationPage);
            }
        }

        public ValidationResultsModel ValidationResultsModel { get; set; }

        public void ResolveReferences()
        {
            // Harvest the entry references.
            if (Submission == null || Submission.Declarations == null)
                return;

            // A deferred query, so it runs over the declarations again each time it is enumerated:
            // once for storing and once for gathering references.
            var entries = Submission.Declarations.SelectMany(d => d.Entries);
            foreach (var entry in entries)
            {
                // Every entry is placed in the cache before its references are passed on.
                ReferenceDataCache.Current.StoreEntry(entry);
            }

            var references = entries.Where(e => e.References != null)
                                    .SelectMany(e => e.References);

            if (references != null)
            {
                // Receives the flattened references of all entries that have any, still as a
                // deferred sequence.
                ReferenceDataCache.Current.UpdateReferencesPermanent(references);
            }
        }

        public void RefreshValidationResults()
        {
            // Created on the first refresh and reused afterwards, so bindings keep the same
            // object.
            if (ValidationResultsModel == null)
            {
                ValidationResultsModel = new ValidationResultsModel();
            }
             
            ValidationResultSet results;

            // The validator is disposed right after validating; only its result set is kept.
            using (ValidationManager validator = new ValidationManager(DataRepository.Current))
            {
                results = validator.ValidateSubmission(this.Submission);
            }

            ValidationResultsModel.SetResults(results, null, null);

            // Reset which result categories are shown to the appropriate default.
            if (ValidationResultsModel.ErrorCount > 0)
            {
                // With errors only errors are shown, the checksum is cleared and both confirmation
                // flags are reset, so CanLeaveValidationPage is false.
                ValidationResultsModel.ShowErrors = true;
                ValidationResultsModel.ShowWarnings = false;
                ValidationResultsModel.ShowInfo = false;

                ChecksumValue = string.Empty;
                LeaveValidationRequiresConfirmation = false;
                ConfirmLeaveValidationPage = false;
            }
            else
            {
                ValidationResultsModel.ShowErrors = true;
                ValidationResultsModel.ShowWarnings = true;
                ValidationResultsModel.ShowInfo = true;

                if (ValidationResultsModel.WarningCount > 0)
                {
                    // The confirmation is cleared on every refresh, so after each revalidation the
                    // user has to confirm the warnings again.
                    LeaveValidationRequiresConfirmation = true;
                    ConfirmLeaveValidationPage = false;
                }
                else
                {
                    LeaveValidationRequiresConfirmation = false;
                    ConfirmLeaveValidationPage = false;
                }

                // Only generate checksum values when there are no validation errors.
                var checksum = new PR3Checksum(Submission, DataRepository.Current, ReferenceDataCache.Current);
                                                                
                // The checksum built from the submission, the repository and the reference cache
                // is both shown here and written onto the submission itself.
                ChecksumValue = checksum.Value;

                Submission.REPORT_ChecksumValue = checksum.Value;
            }

            // PassedValidation has no setter, so it is announced here. CanLeaveValidationPage is
            // raised again because a changed ErrorCount alters it even when neither flag changed.
            OnPropertyChanged("PassedValidation");
            OnPropertyChanged("CanLeaveValidationPage");
        }
    }
}
