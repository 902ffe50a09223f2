/*
 * Backs a multi-page wizard that exports declaration items as a transfer package. On page 1 the
 * user picks header items into SelectedItemHeaders and chooses a mode and a file name.
 * RefreshValidationResults loads the full entries and submissions for those headers by ID,
 * validates each one, and sets the flags that decide whether leaving the validation page needs
 * confirmation. AttachSaveEvents subscribes to static editor events so that any edit or delete
 * sets NeedsRefresh and, when no load is running, drops the loaded items so the next refresh
 * reloads them. DetachSaveEvents must be paired with it, because static events keep a subscribed
 * model reachable. Replacing FullItemsForExport clears all four bulk status choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.ObjectModel;
using System.IO;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    class ExportTransferPackageWizardModel : PropertyChangeBase
    {
        #region ctor

        /// <summary>
        /// Starts with an empty collection so RefreshFullItemsForExport can query the headers
        /// without a null check.
        /// </summary>
        public ExportTransferPackageWizardModel()
        {
            SelectedItemHeaders = new ObservableCollection<IDeclarationData>();
        }


        #endregion

        #region properties

        #region bulk update statuses
        /// <summary>
        /// Tri-state flag that is reset to null whenever FullItemsForExport is replaced. The setter
        /// notifies only on a real change.
        /// </summary>
        bool? _setEntryStatus;
        public bool? SetEntryStatus
        {
            get { return _setEntryStatus; }
            set
            {
                bool? old = _setEntryStatus;
                _setEntryStatus = value;
                if (old != value)
                    OnPropertyChanged("SetEntryStatus");
            }
        }


        bool? _setSubmissionStatus;
        public bool? SetSubmissionStatus
        {
            get { return _setSubmissionStatus; }
            set
            {
                bool? old = _setSubmissionStatus;
                _setSubmissionStatus = value;
                if (old != value)
                    OnPropertyChanged("SetSubmissionStatus");
            }
        }


        /// <summary>
        /// The chosen status is nullable so that no selection can be shown. It is also cleared when
        /// the item set is replaced.
        /// </summary>
        PR3EntryStatus? _newEntryStatus;
        public PR3EntryStatus? NewEntryStatus
        {
            get { return _newEntryStatus; }
            set
            {
                PR3EntryStatus? old = _newEntryStatus;
                _newEntryStatus = value;
                if (old != value)
                    OnPropertyChanged("NewEntryStatus");
            }
        }


        PR3SubmissionStatus? _newSubmissionStatus;
        public PR3SubmissionStatus? NewSubmissionStatus
        {
            get { return _newSubmissionStatus; }
            set
            {
                PR3SubmissionStatus? old = _newSubmissionStatus;
                _newSubmissionStatus = value;
                if (old != value)
                    OnPropertyChanged("NewSubmissionStatus");
            }
        }


        /// <summary>
        /// Also true when there are only submissions. For example, with a set holding one
        /// PR3Submission, the first Any is false, HasSubmissions is true, and the result is true.
        /// </summary>
        public bool HasEntries
        {
            get
            {
                if (FullItemsForExport == null) return false;
                if (FullItemsForExport.Any(i => i is PR3Entry))
                    return true;
                return HasSubmissions;
            }
        }

        public bool HasSubmissions
        {
            get
            {
                if (FullItemsForExport == null) return false;
                return FullItemsForExport.Any(i => i is PR3Submission);
            }
        }


        /// <summary>
        /// The options to populate the entry bulk update combobox.
        /// Uses the Null pattern with null = no value.
        /// </summary>
        public IEnumerable<EntryStatusSelection> EntryStatusOptions
        {
            get
            {
                // A new option list is generated on every read.
                return EntryStatusSelection.GenerateWithNullOption();
            }
        }

        /// <summary>
        /// The options to populate the submission bulk update combobox.
        /// Uses the Null pattern with null = no value.
        /// </summary>
        public IEnumerable<SubmissionStatusSelection> SubmissionStatusOptions
        {
            get
            {
                return SubmissionStatusSelection.GenerateWithNullOption();
            }
        }



        #endregion


        #region Progress

        /// <summary>
        /// The progress setters notify on every assignment without checking whether the value
        /// changed.
        /// </summary>
        int _progressCurrent=0;
        public int ProgressCurrent
        {
            get { return _progressCurrent; }
            set { _progressCurrent = value; OnPropertyChanged("ProgressCurrent"); }
        }

        int _progressTotal;
        public int ProgressTotal
        {
            get { return _progressTotal; }
            set { _progressTotal = value; OnPropertyChanged("ProgressTotal"); }
        }

        #endregion


        #region Properties for Page 1

        ExportTransferPackageWizardMode? _exportMode;
        public ExportTransferPackageWizardMode? ExportMode
        {
            get { return _exportMode; }
            set { ExportTransferPackageWizardMode? old = _exportMode; _exportMode = value;if (old != value) OnPropertyChanged("ExportMode"); }
        }

        ObservableCollection<IDeclarationData> _selectedItemHeaders;
        public ObservableCollection<IDeclarationData> SelectedItemHeaders
        {
            get { return _selectedItemHeaders; }
            set { _selectedItemHeaders = value; OnPropertyChanged("SelectedItemHeaders"); }
        }

        ObservableCollection<IDeclarationData> _fullItemsForExport;
        public ObservableCollection<IDeclarationData> FullItemsForExport
        {
            get { return _fullItemsForExport; }
            // The comparison is by reference, so assigning the same collection instance does
            // nothing. A new collection, even one with equal items, or null notifies HasEntries
            // and HasSubmissions and clears the four bulk status properties below.
            set { bool change = !Object.ReferenceEquals( _fullItemsForExport,value); _fullItemsForExport = value; if (change){ OnPropertyChanged("FullItemsForExport"); OnPropertyChanged("HasEntries");OnPropertyChanged("HasSubmissions");
            // Clearing these means a status chosen for one item set never carries over to another
            // set.
            SetEntryStatus = null;
            SetSubmissionStatus = null;
            NewEntryStatus = null;
            NewSubmissionStatus = null;
            }
            }
        }

        /// <summary>
        /// Returns false for blank input. A root such as "C:\" gives a null folder, and a bare name
        /// gives an empty one; Path.GetFullPath throws an ArgumentException (or a subclass of it)
        /// for both, and the catch turns that into false.
        /// </summary>
        public bool FileSelected
        {
            get
            {
                if (String.IsNullOrWhiteSpace(FileName))
                    return false;

                string path;
                string filename;
                try
                {
                    path = Path.GetFullPath(Path.GetDirectoryName(FileName));
                    filename = Path.GetFileName(FileName);
                }
                catch (ArgumentException)
                {
                    return false;
                }

                // The folder must already exist, and neither part may contain characters the
                // platform marks as invalid.
                if (!Directory.Exists(path))
                    return false;
                foreach (char c in Path.GetInvalidPathChars())
                {
                    if (path.Contains(c))
                        return false;
                }
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    if (filename.Contains(c))
                        return false;
                }
                return true;

              
            }
        }
        string _FileName;
        public string FileName
        {
            get { return _FileName; }
            // FileSelected is derived from FileName, so it is notified together with it.
            set { bool change = (_FileName != value); _FileName = value; if (change) { OnPropertyChanged("FileName"); OnPropertyChanged("FileSelected"); } }
        }

        /// <summary>
        /// Set to true by DataChanged and reset to false at the end of RefreshValidationResults.
        /// </summary>
        bool _needsRefresh;
        public bool NeedsRefresh
        {
            get { return _needsRefresh; }
            set
            {
                bool change = !(_needsRefresh == value);
                _needsRefresh = value; if(change)
                    OnPropertyChanged("NeedsRefresh");
            }
        }

        #region Data Saving Events

        /// <summary>
        /// Each subscription binds to the DataChanged overload whose parameters match that event's
        /// delegate. Calling this method twice subscribes the handlers twice.
        /// </summary>
        public void AttachSaveEvents()
        {
            EditorWindowManager.EntryDeleted += DataChanged;
            EditorWindowManager.SubmissionDeleted += DataChanged;
            EditorWindowManager.EntryUpdated += DataChanged;
            EditorWindowManager.SubmissionUpdated += DataChanged;
            EditorWindowManager.EntryUpdated2 += DataChanged;
            EditorWindowManager.SubmissionUpdated2 += DataChanged;
        }

        public void DetachSaveEvents()
        {
            EditorWindowManager.EntryDeleted -= DataChanged;
            EditorWindowManager.SubmissionDeleted -= DataChanged;
            EditorWindowManager.EntryUpdated -= DataChanged;
            EditorWindowManager.SubmissionUpdated -= DataChanged;
            EditorWindowManager.EntryUpdated2 -= DataChanged;
            EditorWindowManager.SubmissionUpdated2 -= DataChanged;
        }

        /// <summary>
        /// Always marks the data as stale. It discards the loaded items only when IsWorking is
        /// false, so a load in progress is not cleared underneath itself. Nulling the collection
        /// also clears the bulk status choices through the setter.
        /// </summary>
        void DataChanged()
        {
            this.NeedsRefresh = true;

            if (!IsWorking)
            {
                FullItemsForExport = null;
            }
        }

        /// <summary>
        /// The typed overloads ignore their arguments and only adapt the different event signatures
        /// to the shared handler.
        /// </summary>
        void DataChanged(PR3Entry[] entries)
        {
            this.DataChanged();
        }

        void DataChanged(PR3Submission[] entries)
        {
            this.DataChanged();
        }

        void DataChanged(string openerName, bool isEditingComplete, PR3Entry[] entries)
        {
            this.DataChanged();
        }

        void DataChanged(string openerName, bool isEditingComplete, PR3Submission[] submissions)
        {
            this.DataChanged();
        }

        void DataChanged(string[] ids)
        {
            this.DataChanged();

            if (!IsWorking)
            {
                FullItemsForExport = null;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Creates the results model on first use and reuses it afterwards.
        /// </summary>
        internal void RefreshValidationResults()
        {
            if (this.ValidationResultsModel == null)
                this.ValidationResultsModel = new ValidationResultsModel();

            // The items are reloaded only when they have been discarded, for example after
            // DataChanged. Otherwise the previously loaded set is validated again.
            if( FullItemsForExport == null) 
                RefreshFullItemsForExport();


            // Entries stay a lazy query over the collection, so they are enumerated both by the
            // validation loop and by SetResults. Submissions are copied to a list.
            var entries = FullItemsForExport.OfType<PR3Entry>();
            var submissions = FullItemsForExport.OfType<PR3Submission>().ToList();

            //populate the validation results
            var results = new ValidationResultSet();
            // Every entry and every submission adds its results to the same set. The manager is
            // disposed once all items are validated.
            using (var res = new ValidationManager(DataRepository.Current))
            {
                foreach (var ent in entries)
                {
                    results.AddRange( res.ValidateEntry(ent) );
                }
                foreach (var sub in submissions)
                {
                    results.AddRange( res.ValidateSubmission(sub) );
                }
            }
            

            this.ValidationResultsModel.SetResults(results , entries  , submissions);


            //set the navigation flags for the wizard
            if (ValidationResultsModel.Results.Any(r=>r.MessageType == ValidationMessageType.Error || r.MessageType==ValidationMessageType.Warning))
            {
                this.LeaveValidationRequiresConfirmation = true;
                this.ConfirmLeaveValidationPage = false;
            }
            else
            {
                this.LeaveValidationRequiresConfirmation = false;
                this.ConfirmLeaveValidationPage = false;
            }

            //reset the flag to say we dont need to refresh the entries - we just did.
            NeedsRefresh = false;
        }

        /// <summary>
        /// IsWorking is raised for the duration of the load so that DataChanged does not null the
        /// collection meanwhile. The headers supply only InternalID values, and the readers fetch
        /// the full objects by those ID arrays.
        /// </summary>
        void RefreshFullItemsForExport()
        {
            IsWorking = true;

            //load the full entries and submssions for validation and export
            using (var sre = new SubmissionReader(DataRepository.Current))
            using (var ere = new EntryReader(DataRepository.Current))
            {
                var ents = ere.GetEntryById(SelectedItemHeaders.OfType<PR3Entry>().Select(ent => ent.InternalID).ToArray());
                var subs = sre.GetSubmissionById(SelectedItemHeaders.OfType<PR3Submission>().Select(sub => sub.InternalID).ToArray());

                // Union drops items that are equal under the default comparer and keeps entries
                // ahead of submissions. Assigning through the property raises notifications and
                // resets the bulk statuses.
                FullItemsForExport = new ObservableCollection<IDeclarationData>(ents.Cast<IDeclarationData>().Union(subs.Cast<IDeclarationData>()));
            }      

            IsWorking = false;

        }

        /// <summary>
        /// Null until RefreshValidationResults first runs.
        /// </summary>
        public ValidationResultsModel ValidationResultsModel { get; set; }

        #region properties for page 2

        
        bool _LeaveValidationRequiresConfirmation;
        public bool LeaveValidationRequiresConfirmation
        {
            get { return _LeaveValidationRequiresConfirmation; }
            set {
                bool change = !(_LeaveValidationRequiresConfirmation == value);
                _LeaveValidationRequiresConfirmation = value; 
                
                if(change){
                    OnPropertyChanged("LeaveValidationRequiresConfirmation");
                    OnPropertyChanged("CanLeaveValidationPage");
                }
            }
        }

        bool _ConfirmLeaveValidationPage;
        public bool ConfirmLeaveValidationPage
        {
            get { return _ConfirmLeaveValidationPage; }
            set
            {
                bool change = !(_ConfirmLeaveValidationPage == value);

                _ConfirmLeaveValidationPage = value;

                if (change)
                {
                    OnPropertyChanged("ConfirmLeaveValidationPage");
                    OnPropertyChanged("CanLeaveValidationPage");
                }

            }
        }
        /// <summary>
        /// Leaving is allowed when no confirmation is required, or when one is required and has
        /// been given. With RequiresConfirmation true and Confirm false, the result is false.
        /// </summary>
        public bool CanLeaveValidationPage { get { return !LeaveValidationRequiresConfirmation || ConfirmLeaveValidationPage; } }
        
        #endregion

        #region properties for page 3

        bool _finalError;
        public bool FinalError
        {
            get { return _finalError; }
            // Notifies on every assignment, including FinalSuccess and CanFinish, which both
            // depend on this flag.
            set { _finalError = value; OnPropertyChanged("FinalError"); OnPropertyChanged("FinalSuccess"); OnPropertyChanged("CanFinish");}
        }

        bool _finalWarning;
        public bool FinalWarning
        {
            get { return _finalWarning; }
            set { _finalWarning = value; OnPropertyChanged("FinalWarning"); OnPropertyChanged("FinalSuccess"); OnPropertyChanged("CanFinish"); }
        }

        public bool FinalSuccess{
            get{return !FinalWarning && !FinalError;}
        }

        string _userMessage;
        public string UserMessage
        {
            get { return _userMessage; }
            set { _userMessage = value; OnPropertyChanged("UserMessage"); }
        }

        public bool CanFinish
        {
            get
            {
                // In this wizard, finishing depends only on the error flag; a warning alone does
                // not block it.
                return !FinalError;
            }
        }


        #endregion



        #region Action Parent Properties

        string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }


        string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }



        #endregion

        /// <summary>
        /// A plain field with no change notification. It is read only by the DataChanged guard.
        /// </summary>
        public bool IsWorking = false;
        #endregion




    }
}
