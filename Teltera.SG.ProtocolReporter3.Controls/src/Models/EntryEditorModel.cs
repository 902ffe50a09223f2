/*
 * Holds the state behind an editor for one PR3Entry and turns the entry's status, type, submission
 * membership and a read-only mode into bindable flags, a title, a message and a ribbon menu of
 * status choices. SetEntry assigns the entry, looks up its data template plugin, loads its
 * references into ReferenceDataCache and then recomputes every derived value, with StatusChanged
 * refreshing the control flags and the menu. While alive, the model listens to static
 * EditorWindowManager events and merges status and submission changes pushed for the same entry,
 * so Dispose must be called to detach it. A serialized hash taken by RememberSavedValue and
 * compared in HasChanges tracks unsaved edits, and the handlers re-take it after a pushed status
 * change when the editor was clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.ComponentModel;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using System.Windows.Input;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using System.Windows.Controls.Ribbon;
using System.Windows.Controls;
using System.Windows.Shell;
using Teltera.SG.ProtocolReporter3.Data.Common;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    /// <summary>
    /// Most derived flags are stored in fields and only change when a Check or Get method result is
    /// assigned to them, so each flag is only as current as the last recompute that touched it.
    /// </summary>
    public class EntryEditorModel : PropertyChangeBase, IDisposable
    {
        /// <summary>
        /// Hash of the serialized entry at the last RememberSavedValue; it is null until that first
        /// runs, so HasChanges reports a change for any entry whose hash is non-null.
        /// </summary>
        private string _savedValue;
        private ArticleInfo _entryArticleInfo;
        private string _dataTemplateName;
        private bool _isUpdateAllowed;
        private PR3EntryType[] _allowedEntryTypes;
        /// <summary>
        /// Article codes for which the current plugin allows a final report; null when the entry's
        /// data template has no plugin.
        /// </summary>
        private string[] _entriesThatAllowFinalReport;
        private bool _showFinalReport;
        private string _openerName;
        private bool _isEditingComplete;
        private bool _controlsEnabled;
        private bool _noChangeControlsEnabled;
        private bool _declarationControlsEnabled;
        private bool _noChangeDeclarationControlsEnabled;
        private bool _isReadOnly;
        private bool _isNoChange;
        private bool _isInSubmission;
        private string _inSubmissionMessage;
        private string _editorTitle;
        private FrameworkElement[] _statusChangeOptions;
        private bool _readOnlyMode;
        private PR3Entry _entry;
        private bool _isReportEnabled;
        /// <summary>
        /// Last status passed to SetEntryStatus; only that path writes it, so assigning a new Entry
        /// leaves it unchanged.
        /// </summary>
        private PR3EntryStatus _entryStatus;

        /// <summary>
        /// Subscribes to static EditorWindowManager events; a static event holds a reference to
        /// each handler's target, so the model stays reachable and keeps reacting until Dispose
        /// removes these same five handlers.
        /// </summary>
        public EntryEditorModel()
        {
            EditorWindowManager.EntryUpdated += EntryUpdated;
            EditorWindowManager.EntryUpdated2 += EntryUpdated2;
            EditorWindowManager.SubmissionUpdated += SubmissionUpdated;
            EditorWindowManager.SubmissionUpdated2 += SubmissionUpdated2;
            EditorWindowManager.SubmissionDeleted += SubmissionDeleted;
        }

        public void Dispose()
        {
            EditorWindowManager.EntryUpdated -= EntryUpdated;
            EditorWindowManager.EntryUpdated2 -= EntryUpdated2;
            EditorWindowManager.SubmissionUpdated -= SubmissionUpdated;
            EditorWindowManager.SubmissionUpdated2 -= SubmissionUpdated2;
            EditorWindowManager.SubmissionDeleted -= SubmissionDeleted;
        }

        /// <summary>
        /// Detaches the entry when the batch of deleted submission ids includes its submission; no
        /// entry, or an entry with a blank SubmissionID, is ignored. IsInSubmission is recomputed
        /// before the declaration flags and the title because both read it.
        /// </summary>
        private void SubmissionDeleted(string[] submissionIds)
        {
            if (Entry == null || String.IsNullOrWhiteSpace(Entry.SubmissionID)) return;
            if (submissionIds.Contains(Entry.SubmissionID))
            {
                // Passing null takes the submission data off the entry, and the flags below are
                // recomputed from what it leaves.
                Entry.UpdateEntryFromSubmission(null);
                IsInSubmission = CheckEntryIsInSubmission();
                DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
                NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
                InSubmissionMessage = GetInSubmissionMessage();
                EditorTitle = GetEditorTitle();
            }
        }

        /// <summary>
        /// Handles a batch of changed submissions in three cases: the entry's own submission is in
        /// the batch but no longer lists the entry, so it is detached; it still lists the entry, so
        /// the entry copies that copy's data; or the own submission is absent, and every
        /// declaration of every submission in the batch is searched for the entry.
        /// </summary>
        private void SubmissionUpdated(PR3Submission[] submissions)
        {
            if (Entry == null) return;
            // The first submission whose InternalID equals the entry's SubmissionID is taken.
            var submission = submissions.Where(e => e.InternalID == Entry.SubmissionID).FirstOrDefault();
            if (submission != null)
            {
                // Entries are matched across all declarations of that submission by InternalID;
                // FirstOrDefault keeps the first match if an id repeats.
                var entry = submission.Declarations.SelectMany(d => d.Entries).Where(e => e.InternalID == Entry.InternalID).FirstOrDefault();
                if (entry == null)
                {
                    Entry.UpdateEntryFromSubmission(null);
                    IsInSubmission = CheckEntryIsInSubmission();
                    DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
                    NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
                    InSubmissionMessage = GetInSubmissionMessage();
                    EditorTitle = GetEditorTitle();
                }
                else
                {
                    // A status difference also changes which controls are editable, so only this
                    // branch calls StatusChanged; when the status is equal only the
                    // submission-dependent flags, message and title are refreshed.
                    if (Entry.Status != entry.Status)
                    {
                        //remember dirty state
                        var isDirty = HasChanges();

                        //fire update
                        Entry.UpdateEntryFromSubmission(entry);
                        IsInSubmission = CheckEntryIsInSubmission();
                        InSubmissionMessage = GetInSubmissionMessage();
                        EditorTitle = GetEditorTitle();
                        DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
                        NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
                        // StatusChanged rebuilds the control flags and status menu from the new
                        // status. The hash is then re-taken only if the editor was clean before,
                        // so a pushed status does not count as a user edit, while earlier unsaved
                        // edits still show in HasChanges.
                        StatusChanged();

                        //restore dirty state
                        if (!isDirty) RememberSavedValue();
                    }
                    else
                    {
                        Entry.UpdateEntryFromSubmission(entry);
                        IsInSubmission = CheckEntryIsInSubmission();
                        InSubmissionMessage = GetInSubmissionMessage();
                        EditorTitle = GetEditorTitle();
                        DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
                        NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
                    }
                }
            }
            else
            {
                // Example: an entry newly placed into a submission arrives here, because its old
                // SubmissionID matched no submission in the batch, yet the entry itself is listed
                // in one of them.
                var entry = submissions.SelectMany(d => d.Declarations).SelectMany(e => e.Entries).Where(e => e.InternalID == Entry.InternalID).FirstOrDefault();
                if (entry != null)
                {
                    Entry.UpdateEntryFromSubmission(entry);
                    IsInSubmission = CheckEntryIsInSubmission();
                    InSubmissionMessage = GetInSubmissionMessage();
                    EditorTitle = GetEditorTitle();
                    DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
                    NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
                }
            }
        }

        /// <summary>
        /// Follows the same three cases and the same refresh order as SubmissionUpdated.
        /// </summary>
        private void SubmissionUpdated2(string openerName, bool isEditingComplete, PR3Submission[] submissions)
        {
            if (Entry == null) return;
            var submission = submissions.Where(e => e.InternalID == Entry.SubmissionID).FirstOrDefault();
            if (submission != null)
            {
                var entry = submission.Declarations.SelectMany(d => d.Entries).Where(e => e.InternalID == Entry.InternalID).FirstOrDefault();
                if (entry == null)
                {
                    Entry.UpdateEntryFromSubmission(null);
                    IsInSubmission = CheckEntryIsInSubmission();
                    DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
                    NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
                    InSubmissionMessage = GetInSubmissionMessage();
                    EditorTitle = GetEditorTitle();
                }
                else
                {
                    // As above, only a status change triggers StatusChanged and the clean-state
                    // hash refresh.
                    if (Entry.Status != entry.Status)
                    {
                        //remember dirty state
                        var isDirty = HasChanges();

                        //fire update
                        Entry.UpdateEntryFromSubmission(entry);
                        IsInSubmission = CheckEntryIsInSubmission();
                        InSubmissionMessage = GetInSubmissionMessage();
                        EditorTitle = GetEditorTitle();
                        DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
                        NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
                        StatusChanged();

                        //restore dirty state
                        if (!isDirty) RememberSavedValue();
                    }
                    else
                    {
                        Entry.UpdateEntryFromSubmission(entry);
                        IsInSubmission = CheckEntryIsInSubmission();
                        InSubmissionMessage = GetInSubmissionMessage();
                        EditorTitle = GetEditorTitle();
                        DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
                        NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
                    }
                }
            }
            else
            {
                var entry = submissions.SelectMany(d => d.Declarations).SelectMany(e => e.Entries).Where(e => e.InternalID == Entry.InternalID).FirstOrDefault();
                if (entry != null)
                {
                    Entry.UpdateEntryFromSubmission(entry);
                    IsInSubmission = CheckEntryIsInSubmission();
                    InSubmissionMessage = GetInSubmissionMessage();
                    EditorTitle = GetEditorTitle();
                    DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
                    NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
                }
            }
        }

        /// <summary>
        /// Forwards to EntryUpdated2 with no opener name and isEditingComplete false.
        /// </summary>
        private void EntryUpdated(PR3Entry[] entries)
        {
            EntryUpdated2(null, false, entries);
        }

        /// <summary>
        /// Applies only the status of the matching entry from the batch; other fields of the pushed
        /// entry are not copied here.
        /// </summary>
        private void EntryUpdated2(string openerName, bool isEditingComplete, PR3Entry[] entries)
        {
            if (Entry == null) return;
            var target = entries.Where(e => e.InternalID == Entry.InternalID).FirstOrDefault();
            if (target != null)
            {
                // The dirty check is taken before Entry.Status is overwritten, because the
                // assignment can change the serialized hash. Example: a clean editor receives
                // status SubmittedToAgency; after StatusChanged the hash is stored again and
                // HasChanges stays false.
                if (target.Status != Entry.Status)
                {
                    //remember dirty state
                    var isDirty = HasChanges();

                    //fire update
                    Entry.Status = target.Status;
                    StatusChanged();

                    //restore dirty state
                    if (!isDirty) RememberSavedValue();
                }
            }
            // The title is recomputed even when no entry in the batch matched.
            EditorTitle = GetEditorTitle();
        }

        /// <summary>
        /// Stores the serialized hash of the current entry as the clean baseline; a null Entry
        /// leaves the previous baseline in place.
        /// </summary>
        public void RememberSavedValue()
        {
            if (Entry != null) _savedValue = SerializerAndCompressor.GetObjectHash(Entry);
        }

        /// <summary>
        /// Compares a fresh hash of the whole entry with the baseline, so a change to any
        /// serialized field counts. ReadOnlyMode and a missing entry always report no changes.
        /// </summary>
        public bool HasChanges()
        {
            if (ReadOnlyMode) return false;
            if (Entry == null) return false;
            var temp = SerializerAndCompressor.GetObjectHash(Entry);
            return _savedValue != temp;
        }

        public ArticleInfo EntryArticleInfo
        {
            get { return _entryArticleInfo; }
            // Setting article info rebuilds AllowedEntryTypes from the current Entry.
            set
            {
                _entryArticleInfo = value;
                OnPropertyChanged("EntryArticleInfo");
                AllowedEntryTypes = GetAllowedEntryTypes(Entry);
            }
        }

        /// <summary>
        /// Fills FormLabels.EntryInSubmissionMessage2 with the entry's submission title; it returns
        /// an empty string only when there is no entry, not when the entry is outside a submission.
        /// </summary>
        private string GetInSubmissionMessage()
        {
            if (this.Entry == null) return string.Empty;
            return string.Format(FormLabels.EntryInSubmissionMessage2,this.Entry.SubmissionTitle);
        }

        public string DataTemplateName
        {
            get { return _dataTemplateName; }
            private set
            {
                _dataTemplateName = value;
                OnPropertyChanged("DataTemplateName");
            }
        }

        /// <summary>
        /// Changing this rebuilds AllowedEntryTypes, which includes Update only while it is true.
        /// </summary>
        public bool IsUpdatedAllowed
        {
            get { return _isUpdateAllowed; }
            set
            {
                _isUpdateAllowed = value;
                OnPropertyChanged("IsUpdatedAllowed");
                AllowedEntryTypes = GetAllowedEntryTypes(Entry);
            }
        }

        public PR3EntryType[] AllowedEntryTypes
        {
            get { return _allowedEntryTypes; }
            private set
            {
                _allowedEntryTypes = value;
                OnPropertyChanged("AllowedEntryTypes");
            }
        }

        /// <summary>
        /// Builds the entry types the user may choose: NoChange when the entry has a previous entry
        /// id, otherwise NewInformation, then Update when allowed. Example: PreviousEntryID set and
        /// IsUpdatedAllowed true gives [NoChange, Update]; a null entry with updates not allowed
        /// gives an empty array.
        /// </summary>
        private PR3EntryType[] GetAllowedEntryTypes(PR3Entry entry)
        {
            var result = new List<PR3EntryType>();

            if (entry != null)
            {
                if (!String.IsNullOrWhiteSpace(entry.PreviousEntryID))
                    result.Add(PR3EntryType.NoChange);
                else
                    result.Add(PR3EntryType.NewInformation);
            }

            if (IsUpdatedAllowed)
                result.Add(PR3EntryType.Update);

            return result.ToArray();
        }

        /// <summary>
        /// Recomputes ShowFinalReport from the entry's current type and article; within this class
        /// it is otherwise only recomputed when Entry is assigned.
        /// </summary>
        public void FinalReportChanged()
        {
            //check adding final report
            ShowFinalReport = CheckShowFinalReport();
        }

        /// <summary>
        /// A final report is offered only for entries that are not NoChange and whose APArticle is
        /// in the plugin's list; with no plugin the list is null and the result is false.
        /// </summary>
        private bool CheckShowFinalReport()
        {
            return !CheckEntryNoChangeType() && CheckEntriesThatAllowFinalReport();
        }

        public bool ShowFinalReport
        {
            get { return _showFinalReport; }
            set
            {
                _showFinalReport = value;
                OnPropertyChanged("ShowFinalReport");
            }
        }

        public string OpenerName
        {
            get { return _openerName; }
            set
            {
                _openerName = value;
                OnPropertyChanged("OpenerName");
            }
        }

        public bool IsEditingComplete
        {
            get { return _isEditingComplete; }
            set
            {
                _isEditingComplete = value;
                OnPropertyChanged("IsEditingComplete");
            }
        }


        /// <summary>
        /// Read/write test that ignores the entry type; it feeds IsReadOnly, so a NoChange entry in
        /// an editable status is not read-only even though ReadWrite is false for it.
        /// </summary>
        private bool CheckReadWrite()
        {
            return !ReadOnlyMode && CheckEntryReadWriteStatus();
        }

        /// <summary>
        /// Computed on each read rather than stored, so it reflects ReadOnlyMode, status and type
        /// at that moment. It adds the NoChange exclusion to CheckReadWrite: an editable NoChange
        /// entry gives ControlsEnabled false but NoChangeControlsEnabled true.
        /// </summary>
        public bool ReadWrite
        {
            get
            {
                return !ReadOnlyMode && CheckEntryReadWriteStatus() && !CheckEntryNoChangeType();
            }
        }

        private bool CheckControlsEnabled()
        {
            return ReadWrite;
        }

        public bool ControlsEnabled
        {
            get { return _controlsEnabled; }
            private set
            {
                _controlsEnabled = value;
                OnPropertyChanged("ControlsEnabled");
            }
        }

        private bool CheckNoChangeControlsEnabled()
        {
            return !ReadOnlyMode && CheckEntryReadWriteStatus();
        }

        public bool NoChangeControlsEnabled
        {
            get { return _noChangeControlsEnabled; }
            private set
            {
                _noChangeControlsEnabled = value;
                OnPropertyChanged("NoChangeControlsEnabled");
            }
        }

        /// <summary>
        /// Declaration-level editing also requires the entry not to be in a submission, so
        /// IsInSubmission must be updated before this is evaluated.
        /// </summary>
        private bool CheckDeclarationControlsEnabled()
        {
            return ReadWrite && !IsInSubmission;
        }

        public bool DeclarationControlsEnabled
        {
            get { return _declarationControlsEnabled; }
            private set
            {
                _declarationControlsEnabled = value;
                OnPropertyChanged("DeclarationControlsEnabled");
            }
        }

        /// <summary>
        /// NoChange counterpart of the declaration flag: it ignores the entry type but still blocks
        /// entries that are in a submission.
        /// </summary>
        private bool CheckNoChangeDeclarationControlsEnabled()
        {
            return !ReadOnlyMode && CheckEntryReadWriteStatus() && !IsInSubmission;
        }

        public bool NoChangeDeclarationControlsEnabled
        {
            get { return _noChangeDeclarationControlsEnabled; }
            private set
            {
                _noChangeDeclarationControlsEnabled = value;
                OnPropertyChanged("NoChangeDeclarationControlsEnabled");
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            private set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        public bool IsNoChange
        {
            get { return _isNoChange; }
            private set
            {
                _isNoChange = value;
                OnPropertyChanged("IsNoChange");
            }
        }

        public bool IsInSubmission
        {
            get { return _isInSubmission; }
            private set
            {
                _isInSubmission = value;
                OnPropertyChanged("IsInSubmission");
            }
        }

        public string InSubmissionMessage
        {
            get { return _inSubmissionMessage; }
            private set
            {
                _inSubmissionMessage = value;
                OnPropertyChanged("InSubmissionMessage");
            }
        }

        public string EditorTitle
        {
            get { return _editorTitle; }
            private set
            {
                _editorTitle = value;
                OnPropertyChanged("EditorTitle");
            }
        }

        /// <summary>
        /// Titles an entry outside a submission by its ObjectTitle, falling back to "Entry Detail"
        /// when blank; an entry in a submission is titled by its numbers, e.g. EntryNumber 3 and
        /// DeclarationNumber 2 give "Entry 3, Declaration 2". It reads IsInSubmission, so call it
        /// after that flag is refreshed, with Entry set.
        /// </summary>
        private string GetEditorTitle()
        {
            if (!IsInSubmission)
            {
                if (String.IsNullOrWhiteSpace(Entry.ObjectTitle))
                    return "Entry Detail";
                else
                    return Entry.ObjectTitle;
            }
            else
            {
                return String.Format("Entry {0}, Declaration {1}", Entry.EntryNumber, Entry.DeclarationNumber);
            }
        }

        /// <summary>
        /// Recomputes all status-dependent flags and the status menu; Entry must be set because the
        /// menu is built from Entry.Status. IsInSubmission is read here but not recomputed, so
        /// callers refresh it first.
        /// </summary>
        public void StatusChanged()
        {
            ControlsEnabled = CheckControlsEnabled();
            NoChangeControlsEnabled = CheckNoChangeControlsEnabled();
            DeclarationControlsEnabled = CheckDeclarationControlsEnabled();
            NoChangeDeclarationControlsEnabled = CheckNoChangeDeclarationControlsEnabled();
            IsNoChange = CheckEntryNoChangeType();
            IsReadOnly = !CheckReadWrite();
            StatusChangeOptions = GetStatusChangeOptions(Entry.Status);
            // Asks WPF to re-query CanExecute on commands, so command-bound controls pick up the
            // new flags.
            CommandManager.InvalidateRequerySuggested();
        }

        public FrameworkElement[] StatusChangeOptions
        {
            get { return _statusChangeOptions; }
            private set
            {
                _statusChangeOptions = value;
                OnPropertyChanged("StatusChangeOptions");
            }
        }

        /// <summary>
        /// Builds the ribbon items for changing status: each listed status except the current one
        /// becomes an item bound to EntryEditor.SetStatusCommand with that status as parameter.
        /// Items for which EnumEx.IsNextStatus holds go under a next-steps header, the rest under
        /// an all-other-statuses header, next steps first. Example: current status in the list and
        /// two next statuses gives 1 header + 2 items + 1 header + 8 items = 12 elements.
        /// </summary>
        private FrameworkElement[] GetStatusChangeOptions(PR3EntryStatus currentStatus)
        {
            var NextInProcess = new List<FrameworkElement>();
            var AllOtherStatuses = new List<FrameworkElement>();

            // Holds every enum value, so the Contains test passes for each listed status and only
            // the current-status test filters.
            PR3EntryStatus[] allowedStatuses = Enum.GetValues(typeof(PR3EntryStatus)).Cast<PR3EntryStatus>().ToArray();

            // Fixes the menu order; enum values not listed here never appear as options.
            PR3EntryStatus[] harmonizedWithNOS = {
                PR3EntryStatus.Cancelled,
                PR3EntryStatus.Draft,
                PR3EntryStatus.AgencyRevisionRequested,
                PR3EntryStatus.UpdateRequired,
                PR3EntryStatus.ReadyForAgency,
                PR3EntryStatus.RevisionRequired,
                PR3EntryStatus.ReadyForSRA,
                PR3EntryStatus.SubmittedToAgency,
                PR3EntryStatus.SRAReview,
                PR3EntryStatus.AcceptedByAgency,
                PR3EntryStatus.Updated
            };

            foreach (var status in harmonizedWithNOS)
            {
                if ((allowedStatuses == null || allowedStatuses.Contains(status)) && status != currentStatus)
                {
                    string description;
                    // Prefers a localized description and falls back to the plain description when
                    // none is found.
                    if (!status.TryGetLocalizedDescription(out description))
                        description = status.GetDescription();
                    var tooltip = status.GetTooltip();
                    var mi = new RibbonMenuItem { Command = EntryEditor.SetStatusCommand, CommandParameter = status, Header = description, ToolTip = tooltip };
                    if (Teltera.SG.ProtocolReporter3.Controls.Common.Extensions.EnumEx.IsNextStatus(currentStatus, status))
                    {
                        NextInProcess.Add(mi);
                    }
                    else
                    {
                        AllOtherStatuses.Add(mi);
                    }
                }
            }
            // A group header is added only when its group has items, so an empty group leaves no
            // heading; headers take no clicks because IsHitTestVisible is false.
            if (NextInProcess.Count > 0)
            {
                NextInProcess.Insert(0, new RibbonMenuItem { Header = FormLabels.NextSteps, FontWeight = FontWeights.Bold, IsHitTestVisible = false, Background = SystemColors.ControlLightBrush, Margin = new Thickness(-24, 0, 0, 0) });
            }
            if (AllOtherStatuses.Count > 0)
            {
                AllOtherStatuses.Insert(0, new RibbonMenuItem {Header = FormLabels.AllOtherStatuses, FontWeight = FontWeights.Bold, IsHitTestVisible = false, Background = SystemColors.ControlLightBrush, Margin = new Thickness(-24, 0, 0, 0)});
            }

            var mergedMenuItems = new List<FrameworkElement>();
            mergedMenuItems.AddRange(NextInProcess);

            mergedMenuItems.AddRange(AllOtherStatuses);

            return mergedMenuItems.ToArray();
        }

        private bool CheckEntryNoChangeType()
        {
            return Entry != null && Entry.EntryType == PR3EntryType.NoChange;
        }

        /// <summary>
        /// Editability comes from the status's IsReadOnly extension; no entry means not editable.
        /// </summary>
        private bool CheckEntryReadWriteStatus()
        {
            return Entry != null && !Entry.Status.IsReadOnly();
        }

        private bool CheckEntriesThatAllowFinalReport()
        {
            return Entry != null && _entriesThatAllowFinalReport != null && _entriesThatAllowFinalReport.Contains(Entry.APArticle);
        }

        /// <summary>
        /// Membership in a submission is judged only by a non-blank SubmissionID.
        /// </summary>
        private bool CheckEntryIsInSubmission()
        {
            return Entry != null && !String.IsNullOrWhiteSpace(Entry.SubmissionID);
        }

        /// <summary>
        /// Raises a notification only on a real change; stored flags pick it up only when
        /// StatusChanged or a handler next recomputes them, while ReadWrite and HasChanges read it
        /// directly.
        /// </summary>
        public bool ReadOnlyMode
        {
            get { return _readOnlyMode; }
            set
            {
                var f = _readOnlyMode != value;
                _readOnlyMode = value;
                if (f)
                    OnPropertyChanged("ReadOnlyMode");
            }
        }

        /// <summary>
        /// Public way to assign the entry; the argument should not be null, because a new value
        /// leads to reads of its DataTemplateCode and References.
        /// </summary>
        public void SetEntry(PR3Entry entry)
        {
            Entry = entry;
        }

        public PR3Entry Entry
        {
            get { return _entry; }
            private set
            {
                // Reference comparison: assigning the same object again skips all the work below,
                // including the plugin lookup and the reference cache updates.
                var f = (_entry != value);
                _entry = value;
                if (f)
                {
                    // The plugin for the entry's data template supplies the display name and the
                    // final-report article list; without a plugin the raw template code is shown
                    // and final reports are off.
                    var plugin = PluginManager.Current.GetPlugin(_entry.DataTemplateCode);
                    if (plugin != null)
                    {
                        DataTemplateName = plugin.Info.DisplayName;
                        _entriesThatAllowFinalReport = plugin.ComponentConfiguration.GetEntriesThatAllowFinalReport();
                    }
                    else
                    {
                        DataTemplateName = _entry.DataTemplateCode;
                        _entriesThatAllowFinalReport = null;
                    }

                    // The entry's references are put into the cache before any listener is told
                    // about the new entry.
                    ReferenceDataCache.Current.UpdateReferencesTemporary(_entry.References);
                    ReferenceDataCache.Current.MergeDetailsForExplicitNumberReferences(_entry);
                    OnPropertyChanged("Entry");
                    // Order matters: IsInSubmission comes first, since GetEditorTitle and the
                    // declaration flags inside StatusChanged read it.
                    IsInSubmission = CheckEntryIsInSubmission();
                    InSubmissionMessage = GetInSubmissionMessage();
                    EditorTitle = GetEditorTitle();
                    ShowFinalReport = CheckShowFinalReport();
                    IsReportEnabled = CheckIsReportEnabled();
                    StatusChanged();
                }
            }
        }

        private bool CheckIsReportEnabled()
        {
            return DataTemplateFeatureSupport.SupportsDetailReports(Entry.DataTemplateCode);
        }

        public bool IsReportEnabled
        {
            get { return _isReportEnabled; }
            private set
            {
                _isReportEnabled = value;
                OnPropertyChanged("IsReportEnabled");
            }
        }


        /// <summary>
        /// Raises PropertyChanged with an empty name, which by INotifyPropertyChanged convention
        /// tells bindings that every property may have changed.
        /// </summary>
        public void RefreshBinding()
        {
            OnPropertyChanged(String.Empty);
        }

        public void SetEntryStatus(PR3EntryStatus status)
        {
            EntryStatus = status;
        }

        /// <summary>
        /// Writes the status into the entry as well, refreshes flags and menu through
        /// StatusChanged, and marks editing as not complete before announcing EntryStatus.
        /// </summary>
        public PR3EntryStatus EntryStatus
        {
            get { return _entryStatus; }
            private set
            {
                _entryStatus = value;
                Entry.Status = value;
                StatusChanged();
                IsEditingComplete = false;
                OnPropertyChanged("EntryStatus");
            }
        }

        /// <summary>
        /// Holds a status value, its display text and whether it is a next step in the process.
        /// </summary>
        public class StatusMenuOption
        {
            public PR3EntryStatus Value { get; set; }
            public string DisplayText { get; set; }
            public bool NextInProcess { get; set; }
        }
    }
}
