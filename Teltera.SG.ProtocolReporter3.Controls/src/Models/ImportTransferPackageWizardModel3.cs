/*
 * Drives the import of a transfer package in steps. LoadTransferPackage reads the chosen file into
 * TransferPackage, checks that a plugin is loaded for each data template in it, and builds
 * Submissions from the submission items whose plugin is available. Once a type has been set for
 * each submission, UpdateEntries builds Entries from the standalone entry items plus the headers
 * of ticked entries-only submissions. PopulateItemsToImport then collects the ticked full
 * submissions and ticked entries, so the calls must come in that order. The derived page flags
 * have no setters, so SubmissionSelectionChanged and EntrySelectionChanged must be called after
 * tick changes. Results, FinalError, FinalWarning and UserMessage hold the outcome.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Teltera.SG.ProtocolReporter3.Controls.Common;
    using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
    using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
    using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
    using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
    using Teltera.SG.ProtocolReporter3.Data.Managers;

    public class ImportTransferPackageWizardModel3 : PropertyChangeBase
    {
        //Stuff for Import Config Page
        private bool _setEntryStatus = false; //True if user has chosen to update status of entries
        private bool _setSubmissionStatus = false; //True if user has chosen to update status of submissions
        private PR3EntryStatus? _newEntryStatus = null; //New Entry status to apply to all entries being imported (if any)
        private PR3SubmissionStatus? _newSubmissionStatus = null; //New Submission status to apply to all submissions being imported (if any)

        public bool SetEntryStatus
        {
            get { return this._setEntryStatus; }
            set
            {
                // Equal values return early, so bindings see a notice only on a real change.
                if (this._setEntryStatus == value) return;

                this._setEntryStatus = value;
                this.OnPropertyChanged("SetEntryStatus");
            }
        }

        public bool SetSubmissionStatus
        {
            get { return this._setSubmissionStatus; }
            set
            {
                if (this._setSubmissionStatus == value) return;

                this._setSubmissionStatus = value;
                this.OnPropertyChanged("SetSubmissionStatus");
            }
        }

        public PR3EntryStatus? NewEntryStatus
        {
            get { return this._newEntryStatus; }
            set
            {
                if (this._newEntryStatus == value) return;

                this._newEntryStatus = value;
                this.OnPropertyChanged("NewEntryStatus");
            }
        }

        public PR3SubmissionStatus? NewSubmissionStatus
        {
            get { return this._newSubmissionStatus; }
            set
            {
                if (this._newSubmissionStatus == value) return;

                this._newSubmissionStatus = value;
                this.OnPropertyChanged("NewSubmissionStatus");
            }
        }

        public bool HasEntries
        {
            get
            {
                // Falls back to HasSubmissions when no entry is ticked. For example, Entries null
                // with one ticked full submission gives true.
                if (Entries == null || !Entries.Any(ent => ent.IsChecked))
                    return HasSubmissions;
                
                return true;
            }
        }
        public bool HasSubmissions
        {
            get
            {
                if (Submissions == null) return false;
                // Only ticked full-submission imports count; ticked entries-only submissions
                // don't.
                return Submissions.Any(sub => sub.IsChecked && sub.ImportType == SubmissionImportType.FullSubmission);
            }
        }

        public IEnumerable<EntryStatusSelection> EntryStatusOptions
        {
            get { return EntryStatusSelection.GenerateWithNullOption(); }
        }

        public IEnumerable<SubmissionStatusSelection> SubmissionStatusOptions
        {
            get { return SubmissionStatusSelection.GenerateWithNullOption(); }
        }

        //Stuff for Import Package Page
        private string _fileName;
        private const string AGENCY_EXPORT_EXTENSION = ".pr3a";

        public string FileName
        {
            get { return this._fileName; }
            set
            {
                // The change is measured before assigning. A repeated value raises no notice, and
                // IsAgencyExport is not recomputed.
                var hasChanged = this._fileName != value;
                this._fileName = value;
                if (!hasChanged) return;

                // The extension is compared in lower case, so "PACK.PR3A" counts as an agency
                // export, while "pack.pr3a.bak" (extension ".bak") and null don't.
                IsAgencyExport = this._fileName != null && Path.GetExtension(this._fileName).ToLower() == AGENCY_EXPORT_EXTENSION;
                this.OnPropertyChanged("FileName");
                // FileSelected is derived from FileName and has no setter, so it is announced
                // here.
                this.OnPropertyChanged("FileSelected");
            }
        }

        public bool IsAgencyExport { get; private set; }

        public bool FileSelected
        {
            get {
                return !string.IsNullOrWhiteSpace(FileName);
            }
        }

        private PR3TransferPackage _transferPackage = null;
        public PR3TransferPackage TransferPackage
        {
            get { return this._transferPackage; }
            set
            {
                if (this._transferPackage == value) return;

                this._transferPackage = value;
                this.OnPropertyChanged("TransferPackage");
            }
        }

        public void LoadTransferPackage()
        {
            // Without a file nothing happens, and the earlier package, errors and submissions stay
            // as they were.
            if (!FileSelected)
                return;

            // Cleared so messages from a previous load don't survive a new attempt.
            Errors = string.Empty;

            try
            {
                // Reads the package file at the Internal export level; DataRepository.Current
                // fills two parameters.
                TransferPackage = Data.Common.Transfer.PR3TransferPackage.Create(FileName, IsAgencyExport, Data.Common.Transfer.ExportLevel.Internal, DataRepository.Current, DataRepository.Current, ReferenceDataCache.Current);
            }
            catch (TransferPackageException ex)
            { 
                // Only TransferPackageException is caught here; the earlier TransferPackage and
                // Submissions are left in place.
                LoggingWrapper.Error(string.Format(FormLabels.TransferPackageImportPackageError, ex.Message), ex);
                Errors = string.Format(FormLabels.TransferPackageImportPackageError, ex.Message);
                CanImportAnyItems = false;
                return;
            }

            // A package without items leaves nothing to import and sets no error text.
            if (TransferPackage.Items == null)
            {
                CanImportAnyItems = false;
                return;
            }

            //Check that we have the plugins required to show at least the entries...
            if (PluginManager.IsInitialized && PluginManager.Current.Plugins != null)
            {
                // Compares the distinct template codes in the package with the loaded plugin IDs.
                // missingTemplates is deferred and runs again in each later use.
                var tpTemplates = TransferPackage.Items.Select(tp => tp.DataTemplateCode).Distinct().ToList();
                var loadedTemplates = PluginManager.Current.Plugins.Select(p => p.Info.ID).Distinct().ToList();
                var missingTemplates = tpTemplates.Where(tpTemplate => !tpTemplate.In(loadedTemplates));

                if (missingTemplates.Any())
                {
                    // With templates A and B in the package and only A loaded, B is missing, some
                    // items remain importable and the message uses FormLabels.Some. With only B in
                    // the package, FormLabels.All is used and loading stops.
                    CanImportAnyItems = tpTemplates.Any(tpTemplate => !tpTemplate.In(missingTemplates));

                    var some_or_all = CanImportAnyItems ? FormLabels.Some : FormLabels.All;
                    Errors = string.Format(FormLabels.TransferPackageImportDataTemplateError, some_or_all, missingTemplates.ToCommaSeparatedList());
                    LoggingWrapper.Error(Errors);

                    // In the partial case loading goes on with the error text still set, so
                    // HasErrors is true while items can still be imported.
                    if (!CanImportAnyItems)
                        return;
                }
            }
            else
            {
                // An uninitialized plugin manager or a null plugin list blocks the import without
                // any error text.
                CanImportAnyItems = false;
                return;
            }

            //Merge in any submissions if available
            Submissions = new ItemObservableCollection<ImportingSubmissionItemModel>(
                from i in TransferPackage.Items
                where i.DataType == "Submission"
                    && PluginManager.Current.IsPluginAvailable(i.DataTemplateCode)
                select new ImportingSubmissionItemModel(i, () => {SubmissionSelectionChanged();}));

            // Every submission model gets a callback to SubmissionSelectionChanged. This call
            // announces the derived flags once for the freshly built list.
            SubmissionSelectionChanged();

            // Reached on full success and in the partial case alike.
            CanImportAnyItems = true;
        }

        private bool _canImportAnyItems = false;
        public bool CanImportAnyItems
        {
            get { return this._canImportAnyItems; }
            set
            {
                if (this._canImportAnyItems == value) return;

                this._canImportAnyItems = value;
                this.OnPropertyChanged("CanImportAnyItems");
            }
        }

        private string _errors;
        public string Errors
        {
            get { return this._errors; }
            set
            {
                // HasErrors is derived from Errors, so both are announced, and only on a real
                // change.
                var hasChanged = this._errors != value;
                this._errors = value;

                if (!hasChanged) return;

                this.OnPropertyChanged("HasErrors");
                this.OnPropertyChanged("Errors");
            }
        }

        public bool HasErrors
        {
            get { return !string.IsNullOrWhiteSpace(Errors); }
        }

        //Submission and Entry Header pages show and hide as required
        public bool CanNextFromSubmissionPage
        {
            get
            {
                // Any entry item with an available plugin lets the user go on, whatever the
                // submissions are set to.
                if (TransferPackage != null && TransferPackage.Items.Any(i => i.DataType == "Entry" && PluginManager.Current.IsPluginAvailable(i.DataTemplateCode)))
                    // Transfer package includes entries - no choice to be made
                    return true;

                if (Submissions != null)
                {
                    // Needs at least one ticked submission. All runs over every submission, ticked
                    // or not, so only a package whose submissions are all entries-only with no
                    // entry headers fails this part.
                    return Submissions.Any(s => s.IsChecked) 
                        && !Submissions.All(s => s.ImportType == SubmissionImportType.EntriesOnly && (s.Item.EntryHeaders == null || s.Item.EntryHeaders.Count == 0));
                }

                return false;
            }
        }

        private ItemObservableCollection<ImportingSubmissionItemModel> _submissions;
        public ItemObservableCollection<ImportingSubmissionItemModel> Submissions
        {
            get { return this._submissions; }
            set
            {
                if (this._submissions == value) return;

                this._submissions = value;
                this.OnPropertyChanged("Submissions");
            }
        }

        /// <summary>
        /// Call after a submission's tick or import type changes.
        /// </summary>
        public void SubmissionSelectionChanged()
        {
            //Secondary properties
            this.OnPropertyChanged("CanNextFromSubmissionPage");
            this.OnPropertyChanged("HasSubmissions");
        }

        public bool CanNextFromEntryPage
        {
            get
            {
                // Gives the same value as HasEntries: true when an entry is ticked, otherwise true
                // only when a full submission is ticked.
                if (Entries == null || !Entries.Any(e => e.IsChecked))
                {
                    if (Submissions != null && Submissions.Any(s => s.IsChecked && s.ImportType == SubmissionImportType.FullSubmission))
                    {
                        return true; //to submissions page to set their status
                    }

                    return false;
                }

                return true;
            }
        }

        private ItemObservableCollection<ImportingEntryItemModel> _entries;
        public ItemObservableCollection<ImportingEntryItemModel> Entries
        {
            get { return this._entries; }
            set
            {
                if (this._entries == value) return;

                this._entries = value;
                this.OnPropertyChanged("Entries");
            }
        }

        /// <summary>
        /// Call after an entry's tick changes.
        /// </summary>
        public void EntrySelectionChanged()
        {
            //Secondary properties
            this.OnPropertyChanged("CanNextFromEntryPage");
            this.OnPropertyChanged("HasEntries");
        }

        //Review Page
        public void UpdateEntries()
        {
            //Now we know the mode that submissions are to be imported, choose the correct entries to load
            var entries = new List<ImportingEntryItemModel>();

            //Entries are easy - they have no relations with anything other than themselves
            entries.AddRange(
                from i in TransferPackage.Items 
                where i.DataType == "Entry" 
                    && PluginManager.Current.IsPluginAvailable(i.DataTemplateCode) 
                select new ImportingEntryItemModel(i, null));

            //Add any entries in submissions where the import option is set to Entries Only
            if (Submissions != null)
            {
                // Only ticked entries-only submissions add their entry headers. Those entry models
                // get the owning submission item as their second argument, while standalone entry
                // items get null.
                foreach (ImportingSubmissionItemModel sub in Submissions.Where(i => i.IsChecked && i.ImportType == SubmissionImportType.EntriesOnly))
                {
                    // Submissions without entry headers add nothing.
                    if (sub.Item.EntryHeaders == null) continue;

                    entries.AddRange(sub.Item.EntryHeaders.Select(i => new ImportingEntryItemModel(i, sub.Item)));
                }
            }

            // The entry models are built anew each call, so ticks made on an earlier Entries list
            // are not carried over.
            Entries = new ItemObservableCollection<ImportingEntryItemModel>(entries);

            // Announces CanNextFromEntryPage and HasEntries for the new list.
            EntrySelectionChanged();
        }

        private ItemObservableCollection<ImportingItemModel> _itemsToImport;
        public ItemObservableCollection<ImportingItemModel> ItemsToImport
        {
            get { return this._itemsToImport; }
            set
            {
                if (this._itemsToImport == value) return;

                this._itemsToImport = value;
                this.OnPropertyChanged("ItemsToImport");
            }
        }

        public void PopulateItemsToImport()
        {
            var items = new List<ImportingItemModel>();

            // Full submissions come first, then ticked entries. Entries-only submissions are left
            // out here because their entries already arrive through Entries.
            if (Submissions != null)
                items.AddRange(Submissions.Where(i => i.IsChecked && i.ImportType == SubmissionImportType.FullSubmission));

            if (Entries != null)
                items.AddRange(Entries.Where(i => i.IsChecked));

            ItemsToImport = new ItemObservableCollection<ImportingItemModel>(items);
        }

        ImportResult _results;
        public ImportResult Results
        {
            get
            {
                return _results;
            }
            set
            {
                // No equality check: every assignment raises a notice.
                _results = value;
                OnPropertyChanged("Results");
            }
        }

        private bool _finalError;
        public bool FinalError
        {
            get { return this._finalError; }
            set
            {
                // FinalSuccess and CanFinish are derived from this flag, so they are announced
                // with it.
                this._finalError = value;
                OnPropertyChanged("FinalError");
                OnPropertyChanged("FinalSuccess");
                OnPropertyChanged("CanFinish");
            }
        }

        private bool _finalWarning;
        public bool FinalWarning
        {
            get { return this._finalWarning; }
            set
            {
                this._finalWarning = value;
                OnPropertyChanged("FinalWarning");
                OnPropertyChanged("FinalSuccess");
                OnPropertyChanged("CanFinish");
            }
        }

        public bool FinalSuccess
        {
            // Success means neither an error nor a warning was recorded.
            get { return !FinalWarning && !FinalError; }
        }

        private string _userMessage;
        public string UserMessage
        {
            get { return this._userMessage; }
            set
            {
                this._userMessage = value;
                OnPropertyChanged("UserMessage");
            }
        }

        public bool CanFinish
        {
            // A warning still allows finishing; only an error blocks it.
            get { return !FinalError; }
        }

        //Strings
        private string _title;
        public string Title
        {
            get { return this._title; }
            set
            {
                this._title = value;
                OnPropertyChanged("Title");
            }
        }

        private string _description;
        public string Description
        {
            get { return this._description; }
            set
            {
                this._description = value;
                this.OnPropertyChanged("Description");
            }
        }
    }
}
