/*
 * Backs a submission editor window by holding one submission, the selected declaration and the
 * values derived from them, each of which raises a change notification for binding. The
 * constructor subscribes to static EditorWindowManager events. Their handlers merge entries and
 * statuses edited elsewhere back into this submission and then recompute the entry count, the
 * declaration names and the editor title. RememberSavedValue records a baseline of an object hash
 * plus entry numbering, and HasChanges compares the current state against it. Setting the
 * submission rebuilds the declaration commands, the initial number and the status menu, and
 * Dispose removes the event handlers again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Teltera.SG.ProtocolReporter3.Controls.Commands;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System.ComponentModel;
using System.Collections;
using System.Windows.Input;
using static Teltera.SG.ProtocolReporter3.Data.Common.Templates.SubmissionEditorConfiguration;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using System.Windows.Controls.Ribbon;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Common;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    /// <summary>
    /// Derives from PropertyChangeBase, so every setter below reports its change through
    /// OnPropertyChanged, and implements IDisposable so the static event subscriptions can be
    /// released.
    /// </summary>
    public class SubmissionEditorModel : PropertyChangeBase, IDisposable
    {
        /// <summary>
        /// Hash of the submission taken by RememberSavedValue; HasChanges compares it with a fresh
        /// hash. It stays null until RememberSavedValue runs with a submission set.
        /// </summary>
        private string _savedValue;
        /// <summary>
        /// Baseline map of entry InternalID to EntryNumber, taken together with _savedValue and
        /// compared by CompareNumbering.
        /// </summary>
        private Dictionary<string, Nullable<int>> _savedEntryNumbering;
        private List<string> _savedEntryIDs = new List<string>();

        private string _openerName;
        private bool _isEditingComplete;

        #region Submission Handling
        #region SubmissionEditorModel Initialization, Window Management methods

        /// <summary>
        /// The subscriptions are to static events, so the manager keeps a reference to this model
        /// until Dispose removes them; one model per editor is expected.
        /// </summary>
        public SubmissionEditorModel()
        {
            // Each handler runs whenever any editor raises the event, so every handler first
            // checks that a submission is loaded and then matches items by InternalID.
            EditorWindowManager.EntryAbandoned += new Action<string>(EntryAbandoned);
            EditorWindowManager.EntryDeleted += new Action<string[]>(EntryDeleted);
            EditorWindowManager.SubmissionUpdated += new Action<PR3Submission[]>(SubmissionUpdated);
            EditorWindowManager.SubmissionUpdated2 += new Action<string, bool, PR3Submission[]>(SubmissionUpdated2);
            EditorWindowManager.EntryUpdated += new Action<PR3Entry[]>(EntryUpdated);
            EditorWindowManager.EntryUpdated2 += new Action<string, bool, PR3Entry[]>(EntryUpdated2);
        }

        /// <summary>
        /// Removing a freshly created delegate works because delegates compare equal when target
        /// and method match, so each handler added in the constructor is found and removed.
        /// </summary>
        public void Dispose()
        {
            EditorWindowManager.EntryAbandoned -= new Action<string>(EntryAbandoned);
            EditorWindowManager.EntryDeleted -= new Action<string[]>(EntryDeleted);
            EditorWindowManager.SubmissionUpdated -= new Action<PR3Submission[]>(SubmissionUpdated);
            EditorWindowManager.SubmissionUpdated2 -= new Action<string, bool, PR3Submission[]>(SubmissionUpdated2);
            EditorWindowManager.EntryUpdated -= new Action<PR3Entry[]>(EntryUpdated);
            EditorWindowManager.EntryUpdated2 -= new Action<string, bool, PR3Entry[]>(EntryUpdated2);
        }

        /// <summary>
        /// Replaces each entry of this submission whose InternalID appears in the incoming array
        /// with a deep copy of the incoming entry, keeping its position inside its declaration.
        /// </summary>
        private void EntryUpdated(PR3Entry[] entries)
        {
            if (Submission == null)
            {
                return;
            }

            // This query stays lazy, so each Contains call below walks the incoming array again.
            var internalIds = entries.Select(ent => ent.InternalID);
            // ToList takes a snapshot before the loop, because the loop removes and inserts into
            // the same Entries collections and a live query over them would be enumerated while
            // they change.
            var oldEntries = Submission.Declarations.SelectMany(d => d.Entries).Where(e => internalIds.Contains(e.InternalID)).ToList();
            foreach (PR3Entry oldEntry in oldEntries)
            {
                PR3Entry updatedEntry = entries.Where(ent => ent.InternalID == oldEntry.InternalID).FirstOrDefault();
                // First finds the declaration that currently holds the old entry; it exists
                // because oldEntries was drawn from these declarations.
                PR3Declaration declaration = Submission.Declarations.Where(d => d.Entries.Contains(oldEntry)).First();
                // The index is read before removal so the replacement lands in the same place.
                // Example: entries A, B, C with B updated gives index 1, B is removed, and the
                // copy is inserted at 1, giving A, B', C.
                int index = declaration.Entries.IndexOf(oldEntry);
                declaration.Entries.Remove(oldEntry);
                if (updatedEntry == null)
                {
                    return;
                }

                // The incoming entry is deep copied so this submission does not share an entry
                // object with the editor that raised the event.
                PR3Entry updatedEntryCopy = DataObjectInitializer.DeepCopyEntry(updatedEntry);
                if (updatedEntryCopy == null)
                {
                    // When no copy could be made, the old entry goes back at its former index, so
                    // the declaration ends up as it was before.
                    declaration.Entries.Insert(index, oldEntry);
                    continue;
                }

                declaration.Entries.Insert(index, updatedEntryCopy);
            }

            // The count and declaration names are recomputed after all replacements, because
            // entries can change the totals and the selected declaration's content.
            EntryCount = CheckEntryCount();
            SelectedDeclarationShortName = GetSelectedDeclarationShortName();
            SelectedDeclarationName = GetSelectedDeclarationName();

            // Raises SelectedDeclaration even though the reference is unchanged, so views bound to
            // it reload its replaced entries.
            OnPropertyChanged("SelectedDeclaration");        
        }

        /// <summary>
        /// Same replacement as EntryUpdated, and it also copies the incoming editing-complete flag
        /// into IsEntryEditingComplete before merging.
        /// </summary>
        private void EntryUpdated2(string openerName, bool isEditingComplete, PR3Entry[] entries)
        {
            if (Submission == null)
            {
                return;
            }

            // The flag is set before the merge, so it updates even if no entry in the array
            // belongs to this submission.
            IsEntryEditingComplete = isEditingComplete;

            var internalIds = entries.Select(ent => ent.InternalID);
            var oldEntries = Submission.Declarations.SelectMany(d => d.Entries).Where(e => internalIds.Contains(e.InternalID)).ToList();
            foreach (PR3Entry oldEntry in oldEntries)
            {
                PR3Entry updatedEntry = entries.Where(ent => ent.InternalID == oldEntry.InternalID).FirstOrDefault();
                PR3Declaration declaration = Submission.Declarations.Where(d => d.Entries.Contains(oldEntry)).First();
                int index = declaration.Entries.IndexOf(oldEntry);
                declaration.Entries.Remove(oldEntry);
                if (updatedEntry == null)
                {
                    return;
                }

                PR3Entry updatedEntryCopy = DataObjectInitializer.DeepCopyEntry(updatedEntry);
                if (updatedEntryCopy == null)
                {
                    declaration.Entries.Insert(index, oldEntry);
                    continue;
                }

                declaration.Entries.Insert(index, updatedEntryCopy);
            }

            EntryCount = CheckEntryCount();
            SelectedDeclarationShortName = GetSelectedDeclarationShortName();
            SelectedDeclarationName = GetSelectedDeclarationName();

            OnPropertyChanged("SelectedDeclaration");        
        }

        /// <summary>
        /// Takes a status change made elsewhere for the submission with the same InternalID and
        /// applies it here, refreshing the title in every case.
        /// </summary>
        private void SubmissionUpdated(PR3Submission[] submissions)
        {
            if (Submission == null)
            {
                return;
            }

            // Only the array item with this submission's InternalID is used; updates for other
            // submissions fall through to the title refresh.
            PR3Submission updated = submissions.Where(s => s.InternalID == Submission.InternalID).FirstOrDefault();

            if (updated != null)
            {
                if (updated.Status != Submission.Status)
                {
                    // Unsaved-change state is read before the status is overwritten, because the
                    // new status would otherwise count as an edit.
                    bool isChanged = HasChanges();
                    Submission.Status = updated.Status;
                    StatusChanged();
                    // If nothing was unsaved before, the baseline is retaken so an outside status
                    // change does not appear as a user change. If edits were pending, the old
                    // baseline stays so they are still reported.
                    if (!isChanged)
                    {
                        RememberSavedValue();
                    }
                }
            }

            // The title is recomputed even when no matching submission or no status difference was
            // found.
            EditorTitle = GetEditorTitle();
        }

        /// <summary>
        /// Same handling as SubmissionUpdated; the opener name and editing-complete arguments are
        /// not read here.
        /// </summary>
        private void SubmissionUpdated2(string openerName, bool isEditingComplete, PR3Submission[] submissions)
        {
            if (Submission == null)
            {
                return;
            }

            PR3Submission updated = submissions.Where(s => s.InternalID == Submission.InternalID).FirstOrDefault();

            if (updated != null)
            {
                if (updated.Status != Submission.Status)
                {
                    bool isChanged = HasChanges();
                    Submission.Status = updated.Status;
                    StatusChanged();
                    if (!isChanged)
                    {
                        RememberSavedValue();
                    }
                }
            }

            EditorTitle = GetEditorTitle();
        }

        /// <summary>
        /// An abandoned entry is handled exactly as a deletion of that single InternalID.
        /// </summary>
        private void EntryAbandoned(string internalId)
        {
            EntryDeleted(new string[] { internalId });
        }

        /// <summary>
        /// Removes every entry whose InternalID is in the array from whichever declarations hold
        /// it; ids not found here are ignored.
        /// </summary>
        private void EntryDeleted(string[] internalIds)
        {
            if (Submission != null)
            {
                var declarations = Submission.Declarations.Where(d => d.Entries.Any(e => internalIds.Contains(e.InternalID)));
                foreach (PR3Declaration decl in declarations)
                {
                    // The matching entries are copied into a list first, because removing them
                    // while enumerating decl.Entries directly would change the collection
                    // mid-loop.
                    var entries = decl.Entries.Where(e => internalIds.Contains(e.InternalID)).ToList();
                    foreach (PR3Entry entry in entries)
                    {
                        decl.Entries.Remove(entry);
                    }
                }

                // Derived values are refreshed after removal, and SelectedDeclaration is raised so
                // a view of the selected declaration drops the removed entries.
                EntryCount = CheckEntryCount();
                SelectedDeclarationShortName = GetSelectedDeclarationShortName();
                SelectedDeclarationName = GetSelectedDeclarationName();

                OnPropertyChanged("SelectedDeclaration");        
            }
        }
        #endregion

        #region Check for changes to submission

        /// <summary>
        /// Sets the baseline that HasChanges compares against. With no submission loaded it does
        /// nothing, so the previous baseline stays.
        /// </summary>
        public void RememberSavedValue()
        {
            if (Submission != null)
            {
                _savedEntryNumbering = GetEntryNumbering(Submission);
                // Hash and numbering are taken together so both halves of the baseline describe
                // the same moment.
                _savedValue = SerializerAndCompressor.GetObjectHash(Submission);
            }
        }

        /// <summary>
        /// Returns true only when both maps exist, have the same keys, and hold equal numbers per
        /// key. A null map on either side counts as different.
        /// </summary>
        private bool CompareNumbering(Dictionary<string, Nullable<int>> expected, Dictionary<string, Nullable<int>> actual)
        {
            return
                expected != null &&
                actual != null &&
                !expected.Keys.Any(key => !actual.Keys.Contains(key)) &&
                !actual.Keys.Any(key => !expected.Keys.Contains(key)) &&
                !expected.Keys.Any(key =>
                {
                    Nullable<int> x = expected[key];
                    Nullable<int> y = actual[key];
                    // Nullable equality treats two nulls as equal and null against a number as
                    // different. For example, { A: 1, B: null } matches { A: 1, B: null } but not
                    // { A: 1, B: 2 }.
                    return !(x == y);
                });
        }

        /// <summary>
        /// Maps each entry's InternalID to its EntryNumber across all declarations, in declaration
        /// order.
        /// </summary>
        private Dictionary<string, Nullable<int>> GetEntryNumbering(PR3Submission submission)
        {
            Dictionary<string, Nullable<int>> dict = new Dictionary<string, Nullable<int>>();
            foreach (var entry in submission.Declarations.SelectMany(d => d.Entries))
            {
                // The indexer assignment overwrites, so a repeated InternalID keeps the number of
                // its last occurrence instead of throwing.
                dict[entry.InternalID] = entry.EntryNumber;
            }
            return dict;
        }

        /// <summary>
        /// Reports unsaved edits by comparing the current hash and numbering with the baseline from
        /// RememberSavedValue.
        /// </summary>
        public bool HasChanges()
        {
            // A read-only editor never reports changes, whatever the data holds.
            if (ReadOnlyMode)
            {
                return false;
            }

            if (Submission == null)
            {
                return false;
            }

            string expected = _savedValue;
            Dictionary<string, Nullable<int>> expectedEntryNumbering = _savedEntryNumbering;

            string actual = SerializerAndCompressor.GetObjectHash(Submission);
            Dictionary<string, Nullable<int>> actualEntryNumbering = GetEntryNumbering(Submission);

            // Either a hash difference or a numbering difference counts as a change. Before any
            // baseline is taken, _savedEntryNumbering is null, so CompareNumbering fails and the
            // result is true.
            return expected != actual || !CompareNumbering(expectedEntryNumbering, actualEntryNumbering);
        }
        #endregion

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
        #endregion

        #region Control Enabling
        /// <summary>
        /// Cached values set only in StatusChanged; changing ReadOnlyMode or the submission status
        /// elsewhere does not refresh them until StatusChanged runs again.
        /// </summary>
        bool _controlsEnabled;
        bool _isReadOnly;

        private bool CheckSubmissionReadWriteStatus()
        {
            return Submission != null && !Submission.Status.IsReadOnly();
        }

        /// <summary>
        /// Gives the same result as the ReadWrite getter: editable only when ReadOnlyMode is off, a
        /// submission is loaded, and its status is not a read-only one.
        /// </summary>
        private bool CheckReadWrite()
        {
            return !ReadOnlyMode && CheckSubmissionReadWriteStatus();
        }

        /// <summary>
        /// Computed on every read, unlike ControlsEnabled and IsReadOnly, which hold the value from
        /// the last StatusChanged call.
        /// </summary>
        public bool ReadWrite
        {
            get
            {
                return !ReadOnlyMode && CheckSubmissionReadWriteStatus();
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

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            private set
            {
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }
        #endregion

        #region Status Handling
        private FrameworkElement[] _statusChangeOptions;

        /// <summary>
        /// Recomputes everything that depends on the status. It reads Submission.Status, so a
        /// submission must be set before it is called.
        /// </summary>
        public void StatusChanged()
        {
            StatusChangeOptions = GetStatusChangeOptions(Submission.Status);
            ControlsEnabled = CheckControlsEnabled();
            IsReadOnly = !CheckReadWrite();
            // Tells WPF to query the CanExecute of commands again, so buttons bound to commands
            // reflect the new read-write state.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Menu items that allows the user to change the status of the submission
        /// </summary>
        public FrameworkElement[] StatusChangeOptions
        {
            get
            {
                return _statusChangeOptions;
            }
            private set
            {
                _statusChangeOptions = value;
                OnPropertyChanged("StatusChangeOptions");
            }
        }

        /// <summary>
        /// Builds the status menu for the given status. Statuses that IsNextStatus marks as
        /// following the current one are grouped first and all others after, and each non-empty
        /// group is headed by a label item that cannot be clicked.
        /// </summary>
        public FrameworkElement[] GetStatusChangeOptions(PR3SubmissionStatus currentStatus)
        {
            List<FrameworkElement> items = new List<FrameworkElement>();

            List<FrameworkElement> nextItems = new List<FrameworkElement>();

            PR3SubmissionStatus?[] statusArray;
            // All values of the enum are boxed into nullables so they can be checked against the
            // fixed list below.
            PR3SubmissionStatus[] allStatuses = ((PR3SubmissionStatus[])Enum.GetValues(typeof(PR3SubmissionStatus)));
            statusArray = allStatuses.Cast<PR3SubmissionStatus?>().ToArray();

            // This fixed list sets both which statuses can be offered and their order in the menu;
            // an enum value missing from it never appears.
            foreach (PR3SubmissionStatus status in new PR3SubmissionStatus[]
                {
                    PR3SubmissionStatus.Draft,
                    PR3SubmissionStatus.ReadyForAgency,
                    PR3SubmissionStatus.RevisionRequired,
                    PR3SubmissionStatus.SubmittedToAgency,
                    PR3SubmissionStatus.AcceptedByAgency,
                    PR3SubmissionStatus.AgencyRevisionRequested
                })
            {
                if (statusArray == null || 
                    statusArray.Contains(status))
                {
                    if (status != currentStatus)
                    {
                        string description;
                        // The localized description is preferred, and the plain description is
                        // used when no localized one exists.
                        if (!status.TryGetLocalizedDescription(out description))
                        {
                            description = status.GetDescription();
                        }
                        RibbonMenuItem miAccepted = new RibbonMenuItem()
                        {
                            Command = SubmissionEditor.SetStatusCommand,
                            CommandParameter = status,
                            Header = description,
                            ToolTip = status.GetTooltip()
                        };
                        // Example: with current status Draft, if only ReadyForAgency counts as a
                        // next status, the menu is the next-steps header, ReadyForAgency, then the
                        // all-others header and the remaining four statuses. The current status
                        // itself is never listed.
                        if (currentStatus.IsNextStatus(status))
                        {
                            nextItems.Add(miAccepted);
                        }
                        else
                        {
                            items.Add(miAccepted);
                        }
                    }
                }
            }
                        
            // The header goes in only when the group has items, so an empty group leaves no orphan
            // heading. The negative left margin and the disabled hit testing make it look and act
            // like a section label.
            if (nextItems.Count > 0)
            {
                nextItems.Insert(0, new RibbonMenuItem()
                {
                    Header = FormLabels.NextSteps,
                    FontWeight = FontWeights.Bold,
                    IsHitTestVisible = false,
                    Background = SystemColors.ControlLightBrush,
                    Margin = new Thickness(-24, 0, 0, 0)
                });
            }

            if (items.Count > 0)
            {
                items.Insert(0, new RibbonMenuItem()
                {
                    Header = FormLabels.AllOtherStatuses,
                    FontWeight = FontWeights.Bold,
                    IsHitTestVisible = false,
                    Background = SystemColors.ControlLightBrush,
                    Margin = new Thickness(-24, 0, 0, 0)
                });
            }

            // Next steps come before all other statuses in the returned array.
            List<FrameworkElement> allItems = new List<FrameworkElement>();
            allItems.AddRange(nextItems);
            allItems.AddRange(items);

            return allItems.ToArray();
        }
        #endregion

        #region Declaration Handling

        /// <summary>
        /// Raised after a declaration is removed, renumbered or moved so listeners can reload the
        /// declaration list.
        /// </summary>
        public event System.Action DeclarationListChanged;

        #region Selected Declaration
        /// <summary>
        /// The declaration that is selected by the user.
        /// </summary>
        private PR3Declaration _selectedDeclaration;

        /// <summary>
        /// Earlier selections, used to pick a new selection after the selected declaration is
        /// removed. It can hold null, because the first selection change pushes the initial null.
        /// </summary>
        private Stack<PR3Declaration> _selectedDeclarationHistory = new Stack<PR3Declaration>();

        /// <summary>
        /// The declaration that is selected by the user
        /// </summary>
        public PR3Declaration SelectedDeclaration
        {
            get { return _selectedDeclaration; }
            // Every change of selection also refreshes the allowed declaration types and both
            // display names.
            set
            {
                bool d = _selectedDeclaration != value;
                // The previous selection is pushed only when the value really changes and it is
                // not already in the stack, so each declaration appears at most once.
                if (d && !_selectedDeclarationHistory.Contains(_selectedDeclaration))
                {
                    _selectedDeclarationHistory.Push(_selectedDeclaration);
                }
                _selectedDeclaration = value;
                if (d)
                {
                    AllowedDeclarationTypes = GetAllowedDeclarationTypes();
                    SelectedDeclarationShortName = GetSelectedDeclarationShortName();
                    SelectedDeclarationName = GetSelectedDeclarationName();
                    OnPropertyChanged("SelectedDeclaration");
                }
            }
        }

        private string _selectedDeclarationName;
        /// <summary>
        /// The name of the declaration that has been selected.
        /// This string will contain an identifier for the article as well as the article title
        /// Example  "07-Department Employee"
        /// Use this when the name of the article is required.
        /// </summary>
        public string SelectedDeclarationName
        {
            get { return _selectedDeclarationName; }
            private set
            {
                _selectedDeclarationName = value;
                OnPropertyChanged("SelectedDeclarationName");
            }
        }

        /// <summary>
        /// Asks the plugin registered for the submission's data template for article information,
        /// and returns the article code joined to its display name with a hyphen.
        /// </summary>
        private string GetSelectedDeclarationName()
        {
            if (SelectedDeclaration == null)
            {
                return null;
            }

            // A missing plugin or object factory skips straight to the bare article code.
            DataTemplatePluginBase plugin = PluginManager.Current.GetPlugin(Submission.DataTemplateCode);
            if (plugin != null && plugin.ObjectFactory != null)
            {
                ArticleInfo articleInfo = null;
                // A plugin exception is logged and not rethrown, so a failing plugin still leaves
                // a usable name.
                try
                {
                    articleInfo = plugin.ObjectFactory.GetArticleInformation(SelectedDeclaration.APArticle, Submission.APArticle);
                }
                catch (Exception ex)
                {
                    LoggingWrapper.Error(string.Format(
                        "Plugin {0} threw error returning article information",
                        plugin.GetType().FullName),
                        ex);
                }

                if (articleInfo != null && !string.IsNullOrWhiteSpace(articleInfo.DisplayName))
                {
                    return string.Format("{0}-{1}", SelectedDeclaration.APArticle, articleInfo.DisplayName);
                }
            }

            // Used when there is no plugin, an exception was thrown, or the display name is blank;
            // the name is then just the article code.
            return SelectedDeclaration.APArticle;
        }
        #endregion

        #region Selected Declaration Short Name
        /// <summary>
        /// Holds this initial text until the first recomputation; after that it is null whenever no
        /// declaration is selected.
        /// </summary>
        private string _selectedDeclarationShortName = "Declaration";

        /// <summary>
        /// The short name of the declaration that has been selected.
        /// This string will be "Declaration #" or will be blank if no declaration has been selected
        /// So if the declaration number is 2, the string will be: "Declaration 2"
        /// Example:  Use this in the window title bar.
        /// </summary>
        public string SelectedDeclarationShortName
        {
            get { return _selectedDeclarationShortName; }
            private set
            {
                _selectedDeclarationShortName = value;
                OnPropertyChanged("SelectedDeclarationShortName");
            }
        }

        /// <summary>
        /// Returns null without a selection. A declaration with no number yields "Declaration "
        /// with a trailing space, since Format writes null as empty.
        /// </summary>
        private string GetSelectedDeclarationShortName()
        {
            if (SelectedDeclaration == null)
            {
                return null;
            }
            // Example: DeclarationNumber 3 gives "Declaration 3".
            return string.Format("Declaration {0}", SelectedDeclaration.DeclarationNumber);
        }

        #endregion

        #region Add Command

        public AddDeclarationCommand AddDeclarationCommand { get; private set; }

        /// <summary>
        /// Binds the command to the submission held at this moment, so it is recreated each time
        /// Submission changes.
        /// </summary>
        private void InitializeAddDeclarationCommand()
        {
            AddDeclarationCommand = new AddDeclarationCommand(_submission, this);
            // A newly created declaration becomes the selection, which also pushes the old one
            // onto the history.
            AddDeclarationCommand.OnDeclarationCreated += new Action<PR3Declaration>(dec => 
            {
                SelectedDeclaration = dec;
            });
        }
        #endregion

        #region Remove Command
        public RemoveDeclarationCommand RemoveDeclarationCommand { get; private set; }

        /// <summary>
        /// After a removal, the handler picks the most recent earlier selection that still exists,
        /// or the first declaration when the history runs out.
        /// </summary>
        private void InitializeRemoveDeclarationCommand()
        {
            RemoveDeclarationCommand = new RemoveDeclarationCommand(_submission, this);
            RemoveDeclarationCommand.OnDeclarationRemoved += new Action<PR3Declaration>(dec =>
            {
                // Clearing the selection first pushes the removed declaration onto the history if
                // it is not there yet; it is discarded when popped because the submission no
                // longer contains it.
                SelectedDeclaration = null;
                // Each pass either pops one history item or ends the loop, so it stops. Example:
                // history D1 under D2, D3 selected and removed; D3 is pushed then popped and
                // dropped, and D2 is still present, so D2 becomes selected.
                while (SelectedDeclaration == null)
                {
                    if (_selectedDeclarationHistory.Count > 0)
                    {
                        PR3Declaration d = _selectedDeclarationHistory.Pop();
                        if (Submission.Declarations.Contains(d))
                        {
                            SelectedDeclaration = d;
                        }
                    }
                    else
                    {
                        SelectedDeclaration = Submission.Declarations.FirstOrDefault();
                        break;
                    }
                }

                // Listeners are told after the new selection is in place.
                if (DeclarationListChanged != null)
                {
                    DeclarationListChanged();
                }
            });
        }
        #endregion

        #region Renumber Command
        /// <summary>
        /// The command which produces the context menu item that allows the user to renumber
        /// declarations in the submission.
        /// </summary>
        public RenumberDeclarationsCommand RenumberDeclarationsCommand { get; set; }

        /// <summary>
        /// Like the other command initializers, binds to the current submission and forwards the
        /// renumbered callback as DeclarationListChanged.
        /// </summary>
        private void InitializeRenumberDeclarationCommand()
        {
            RenumberDeclarationsCommand = new RenumberDeclarationsCommand(_submission);
            RenumberDeclarationsCommand.OnDeclarationsRenumbered += new Action<PR3Submission>(sub =>
            {
                if (DeclarationListChanged != null)
                {
                    DeclarationListChanged();
                }
            });
        }
        #endregion

        #region Move Up Command
        /// <summary>
        /// The comand which produces the context menu item that allows the user to move the
        /// selected declaration up one position.
        /// </summary>
        public MoveDeclarationCommand MoveDeclarationUpCommand { get; set; }

        /// <summary>
        /// Up and down moves use the same command class with a direction, and both report through
        /// OnDeclarationsRenumbered.
        /// </summary>
        private void InitializeMoveDeclarationUpCommand()
        {
            MoveDeclarationUpCommand = new MoveDeclarationCommand(_submission, MoveDeclarationCommand.MoveDirection.Up);
            MoveDeclarationUpCommand.OnDeclarationsRenumbered += new Action<PR3Submission>(sub =>
            {
                if (DeclarationListChanged != null)
                {
                    DeclarationListChanged();
                }
            });
        }
        #endregion

        #region Move Down Command
        /// <summary>
        /// The comand which produces the context menu item that allows the user to move the
        /// selected declaration down one position.
        /// </summary>
        public MoveDeclarationCommand MoveDeclarationDownCommand { get; set; }

        private void InitializeMoveDeclarationDownCommand()
        {
            MoveDeclarationDownCommand = new MoveDeclarationCommand(_submission, MoveDeclarationCommand.MoveDirection.Down);
            MoveDeclarationDownCommand.OnDeclarationsRenumbered += new Action<PR3Submission>(sub =>
            {
                if (DeclarationListChanged != null)
                {
                    DeclarationListChanged();
                }
            });
        }
        #endregion

        #region Submission and Submission Data Template
        /// <summary>
        /// The name of the data template that is compatible with this submission.
        /// </summary>
        private string _dataTemplateName;
        public string DataTemplateName
        {
            get { return _dataTemplateName; }
            set 
            { 
                _dataTemplateName = value;
                OnPropertyChanged("DataTemplateName");
            }
        }


        /// <summary>
        /// The only public way to set the submission; the setter is private so every change goes
        /// through the reinitialization below.
        /// </summary>
        public void SetSubmission(PR3Submission submission)
        {
            Submission = submission;
        }

        /// <summary>
        /// The declaration file that the user has opened that is being edited.
        /// </summary>
        private PR3Submission _submission;
        public PR3Submission Submission
        {
            get
            {
                return _submission;
            }
            // Assigning the same instance again does nothing; a new instance rebuilds all
            // dependent state.
            private set
            {
                // Reference comparison, so a different object with the same content still counts
                // as a change.
                bool changed = _submission != value;
                _submission = value;
                if (changed)
                {
                    // The commands are rebuilt before any notification, so bindings that read them
                    // after the change see the new submission. The steps below read the new
                    // submission, so a non-null value is expected.
                    InitializeAddDeclarationCommand();
                    InitializeRemoveDeclarationCommand();
                    InitializeRenumberDeclarationCommand();
                    InitializeMoveDeclarationUpCommand();
                    InitializeMoveDeclarationDownCommand();
                    InitializeNewInitialNumber();
                    OnPropertyChanged("Submission");
                    OnPropertyChanged("AddDeclarationCommand");
                    OnPropertyChanged("RemoveDeclarationCommand");
                    OnPropertyChanged("RenumberDeclarationsCommand");
                    OnPropertyChanged("MoveDeclarationUpCommand");
                    OnPropertyChanged("MoveDeclarationDownCommand");                    
                    OnPropertyChanged("ReportEnabled");
                    // StatusChanged runs last among the state updates so the status menu and
                    // enabling flags reflect the new submission.
                    StatusChanged();
                    EditorTitle = GetEditorTitle();
                }
            }
        }
        #endregion

        #region New Initial Number Handling
        private Nullable<int> _newInitialNumber;

        /// <summary>
        /// Chooses the number the renumber feature starts from: the submission's stored initial
        /// number if set, otherwise the lowest existing declaration number, otherwise null.
        /// </summary>
        private void InitializeNewInitialNumber()
        {
            Nullable<int> newInitialNumber;

            // The stored value takes priority over numbers already on declarations.
            if (_submission.InitialDeclarationNumber == null)
            {
                if (_submission.Declarations.Any(d => d.DeclarationNumber != null))
                {
                    // Example: declarations numbered 5, none and 3 give 3; declarations without a
                    // number are ignored.
                    newInitialNumber = _submission.Declarations.Where(d => d.DeclarationNumber != null).Min(d => d.DeclarationNumber);
                }
                else
                {
                    newInitialNumber = null;
                }
            }
            else
            {
                newInitialNumber = _submission.InitialDeclarationNumber.Value;
            }

            NewInitialNumber = newInitialNumber;
        }

        public void SetNewInitialNumber(Nullable<int> newInitialNumber)
        {
            NewInitialNumber = newInitialNumber;
        }

        /// <summary>
        /// Notifies only on real change, so re-initializing with the same number is silent.
        /// </summary>
        public Nullable<int> NewInitialNumber
        {
            get { return _newInitialNumber; }
            private set
            {
                bool changed = _newInitialNumber != value;
                _newInitialNumber = value;
                if (changed)
                {
                    OnPropertyChanged("NewInitialNumber");
                }
            }
        }
        #endregion

        #region EntryCount
        int _entryCount;

        public int EntryCount
        {
            get { return _entryCount; }
            private set
            {
                _entryCount = value;
                OnPropertyChanged("EntryCount");
            }
        }

        /// <summary>
        /// Totals entries across all declarations and returns 0 when no submission is loaded.
        /// </summary>
        private int CheckEntryCount()
        {
            if (Submission == null)
            {
                return 0;
            }

            // Counts entries in all declarations, not only the selected one.
            return Submission.Declarations.SelectMany(d => d.Entries).Count();
        }

        public void SetEntryCount()
        {
            EntryCount = CheckEntryCount();
        }
        #endregion

        #region ReportingPeriodType
        Nullable<ReportingPeriodType> _reportingPeriodType;
        public void SetReportingPeriodType(Nullable<ReportingPeriodType> reportingPeriodType)
        {
            ReportingPeriodType = reportingPeriodType;
        }

        public Nullable<ReportingPeriodType> ReportingPeriodType
        {
            get { return _reportingPeriodType; }
            private set
            {
                _reportingPeriodType = value;
                OnPropertyChanged("ReportingPeriodType");
            }
        }
        #endregion

        #region AllowedDeclarationTypes
        /// <summary>
        /// This is the default allowed declaration types for the data template.
        /// If the arrary contains any, then, by default, all declaration types are allowed.
        /// Otherwise it contains the types allowed.
        /// </summary>
        PR3DeclarationType[] _defaultAllowedDeclarationTypes;
        /// <summary>
        /// Stored only; it takes effect the next time the selection changes and
        /// GetAllowedDeclarationTypes runs.
        /// </summary>
        public void SetDefaultAllowedDeclarationTypes(PR3DeclarationType[] defaultAllowedDeclarationTypes)
        {
            _defaultAllowedDeclarationTypes = defaultAllowedDeclarationTypes;
        }

        private DeclarationEditorConfiguration[] _declarationEditorConfigurations;
        public void SetDeclarationEditorConfigurations(DeclarationEditorConfiguration[] declarationEditorConfigurations)
        {
            _declarationEditorConfigurations = declarationEditorConfigurations;
        }

        private PR3DeclarationType[] _allowedDeclarationTypes;
        /// <summary>
        /// The array that tells the user which declaration types are alowed for the article type that
        /// has been selected.  If the array contains any, then, by default, all declaration types are allowed.
        /// Otherwise it contains the types allowed.
        /// </summary>
        public PR3DeclarationType[] AllowedDeclarationTypes
        {
            get { return _allowedDeclarationTypes; }
            private set
            {
                _allowedDeclarationTypes = value;
                OnPropertyChanged("AllowedDeclarationTypes");
            }
        }

        /// <summary>
        /// Gets the declaration types allowed for the specified article based upon the defaults
        /// as well as the declaration editor configuration for the specified article.
        /// </summary>
        private PR3DeclarationType[] GetAllowedDeclarationTypes()
        {
            // The cast to a nullable lets FirstOrDefault return null when no configuration matches
            // the selected article; without it an unmatched lookup would yield a default struct
            // that looks like a real configuration. With no configurations or no selection, the
            // defaults are used.
            DeclarationEditorConfiguration? config =
                (_declarationEditorConfigurations == null || SelectedDeclaration == null) ?
                    null :
                    _declarationEditorConfigurations.Where(d => SelectedDeclaration.APArticle.Equals(d.APArticle)).Cast<DeclarationEditorConfiguration?>().FirstOrDefault();

            return config.HasValue ?
                config.Value.AllowedDeclarationTypes :
                _defaultAllowedDeclarationTypes;
        }
        #endregion

        #region SubmissionArticleInfo
        private ArticleInfo _submissionArticleInfo;
        public ArticleInfo SubmissionArticleInfo
        {
            get { return _submissionArticleInfo; }
            set
            {
                _submissionArticleInfo = value;
                OnPropertyChanged("SubmissionArticleInfo");
            }
        }

        #endregion

        #region DeclarationArticles
        /// <summary>
        /// The data template plugin sets the Declaration Articles to provide a list of possible 
        /// </summary>
        public void SetDeclarationArticles(IEnumerable<DeclarationArticleInfo> articles)
        {
            // Each article info is wrapped in a menu item that keeps a reference to this model.
            DeclarationArticles =
                articles.Select(ai => new ArticleMenuItem(ai, this)).ToArray();
        }

        /// <summary>
        /// Must be called after SetDeclarationArticles, because it iterates DeclarationArticles
        /// without a null check.
        /// </summary>
        public void RefreshDeclarationArticles()
        {
            foreach (ArticleMenuItem item in DeclarationArticles)
            {
                item.Refresh();
            }
            OnPropertyChanged("DeclarationArticles");
        }
        #endregion

        ArticleMenuItem[] _declarationArticles;
        public ArticleMenuItem[] DeclarationArticles
        {
            get
            {
                return _declarationArticles;
            }
            private set
            {
                _declarationArticles = value;
                OnPropertyChanged("DeclarationArticles");
            }
        }

        #region SelectFirstDeclaration

        /// <summary>
        /// Does nothing when the submission has no declarations, so the current selection stays.
        /// </summary>
        public void SelectFirstDeclaration()
        {
            PR3Declaration declaration = Submission.Declarations.FirstOrDefault();
            if (declaration != null)
            {
                SelectedDeclaration = declaration;
            }
        }
        #endregion
        #region SelectDeclaration

        /// <summary>
        /// An unknown id leaves the current selection unchanged.
        /// </summary>
        public void SelectDeclaration(string declarationId)
        {
            PR3Declaration declaration = Submission.Declarations.Where(d => d.InternalID == declarationId).FirstOrDefault();
            if (declaration != null)
            {
                SelectedDeclaration = declaration;
            }
        }
        #endregion

        #region ReadOnlyMode
        bool _readOnlyMode = false;

        /// <summary>
        /// Evaluated on every read from the submission's data template code, and it needs a
        /// submission to be loaded; the Submission setter raises its change notification.
        /// </summary>
        public bool ReportEnabled
        {
            get
            {
                return DataTemplateFeatureSupport.SupportsDetailReports(this.Submission.DataTemplateCode);
            }
        }
        /// <summary>
        /// Raises its notification only on a real change. ControlsEnabled and IsReadOnly are not
        /// recomputed here, while HasChanges and ReadWrite read this value directly.
        /// </summary>
        public bool ReadOnlyMode
        {
            get
            {
                return _readOnlyMode;
            }
            set
            {
                bool changed = _readOnlyMode != value;
                _readOnlyMode = value;
                if (changed)
                {                    
                    OnPropertyChanged("ReadOnlyMode");
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds the last status set through SetSubmissionStatus. Status changes that arrive
        /// through SubmissionUpdated write Submission.Status directly and leave this field as it
        /// is.
        /// </summary>
        private PR3SubmissionStatus _submissionStatus;

        /// <summary>
        /// Setting it writes the status into the submission, refreshes the controls and menu, and
        /// clears IsEditingComplete.
        /// </summary>
        public PR3SubmissionStatus SubmissionStatus
        {
            get { return _submissionStatus; }
            private set
            {
                _submissionStatus = value;
                Submission.Status = value;
                StatusChanged();
                IsEditingComplete = false;
                OnPropertyChanged("SubmissionStatus");
            }
        }

        /// <summary>
        /// Applies a status chosen by the user: entries are updated first, then the submission
        /// status is set.
        /// </summary>
        public void SetSubmissionStatus(PR3SubmissionStatus status)
        {
            // Moving to SubmittedToAgency marks entries without prompting; other statuses go
            // through the entry status mapping and a prompt.
            if (status == PR3SubmissionStatus.SubmittedToAgency)
            {
                ChangeStatusOfSubmittedToAgencyEntries();
            }
            else
            {
                // A status with no entry status mapping stops here, so neither entries nor the
                // submission status change.
                PR3EntryStatus? newEntryStatus = status.ToEntryStatus();
                if (newEntryStatus == null)
                {
                    return;
                }
                
                ChangeEntryStatuses(newEntryStatus.Value);
            }
            
            // Reached even when the user cancelled the prompt, in which case only the submission
            // status changes and entries keep theirs.
            SubmissionStatus = status;
        }

        /// <summary>
        /// Only entries whose status does not already count as submitted are changed; the others
        /// keep their status.
        /// </summary>
        private void ChangeStatusOfSubmittedToAgencyEntries()
        {
            foreach (PR3Entry entry in Submission.Declarations.SelectMany(d => d.Entries).Where(e => !e.Status.IsSubmitted()))
            {
                entry.Status = PR3EntryStatus.SubmittedToAgency;
            }
        }

        /// <summary>
        /// Sets every entry to the mapped status after the user confirms.
        /// </summary>
        private void ChangeEntryStatuses(PR3EntryStatus newEntryStatus)
        {
            IEnumerable<PR3Entry> entries = Submission.Declarations.SelectMany(d => d.Entries);

            // The prompt is shown only when there is at least one entry, so an empty submission
            // changes nothing and asks nothing.
            if (entries.Count() > 0 && PromptToChangeEntryStatuses(newEntryStatus))
            {
                foreach (PR3Entry entry in entries)
                {
                    entry.Status = newEntryStatus;
                }
            }
        }

        /// <summary>
        /// Shows an OK/Cancel question with the status name filled into the prompt text and OK as
        /// the default; the result is true only for OK.
        /// </summary>
        private bool PromptToChangeEntryStatuses(PR3EntryStatus newStatus)
        {
            string description;
            if (!newStatus.TryGetLocalizedDescription(out description))
            {
                description = newStatus.GetDescription();
            }
            // Any result other than OK, including closing the dialog, counts as a refusal.
            return Xceed.Wpf.Toolkit.MessageBox.Show(
                string.Format(
                    FormLabels.SubmissionEntriesChangeStatusPrompt,
                    description),
                FormLabels.SubmissionEntriesChangeStatus,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question,
                MessageBoxResult.OK,
                MessageBoxStyleHelper.OkToChange()) == MessageBoxResult.OK;
        }

        /// <summary>
        /// A list containing the entries selected by the user
        /// </summary>
        private List<IDeclarationData> _selectedEntries = new List<IDeclarationData>();
        /// <summary>
        /// Get-only, so callers change the list in place instead of replacing it.
        /// </summary>
        public List<IDeclarationData> SelectedEntries
        {
            get { return _selectedEntries; }
        }

        /// <summary>
        /// A list containing the entries added since the last save.
        /// </summary>
        private List<IDeclarationData> _addedEntries = new List<IDeclarationData>();
        /// <summary>
        /// Get-only like SelectedEntries; nothing in this model adds to it or clears it, so callers
        /// own its contents.
        /// </summary>
        public List<IDeclarationData> AddedEntries
        {
            get { return _addedEntries; }
        }

        #region IsEntryEditingComplete and EditorTitle property
        private bool _isEntryEditingComplete;
        /// <summary>
        /// Set only by EntryUpdated2 from the flag sent with the updated entries.
        /// </summary>
        public bool IsEntryEditingComplete
        {
            get { return _isEntryEditingComplete; }
            private set
            {
                _isEntryEditingComplete = value;
                OnPropertyChanged("IsEntryEditingComplete");
            }
        }

        private string _editorTitle;
        public string EditorTitle
        {
            get
            {
                return _editorTitle;
            }
            private set
            {
                _editorTitle = value;
                OnPropertyChanged("EditorTitle");
            }
        }

        /// <summary>
        /// Uses the submission's title, or the fixed "Submission Detail" when the title is null,
        /// empty or only whitespace.
        /// </summary>
        private string GetEditorTitle()
        {
            if (string.IsNullOrWhiteSpace(Submission.ObjectTitle))
            {
                return "Submission Detail";
            }

            return Submission.ObjectTitle;
        }
        #endregion
        #endregion
    }
}
