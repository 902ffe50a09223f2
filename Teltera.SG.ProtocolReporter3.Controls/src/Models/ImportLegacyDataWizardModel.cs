/*
 * Holds the state of a wizard that imports a legacy submission file: the chosen data template
 * plugin, its file specification, the file name, the statuses and title to apply, and the outcome
 * of the import. The constructor keeps only loaded plugins that support legacy import and selects
 * the default plugin if it is among them, otherwise the first one. Selecting a template reloads
 * the list of file specifications and may replace the selected specification. Setters raise change
 * notifications, and some also notify computed properties (FileSelected, ImportSuccess, CanFinish)
 * so that bound controls refresh. Import outcomes are assigned from outside, and CanFinish
 * combines them.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    /// <summary>
    /// Model class for the ImportLegacyDataWizard control
    /// </summary>
    public class ImportLegacyDataWizardModel : Data.Common.DataTypes.PropertyChangeBase
    {
        #region Fields

        private bool _setEntryStatus;

        /// <summary>
        /// Both the new entry status and the new submission status start as SubmittedToAgency.
        /// </summary>
        private PR3EntryStatus _newEntryStatus = PR3EntryStatus.SubmittedToAgency;

        private PR3SubmissionStatus _newSubmissionStatus = PR3SubmissionStatus.SubmittedToAgency;

        /// <summary>
        /// "Submision title" is a user-define field to describe the submission.
        /// </summary>
        private string _submissionTitle = null;

        /// <summary>
        /// Backing field for SelectedDataTemplateID; changing it through the property reloads the
        /// file specifications.
        /// </summary>
        private string _selectedDataTemplateID;

        /// <summary>
        /// Null when no template is selected or the plugin exposes no supported file specs;
        /// otherwise a list built with ToList from the plugin's specs.
        /// </summary>
        private List<LegacyFileSpecification> _importFileSpecifications;

        private LegacyFileSpecification _selectedImportFileSpec;

        private string _fileName;

        private LegacySubmission _importedSubmission;

        private bool _importError;

        private bool _importWarning;

        private string _userMessage;

        private PR3Submission _transformedSubmission;

        /// <summary>
        /// Unlike most fields here, its setter raises a notification even when the value is
        /// unchanged.
        /// </summary>
        private Data.Common.Managers.DataObjectInitializer.LegacySubmissionResults _results;

        #endregion Fields

        #region Properties

        public bool SetEntryStatus
        {
            get { return _setEntryStatus; }
            set
            {
                // The value is compared before assignment so that assigning the same value again
                // raises no notification; most setters below follow this pattern.
                var hasChanged = _setEntryStatus != value;
                _setEntryStatus = value;
                if (hasChanged)
                {
                    OnPropertyChanged("SetEntryStatus");
                }
            }
        }

        public PR3EntryStatus NewEntryStatus
        {
            get { return _newEntryStatus; }
            set
            {
                var hasChanged = _newEntryStatus != value;
                _newEntryStatus = value;
                if (hasChanged)
                {
                    OnPropertyChanged("NewEntryStatus");
                }
            }
        }

        public PR3SubmissionStatus NewSubmissionStatus
        {
            get { return _newSubmissionStatus; }
            set
            {
                var hasChanged = _newSubmissionStatus != value;
                _newSubmissionStatus = value;
                if (hasChanged)
                {
                    OnPropertyChanged("NewSubmissionStatus");
                }
            }
        }

        /// <summary>
        /// GenerateWithoutNullOption is called on every read; the result is not cached.
        /// </summary>
        public IEnumerable<EntryStatusSelection> EntryStatusOptions
        {
            get
            {
                return EntryStatusSelection.GenerateWithoutNullOption();
            }
        }

        public IEnumerable<SubmissionStatusSelection> SubmissionStatusOptions
        {
            get
            {
                return SubmissionStatusSelection.GenerateWithoutNullOption();
            }
        }

        /// <summary>
        /// "Submission Title" is a user-define field to describe the submission.
        /// </summary>
        public string SubmissionTitle
        {
            get { return _submissionTitle; }
            set
            {
                // The notification is raised on every assignment, even when the title is
                // unchanged.
                _submissionTitle = value;
                OnPropertyChanged("SubmissionTitle");
            }
        }

        public void SetSubmissionTitle()
        {
            // A title the user has already entered is kept; only a null or whitespace title is
            // replaced.
            if (String.IsNullOrWhiteSpace(SubmissionTitle))
            {
                // The timestamp has a four-digit year, an abbreviated month name, the day and
                // 24-hour time. The invariant culture keeps the month abbreviation the same on
                // every locale. GetFileName drops the directory, so "C:\data\old.xml" contributes
                // "old.xml".
                SubmissionTitle = String.Format(FormLabels.LegacyImport_SubmissionTitleFormat, System.IO.Path.GetFileName(FileName),
                    DateTime.Now.ToString("yyyy-MMM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
        }
        #endregion Properties


        #region Constructors

        /// <summary>
        /// Constructor - no plugin specified
        /// </summary>
        public ImportLegacyDataWizardModel()
        {
            // When no plugins are loaded, DataTemplates stays null and no template is selected, so
            // ImportFileSpecifications also stays null.
            if (PluginManager.Current.Plugins.Count() > 0)
            {
                // Get the list of Data Template Plugins that support legacy import
                DataTemplates = PluginManager.Current.Plugins.Where(dtp => DataTemplateFeatureSupport.SupportsLegacyImport(dtp.Info.ID)).ToList();

                // Try to use the default Plugin.
                // Otherwise use the first one in the list.
                if (DataTemplates.Any(dt => dt.Info.ID == PluginManager.Current.DefaultPlugin.Info.ID))
                {
                    // Assigning through the property triggers UpdateImportFileSpecifications, so
                    // the spec list is filled during construction.
                    SelectedDataTemplateID = PluginManager.Current.DefaultPlugin.Info.ID;
                }
                else
                {
                    // If no plugin supports legacy import, the ID stays null. The field already
                    // holds null, so no change is detected and no update runs.
                    SelectedDataTemplateID = (DataTemplates.Any() ? DataTemplates.First().Info.ID : null);
                }
            }
        }

        #endregion

        #region Properties

        public string SelectedDataTemplateID
        {
            get { return _selectedDataTemplateID; }
            set
            {
                var hasChanged = _selectedDataTemplateID != value;
                _selectedDataTemplateID = value;
                if(hasChanged)
                {
                    OnPropertyChanged("SelectedDataTemplateID");
                    // The spec list is reloaded only when the ID actually changes.
                    UpdateImportFileSpecifications();
                }
            }
        }

        /// <summary>
        /// Null when no plugins are loaded; otherwise it holds only plugins that support legacy
        /// import.
        /// </summary>
        public List<DataTemplatePluginBase> DataTemplates { get; private set; }

        /// <summary>
        /// Update the list of valid import file specifications based on the selected Data Template.
        /// </summary>
        private void UpdateImportFileSpecifications()
        {
            // A blank ID clears both the list and the selection.
            if (String.IsNullOrWhiteSpace(SelectedDataTemplateID))
            {
                _importFileSpecifications = null;
                OnPropertyChanged("ImportFileSpecifications");
                // Going through the property raises SelectedImportFileSpec only if a spec was
                // selected before.
                SelectedImportFileSpec = null;
                return;
            }

            var dtp = PluginManager.Current.GetPlugin(SelectedDataTemplateID);
            // A missing link anywhere in plugin, factory, LegacyImport or SupportedFileSpecs is
            // handled like having no template.
            if (dtp == null || dtp.LegacyDataObjectFactory == null ||
                dtp.LegacyDataObjectFactory.LegacyImport == null ||
                dtp.LegacyDataObjectFactory.LegacyImport.SupportedFileSpecs == null)
            {
                _importFileSpecifications = null;
                OnPropertyChanged("ImportFileSpecifications");
                SelectedImportFileSpec = null;
                return;
            }

            _importFileSpecifications = dtp.LegacyDataObjectFactory.LegacyImport.SupportedFileSpecs.ToList();

            OnPropertyChanged("ImportFileSpecifications");

            // A selection that also appears in the new list is kept, by Contains equality.
            // Otherwise the first spec is chosen, or null if the list is empty. The field is
            // written directly, so the notification below covers it.
            if (!_importFileSpecifications.Contains(_selectedImportFileSpec))
            {
                _selectedImportFileSpec = _selectedImportFileSpec = ImportFileSpecifications.FirstOrDefault();
            }

            // Raised whether or not the selection changed.
            OnPropertyChanged("SelectedImportFileSpec");
        }

        /// <summary>
        /// Has no setter; the list changes only in UpdateImportFileSpecifications, which raises its
        /// notification.
        /// </summary>
        public List<LegacyFileSpecification> ImportFileSpecifications
        {
            get
            {
                return _importFileSpecifications;
            }
        }

        public LegacyFileSpecification SelectedImportFileSpec
        {
            get { return _selectedImportFileSpec; }
            set
            {
                var hasChanged = _selectedImportFileSpec != value;
                _selectedImportFileSpec = value;
                if(hasChanged)
                {
                    OnPropertyChanged("SelectedImportFileSpec");
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                var hasChanged = _fileName != value;
                _fileName = value;
                if(hasChanged)
                {
                    OnPropertyChanged("FileName");
                    // FileSelected is derived from FileName, so it is notified at the same time.
                    OnPropertyChanged("FileSelected");
                }
            }
        }

        public bool FileSelected
        {
            // True for any non-blank name; the file itself is not checked.
            get { return !String.IsNullOrWhiteSpace(FileName); }
        }

        public LegacySubmission ImportedSubmission
        {
            get { return _importedSubmission; }
            set
            {
                var hasChanged = _importedSubmission != value;
                _importedSubmission = value;
                if(hasChanged)
                {
                    OnPropertyChanged("ImportedSubmission");
                }
            }
        }

        public bool ImportError
        {
            get { return _importError; }
            set
            {
                var hasChanged = _importError != value;
                _importError = value;
                if(hasChanged)
                {
                    OnPropertyChanged("ImportError");
                    // ImportError feeds both ImportSuccess and CanFinish, so both are notified.
                    OnPropertyChanged("ImportSuccess");
                    OnPropertyChanged("CanFinish");
                }
            }
        }

        public bool ImportWarning
        {
            get { return _importWarning; }
            set
            {
                var hasChanged = _importWarning != value;
                _importWarning = value;
                if(hasChanged)
                {
                    OnPropertyChanged("ImportWarning");
                    // Warnings affect ImportSuccess but not CanFinish, so a warning alone does not
                    // block finishing.
                    OnPropertyChanged("ImportSuccess");
                }
            }
        }

        /// <summary>
        /// Inverse of the ImportWarning or ImportError fields.
        /// </summary>
        public bool ImportSuccess
        {
            // For example, with a warning and no error this is false, while CanFinish can still be
            // true.
            get { return (!ImportWarning && !ImportError); }
        }

        public string UserMessage
        {
            get { return _userMessage; }
            set
            {
                var hasChanged = _userMessage != value;
                _userMessage = value;
                if(hasChanged)
                {
                    OnPropertyChanged("UserMessage");
                }
            }
        }

        /// <summary>
        /// Assigned when we call tranform on LegacySubmission. 
        /// </summary>
        public PR3Submission TransformedSubmission
        {
            get { return _transformedSubmission; }
            set
            {
                var hasChanged = _transformedSubmission != value;
                _transformedSubmission = value;
                if(hasChanged)
                {
                    OnPropertyChanged("TransformedSubmission");
                    // CanFinish depends on whether a transformed submission exists, so it is
                    // notified here as well.
                    OnPropertyChanged("CanFinish");
                }
            }
        }

        /// <summary>
        /// If no import errors, we can finish, even if there
        /// were Warnings.
        /// </summary>
        public bool CanFinish
        {
            // Both conditions are required: with no error but a null TransformedSubmission, the
            // result is false.
            get { return ((!ImportError) && (TransformedSubmission != null)); }
        }

        public Data.Common.Managers.DataObjectInitializer.LegacySubmissionResults Results
        {
            get { return _results; }
            set
            {
                // Notifies on every assignment, without checking for a change.
                _results = value;
                OnPropertyChanged("Results");
            }
        }
        #endregion
    }
}
