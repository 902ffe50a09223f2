/*
 * Runs the editor window for one PR3Entry. Assigning the Entry property hands the entry to the
 * EntryEditorModel, looks up the entry's plugin for article info, help topic and extra tabs, and
 * records a saved baseline that HasChanges compares against. Saving, save-and-close, status
 * changes, the no-change revert and the close prompt all start the SaveWorker cover. Its
 * completion handler resets that baseline, tells other windows about the save and sets WasSaved.
 * Validation runs in ValidateWorker and fills a results window that is reused while it stays
 * visible. The _entryTypeSelectionChangeHandled flag keeps SelectionChanged silent when the code
 * itself changes the entry type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Controls.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Microsoft.Win32;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for EntryEditor.xaml
    /// </summary>
    public partial class EntryEditor : Window, INotifyPropertyChanged, IValidatableEditor
    {
        #region class variables...

        /// <summary>
        /// The view model for this window
        /// </summary>
        private EntryEditorModel _model;

        /// <summary>
        /// Reference to the plugin loaded for the data entry
        /// </summary>
        private DataTemplatePluginBase _plugin;
        
        /// <summary>
        /// Used to help status message timing within the UI
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// Stores status bar message...
        /// </summary>
        private string _statusBarMessage;

        /// <summary>
        /// Raised for EditorTitle and StatusBarMessage. The window Title binds to EditorTitle
        /// through ElementName, so SetTitle must raise this event for the title bar to refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// False only for a new entry that has never been saved, and set to true after every
        /// completed save. While it is false, tab choices are not stored, the load-time
        /// automatic-change prompt is skipped, and closing a writable window asks whether to save
        /// the empty entry.
        /// </summary>
        public bool WasSaved { get; private set; }

        #endregion

        /// <summary>
        /// Writable PR3 Entry
        /// </summary>
        public static readonly DependencyProperty EntryProperty =
            DependencyProperty.Register("Entry", typeof (PR3Entry), typeof (EntryEditor),
                new PropertyMetadata(OnEntryChanged));

        /// <summary>
        /// Assigning this runs OnEntryChanged, which rebuilds the model entry, tabs and title. It
        /// may only be set once the model and plugin exist, which the constructor ensures.
        /// </summary>
        public PR3Entry Entry
        {
            get { return (PR3Entry)GetValue(EntryProperty); }
            set { SetValue(EntryProperty, value); }
        }

        private static void OnEntryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the window is recovered from the dependency object. Other
            // owners of the property are ignored.
            EntryEditor editor = d as EntryEditor;
            if (editor == null) return;
            PR3Entry entry = d.GetValue(EntryProperty) as PR3Entry;
            // Subfields are filled in before the model takes the entry and before
            // RememberSavedValue runs, so their creation is part of the saved baseline and never
            // shows up as a change.
            DataObjectInitializer.InstantiateSubfields(entry);
            // The order matters. SetArticleInfo and SetTabEditors read _model.Entry, SetTitle
            // reads Entry, and RememberSavedValue runs last so that the baseline holds the fully
            // prepared entry.
            editor.SetEntry(entry);
            editor.SetArticleInfo();
            editor.SetTabEditors();
            editor.SetTitle();
            editor.RememberSavedValue();
        }

        /// <summary>
        /// Sets entry
        /// </summary>
        /// <param name="entry"></param>
        private void SetEntry(PR3Entry entry)
        {
            _model.SetEntry(entry);
        }

        private void RememberSavedValue()
        {
            _model.RememberSavedValue();
        }

        /// <summary>
        /// Gets article information
        /// </summary>
        private void SetArticleInfo()
        {
            PluginManager pc = PluginManager.Current;
            // When no plugin serves the template code, the method returns here and leaves the
            // article info, the update flag and the F1 topic unchanged.
            if (!pc.IsPluginAvailable(_model.Entry.DataTemplateCode)) return;
            DataTemplatePluginBase plugin = pc.GetPlugin(_model.Entry.DataTemplateCode);
            _model.EntryArticleInfo = plugin.ObjectFactory.GetArticleInformation(_model.Entry.APArticle);
            // Updates are allowed only when the plugin's component configuration lists this
            // entry's article.
            _model.IsUpdatedAllowed = plugin.ComponentConfiguration.GetEntriesThatCanBeUpdated().Contains(_model.Entry.APArticle);
            // A plugin without a help service gives no topic. In either case F1 gets a topic, with
            // DEFAULT_HELP_TOPIC as the fallback.
            HelpIdentifier? help =
                plugin.HelpService != null
                    ? plugin.HelpService.GetEntryEditorHelpTopic(_model.Entry.APArticle)
                    : null;
            if (help != null)
            {
                HelpUI.SetF1HelpTopic(this, help.ToString());
            }
            else
            {
                HelpUI.SetF1HelpTopic(this, DEFAULT_HELP_TOPIC);
            }
            HelpUI.SetSupportsF1Help(this, true);
        }

        /// <summary>
        /// Initialize new entry editor
        /// </summary>
        /// <param name="openerName"></param>
        /// <param name="entry"></param>
        /// <param name="newEntry"></param>
        /// <param name="readOnlyMode"></param>
        public EntryEditor(string openerName, PR3Entry entry, bool newEntry, bool readOnlyMode)
        {
            // A new entry starts as unsaved, and an existing entry counts as saved.
            WasSaved = !newEntry;
            // These steps run in this order because assigning Entry triggers OnEntryChanged. That
            // handler needs the named controls from InitializeComponent, _plugin for SetTabEditors
            // and _model for SetEntry.
            InitializeComponent();
            InitializePlugin(entry.DataTemplateCode);
            InitializeModel(openerName, readOnlyMode);
            // DataContext is set before Entry, so bindings such as Entry.ObjectTitle resolve
            // against the model as soon as it holds the entry.
            DataContext = _model;

            Entry = entry;
        }

        /// <summary>
        /// Opens the entry as new and read-only: WasSaved starts false and ReadOnlyMode is true.
        /// </summary>
        public EntryEditor(string openerName, PR3Entry entry)
            :this(openerName, entry, true, true)
        {
        }

        /// <summary>
        /// Initializes the view model...
        /// </summary>
        private void InitializeModel(string openerName, bool readOnlyMode)
        {
            _model = new EntryEditorModel();
            _model.OpenerName = openerName;
            _model.ReadOnlyMode = readOnlyMode;
            // The window listens for ControlsEnabled changes so it can reapply the enabled state
            // of the plugin editors and the list editors.
            _model.PropertyChanged += ModelOnPropertyChanged;
        }

        /// <summary>
        /// Stop timer if active
        /// </summary>
        private void StopTimer()
        {
            // Each editor window has its own timer, so stopping it here affects only this window.
            if (_timer == null) return;
            _timer.Stop();
            _timer = null;
        }

        /// <summary>
        /// Handles model change events driving entry status to react appropriately
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ControlsEnabled":
                    // Invoke runs SetEnabled on this window's dispatcher at Background priority
                    // and blocks until it has run, so the controls are changed only on their own
                    // thread.
                    Dispatcher.Invoke(DispatcherPriority.Background, (Action) SetEnabled);
                    break;
                case "AllowedEntryTypes":
                    // The combo offers only the allowed types and keeps the entry's own type
                    // selected; the flag keeps that reselection from prompting.
                    _entryTypeSelectionChangeHandled = true;
                    EntryType.AllowableValues = _model.AllowedEntryTypes;
                    EntryType.SelectedItem = _model.Entry.EntryType;
                    _entryTypeSelectionChangeHandled = false;
                    break;
                case "StatusChangeOptions":
                    // Entry.Status raises no change of its own; StatusChanged() follows every
                    // status change, so the status text is read again here.
                    StatusTextBox.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
                    break;
                default: break;
            }
        }


        #region event handler methods...

        /// <summary>
        /// Set initial data on load...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntryEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // The help label uses the article info ID, so SetArticleInfo must have filled
            // EntryArticleInfo before the window loads.
            HelpButton.Label = string.Format(MenuResources.EntryEditor_HelpIcon, _model.EntryArticleInfo.ID);
            // A difference from the baseline right after loading means the entry changed without
            // user input. The prompt appears only for entries that were saved before.
            if (_model.HasChanges() && WasSaved)
            {
                if (CustomConfirmationBox.Show(this, FormLabels.EntryAutomaticChangeWarning, FormLabels.EntryEditor,
                    MessageBoxButton.YesNo, FormLabels.EntryAutomaticChangeYes, FormLabels.EntryAutomaticChangeNo, null, null, null, MessageBoxImage.None) ==
                    MessageBoxResult.Yes)
                {
                    // Choosing Yes in read-only mode saves nothing and the change stays in memory.
                    // Choosing No also leaves it unsaved.
                    if (_model.ReadOnlyMode) return;

                    SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(SaveButton);
                }
            }
        }

        /// <summary>
        /// Name of the editor title bar
        /// </summary>
        public string EditorTitle
        {
            get
            {
                // Before any entry is assigned, the title is just the editor label.
                if (Entry == null)
                {
                    return FormLabels.EntryEditor;
                }

                // Example: with an empty ObjectTitle, APArticle "A1" and DataTemplateCode "T", the
                // title is the label followed by " - T A1". With ObjectTitle "Pump" it becomes the
                // label followed by " - T A1 - Pump".
                if (string.IsNullOrWhiteSpace(Entry.ObjectTitle))
                {
                    return string.Format("{0} - {2} {1}", FormLabels.EntryEditor, Entry.APArticle,
                        Entry.DataTemplateCode);
                }
                else
                {
                    return string.Format("{0} - {3} {2} - {1}", FormLabels.EntryEditor, Entry.ObjectTitle,
                        Entry.APArticle, Entry.DataTemplateCode);
                }
            }
        }

        /// <summary>
        /// Sets the window title...
        /// </summary>
        private void SetTitle()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("EditorTitle"));
            }
        }

        /// <summary>
        /// Message bar
        /// </summary>
        public string StatusBarMessage
        {
            get { return _statusBarMessage; }
            set
            {
                // Assigning the same text again returns before notifying and leaves any running
                // timer alone.
                bool updated = _statusBarMessage != value;
                _statusBarMessage = value;
                if (!updated)
                {
                    return;
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("StatusBarMessage"));
                }

                // The timer is created later on the application dispatcher. Each new message
                // restarts the three-second countdown from zero.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    StopTimer();
                    _timer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 0, 3000)};
                    _timer.Tick += (sender, args) =>
                    {
                        StopTimer();
                        // Only the EntrySaved message is cleared when the timer fires, and any
                        // other message stays until it is replaced. The field is written directly
                        // so that the setter does not start another timer.
                        if (_statusBarMessage == FormLabels.EntrySaved)
                        {
                            _statusBarMessage = string.Empty;
                            if (PropertyChanged != null)
                            {
                                PropertyChanged(this, new PropertyChangedEventArgs("StatusBarMessage"));
                            }
                        }
                    };
                    _timer.Start();
                }));
            }
        }

        /// <summary>
        /// This deals with loading the plugin associated with this entry
        /// </summary>
        ///<param name="code"> </param>
        private void InitializePlugin(string code)
        {
            // _plugin stays null when the plugin manager is not initialized or has no plugin for
            // the code. SetTabEditors then adds no plugin tabs.
            if (PluginManager.IsInitialized &&
                PluginManager.Current.IsPluginAvailable(code))
            {
                _plugin = PluginManager.Current.GetPlugin(code);
            }
        }

        /// <summary>
        /// Resolves selection changed on entry editor tab control...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntryEditorTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PersistEntryLastSelectedTab();
        }

        /// <summary>
        /// Persists last selected tab
        /// </summary>
        private void PersistEntryLastSelectedTab()
        {
            // Tab changes made while the remembered tab is being restored, or before the window
            // has loaded, are not stored. This keeps the restore from overwriting the remembered
            // value.
            if (_isLoadingLastSelectedTab || !this.IsLoaded)
            {
                return;
            }
            // Nothing is stored for an entry that has never been saved.
            if (!WasSaved)
            {
                return;
            }
            if (Entry == null || EntryEditorTabs == null) return;
            if (EntryEditorTabs.SelectedItem == null) return;
            // Tabs 0 and 1 are the fixed InternalDataTab and ReferencesTab and are stored by
            // element name. A plugin tab is stored by the full type name of its editor at
            // _customEditors[index - 2]. Example: SelectedIndex 3 stores the type name of
            // _customEditors[1].
            if (EntryEditorTabs.SelectedIndex <= 1)
            {
                UIPersistence.SaveLastSelectedTab(Entry.InternalID, ((TabItem)EntryEditorTabs.SelectedItem).Name);
            }
            else
            {
                if (_customEditors == null) return;
                // The count check keeps the index inside the list when a tab has no matching
                // editor.
                if (_customEditors.Count > EntryEditorTabs.SelectedIndex - 2)
                {
                    UIPersistence.SaveLastSelectedTab(Entry.InternalID, _customEditors[EntryEditorTabs.SelectedIndex - 2].GetType().FullName);
                }
            }
        }

        /// <summary>
        /// Updates title leetr...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Title_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The title shows ObjectTitle, and the title box updates its source on every
            // keystroke, so the title bar follows the typing.
            SetTitle();
        }

        /// <summary>
        /// Both commands take a PR3Document as their parameter. A parameter of any other type
        /// reaches the attachment helpers as null.
        /// </summary>
        public static readonly RoutedCommand DocumentSaveCommand = new RoutedCommand();
        public static readonly RoutedCommand DocumentOpenCommand = new RoutedCommand();

        /// <summary>
        /// Can execute document open/save
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteDocumentSaveOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            // Open and save are always enabled. Marking the query handled keeps other bindings
            // further up from changing the answer.
            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// Executes document save...
        /// </summary>
        private void ExecuteDocumentSave(object sender, ExecutedRoutedEventArgs e)
        {
            // The same method is bound to PreviewExecuted and Executed. Handling the preview pass
            // means the Executed pass is not raised, so the save runs once.
            e.Handled = true;
            AttachmentHelpers.SaveAttachment(this, e.Parameter as PR3Document);
        }

        /// <summary>
        /// Executes document open...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteDocumentOpen(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            AttachmentHelpers.OpenAttachment(this, e.Parameter as PR3Document);
        }
        #endregion

        /// <summary>
        /// Handles the reference list item changed event
        /// instantiates details if exist and exact match only from index 
        /// </summary>
        /// <param name="value">Event arguments that contains the value of the reference that changed</param>
        private void ReferenceListItemChanged(object value)
        {
            // Values that are not a PR3Reference are ignored.
            PR3Reference reference = value as PR3Reference;
            if (reference != null)
            {
                // The cache is updated with this one reference before the merge, so the merge into
                // the entry sees it. The reference's method is updated last, after its details
                // have been merged.
                ReferenceDataCache.Current.UpdateReferencesTemporary(new [] { reference });
                ReferenceDataCache.Current.MergeDetailsForExplicitNumberReferences(_model.Entry);
                reference.UpdateReferenceMethod();
            }
        }

        #region related submission handler

        /// <summary>
        /// Opens the owner submission...
        /// </summary>
        private void OpenContainingSubmission()
        {
            // An entry without a submission ID does nothing.
            if (!String.IsNullOrWhiteSpace(_model.Entry.SubmissionID))
            {
                PR3Submission submission = null;
                // The reader is disposed before any window opens.
                using (SubmissionReader reader = new SubmissionReader(DataRepository.Current))
                {
                        submission = reader.GetSubmissionById(_model.Entry.SubmissionID);
                }
                // When the repository has no such submission, an already open window for that
                // submission ID is brought to the front instead.
                if (submission != null)
                {
                    SubmissionEditor editor = EditorWindowManager.OpenSubmissionWindow(this, submission, false, false);
                    // Selecting a declaration is skipped when no editor window came back or the
                    // entry has no declaration ID.
                    if (editor == null || String.IsNullOrWhiteSpace(_model.Entry.DeclarationID))
                        return;
                    editor.SelectDeclarationIfExists(_model.Entry.DeclarationID);
                }
                else
                    EditorWindowManager.FocusWindow(_model.Entry.SubmissionID);
            }
        }

        /// <summary>
        /// Handles click event on button to open submission owning entry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenSubmissionButton_Click(object sender, RoutedEventArgs e)
        {
            OpenContainingSubmission();
        }

        #endregion

        #region contributor control binding handlers

        /// <summary>
        /// On control load. This grabs the entry contributor and
        /// binds the to the text value of the ControlChanged box. Enum's don't work when the list of enums
        /// has duplicate values. The item source is a pre-populated collection of strings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContributorLookupBox_Loaded(object sender, RoutedEventArgs e)
        {
            LookupComboBox combo = sender as LookupComboBox;
            if(combo == null || _model == null)
                return;
            // The original contributor object is kept so that text matching its organization
            // restores that same object, not a new one parsed from the text.
            _loadedContributor = _model.Entry.Contributor;
            // The combo shows only the organization text. An entry without a contributor shows an
            // empty box.
            combo.Text = _model.Entry != null && _model.Entry.Contributor != null ? _model.Entry.Contributor.Organization : String.Empty;
        }

        /// <summary>
        /// Sets the contributor, when the combo selection changes, gets the converted
        /// team/org relationship (if it exist) and sets the entry field (with state update since we are
        /// not using a bound value (see occrnd/osr))
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContributorLookupBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LookupComboBox combo = sender as LookupComboBox;
            if (combo == null || _model == null || _model.Entry == null)
                return;
            // Example: the loaded organization is "Org A". Typing "Org AB" sets a contributor
            // parsed by FromString, and deleting the B again puts back the original object with
            // everything else it carried.
            if(_loadedContributor != null && _loadedContributor.Organization == combo.Text)
            {
                _model.Entry.Contributor = _loadedContributor;
                return;
            }
            _model.Entry.Contributor = PR3Contributor.FromString(combo.Text);
        }

        /// <summary>
        /// Same as OnControlcombo Item Change. Handles contributor lost focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContributorLookupBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Uses the same matching as the selection handler, so typed text and picked items lead
            // to the same contributor.
            LookupComboBox combo = sender as LookupComboBox;
            if (combo == null || _model == null || _model.Entry == null)
                return;
            if (_loadedContributor != null && _loadedContributor.Organization == combo.Text)
            {
                _model.Entry.Contributor = _loadedContributor;
                return;
            }
            _model.Entry.Contributor = PR3Contributor.FromString(combo.Text);
        }

        #endregion

        /// <summary>
        /// Used for F1 and for the help button when the plugin gives no entry editor topic.
        /// </summary>
        private const string DEFAULT_HELP_TOPIC = "EntryEditorGeneral";

        /// <summary>
        /// Shows help window...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The topic is looked up by the article info ID. With no plugin or no help service,
            // helpId stays null.
            HelpIdentifier? helpId = null;
            PluginManager pmanager = PluginManager.Current;
            if (pmanager.IsPluginAvailable(_model.Entry.DataTemplateCode))
            {
                DataTemplatePluginBase plugin = pmanager.GetPlugin(_model.Entry.DataTemplateCode);
                if (plugin.HelpService != null)
                    helpId = plugin.HelpService.GetEntryEditorHelpTopic(_model.EntryArticleInfo.ID);
            }

            if (helpId.HasValue)
            {
                HelpViewer.Open(this, helpId.Value.TemplateCode, helpId.Value.TopicID, helpId.Value.Anchor);
            }
            else
            {
                // Falls back to the general topic with no template code.
                HelpViewer.Open(this, null, DEFAULT_HELP_TOPIC);
            }
        }

        #region entry history and reference commands...

        public static readonly RoutedCommand EntryHistoryCommand = new RoutedCommand();
        public static readonly RoutedCommand EntryReferencesCommand = new RoutedCommand();
        /// <summary>
        /// Each field holds at most one window. Running the command again closes the previous
        /// window and opens a fresh one.
        /// </summary>
        private EntryHistory _historyWindow;
        private ReferencesToEntry _referencesWindow;

        /// <summary>
        /// Can execute entry history
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteEntryHistory(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled. Handling the query keeps it from reaching other bindings.
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Can execute entry references
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteEntryReferences(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Executes entry history...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteEntryHistory(object sender, ExecutedRoutedEventArgs e)
        {
            // The previous history window is closed, so only one stays open per editor. A new
            // window is built each time, so it shows the entry as it is now.
            if (_historyWindow != null)
            {
                _historyWindow.SafeClose();
            }
            _historyWindow = new EntryHistory(_model.Entry, _model.Entry.ObjectTitle);
            _historyWindow.ShowWindow();
            e.Handled = true;
        }

        private void ExecuteEntryReferences(object sender, ExecutedRoutedEventArgs e)
        {
            if (_referencesWindow != null)
            {
                _referencesWindow.SafeClose();
            }
            // Same handling as the history window: any earlier references window is closed and a
            // new one is built for the current entry and title.
            _referencesWindow = new ReferencesToEntry(_model.Entry, _model.Entry.ObjectTitle);
            _referencesWindow.ShowWindow();
            e.Handled = true;
        }
        #endregion

        #region report command...

        /// <summary>
        /// Opens report...
        /// </summary>
        private ReportWindow _reportWindow;

        /// <summary>
        /// Fired on click report
        /// validates and then heads to report...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            // Any open report is closed first, so the next report is built from the current entry.
            DropReportWindowIfExist();
            // DoReport is passed to WaitForDataBindingUpdate together with the report button
            // instead of being called directly, so HasChanges is checked only after that helper
            // has run.
            this.WaitForDataBindingUpdate(ReportButton, new Action(DoReport));
        }

        /// <summary>
        /// Clears the existing report window to get a brand new view, if it exists...
        /// </summary>
        private void DropReportWindowIfExist()
        {
            if (_reportWindow != null)
            {
                _reportWindow.SafeClose();
                _reportWindow = null;
            }
        }
        
        /// <summary>
        /// Commits any pending changes...
        /// </summary>
        private void DoReport()
        {
            // The report is always built from a saved entry. With unsaved changes, OK starts a
            // save and the report opens in the callback passed to the save worker. Cancel opens
            // nothing.
            if (_model.HasChanges())
            {
                if (Xceed.Wpf.Toolkit.MessageBox.Show(FormLabels.EntryReportSaveChanges, FormLabels.SaveChanges,
                    MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxStyleHelper.OkToSave()) ==
                    MessageBoxResult.OK)
                {
                    SaveWorker.StartBackgroundWorker(null, delegate(BackgroundWorkerWindowCover cover, object o) { OpenReport();});
                }
            }
            else
            {
                OpenReport();
            }
        }

        /// <summary>
        /// Shows the report
        /// </summary>
        private void OpenReport()
        {
            // The report config is created from a one-entry array holding the current entry.
            ReportConfig config = ReportBuilder.CreateEntryDetailsReport(new PR3Entry[] { _model.Entry });
            _reportWindow = new ReportWindow(config);
            _reportWindow.ShowWindow();
            // Closed is subscribed so the field is cleared when the user closes the report.
            _reportWindow.Closed += ReportWindow_Closed;
        }

        /// <summary>
        /// Handles the close of the report window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReportWindow_Closed(object sender, EventArgs e)
        {
            // The sender check keeps a Closed event from an older window from clearing the
            // reference to a newer one.
            if (_reportWindow != sender as ReportWindow) return;
            _reportWindow.Closed -= ReportWindow_Closed;
            _reportWindow = null;
        }

        #endregion
             
        #region transfer export command

        /// <summary>
        /// Fired when transfer export button pushed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TransferPackageExport_Click(object sender, RoutedEventArgs e)
        {
            // Follows the same pattern as the report: DoTransferExport runs through
            // WaitForDataBindingUpdate with the export button.
            this.WaitForDataBindingUpdate(TransferPackageExportButton, new Action(DoTransferExport));
        }

        /// <summary>
        /// Prompts OK to save if able...
        /// </summary>
        private void DoTransferExport()
        {
            // Works like DoReport. Unsaved changes must first be saved, after OK, and Cancel
            // exports nothing.
            if (_model.HasChanges())
            {
                if (Xceed.Wpf.Toolkit.MessageBox.Show(FormLabels.EntryTransferSaveChanges, FormLabels.SaveChanges,
                    MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxStyleHelper.OkToSave()) ==
                    MessageBoxResult.OK)
                {
                    SaveWorker.StartBackgroundWorker(null, delegate(BackgroundWorkerWindowCover cover, object o) { OpenTransferExport(); });
                }
            }
            else
            {
                OpenTransferExport();
            }
        }

        /// <summary>
        /// Shows transfer export wizard...
        /// </summary>
        private void OpenTransferExport()
        {
            // The wizard receives a one-entry array.
            ExportTransferPackageWizard.Open(new [] { _model.Entry });
        }

        #endregion

        #region entry save and saveandclose command...

        /// <summary>
        /// Set by every path that starts a save and cleared in the save callbacks, in
        /// SaveWorker_WorkComplete and in SaveWorker_Error. While it is true, the save commands are disabled.
        /// </summary>
        private bool IsSaving { get; set; }

        /// <summary>
        /// SaveEntryCommand and SaveAndCloseCommand share CanExecuteSaveEntryCommand, so they are
        /// enabled and disabled together.
        /// </summary>
        public static RoutedCommand SaveEntryCommand = new RoutedCommand();
        public static readonly RoutedCommand SaveAndCloseCommand = new RoutedCommand();

        /// <summary>
        /// Only executes if the model exists, readwrite is true and the save worker exists
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteSaveEntryCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Saving needs all of the following: no save in progress, a model that reports
            // ReadWrite, and a save cover that exists and is idle. This also blocks a second save
            // while one is running.
            e.CanExecute = ((!IsSaving) && (_model != null) && (_model.ReadWrite) && (SaveWorker != null) &&
                            (!SaveWorker.IsWorking));
            e.Handled = true;
        }

        /// <summary>
        /// Handles save - updates the ui on completion
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ExecuteSaveEntryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The focused element is captured before the save starts, so its bindings can be
            // refreshed with WaitForDataBindingUpdateAsync once the save callback runs.
            FrameworkElement focusedElement =
                FocusManager.GetFocusedElement(FocusManager.GetFocusScope(this)) as FrameworkElement;
            IsSaving = true;
            // IsEditingComplete false marks a save that keeps the window open.
            // SaveWorker_WorkComplete then shows the saved message, stores session data and
            // refreshes the title.
            _model.IsEditingComplete = false;
            SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(
                SaveButton,
                null,
                (worker, result) =>
                    {
                        IsSaving = false;
                        if (focusedElement != null)
                        {
                            this.WaitForDataBindingUpdateAsync(focusedElement);
                        }
                    });
            e.Handled = true;
        }

        /// <summary>
        /// Determines if any changes pending, if they are saves banding working on last child to fire
        /// this (main window)
        /// </summary>
        public void SavePendingChangesOnMainWindowClosing()
        {
            // With no changes, nothing is saved and no prompt appears. Otherwise the save runs
            // without asking, and IsEditingComplete false keeps the after-save UI updates.
            if (_model.HasChanges())
            {
                _model.IsEditingComplete = false;
                SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(
                    SaveButton,
                    null,
                    null);
            }
        }

        /// <summary>
        /// Saves arbitrary session data mediated by various child element saved events 
        /// </summary>
        private void SaveSessionData()
        {
            // Custom editors that implement IEditorControl<PR3Entry> are told about the saved
            // entry. Other controls in the list are skipped.
            foreach (IEditorControl<PR3Entry> editor in _customEditors.OfType<IEditorControl<PR3Entry>>())
            {
                editor.OnDataSaved(_model.Entry);
            }

            // The reporting period bounds are stored in session data under fixed keys only when
            // they are set, so a null value never overwrites a stored one.
            if(_model.Entry.ReportingPeriodStart != null)
            {
                SessionDataManager.SetValue("EntryReportingPeriodStart", _model.Entry.ReportingPeriodStart);
            }
            if(_model.Entry.ReportingPeriodEnd != null)
            {
                SessionDataManager.SetValue("EntryReportingPeriodEnd", _model.Entry.ReportingPeriodEnd);
            }
        }

        /// <summary>
        /// Performs the save...
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private object SaveWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            // The unit of work receives the current search manager before the save and is disposed
            // whether SaveEntry returns or throws. The worker result is always null.
            using (UnitOfWork uow = new UnitOfWork(DataRepository.Current))
            {
                uow.InjectSearchManager(SearchManager.Current);
                uow.SaveEntry(_model.Entry);
            }
            return null;
        }

        /// <summary>
        /// Save complete event. Updates ui.
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="result"></param>
        private void SaveWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            // Other windows are told about the save first, with the opener name and whether the
            // editor is about to close.
            EditorWindowManager.TriggerEntryUpdated2(_model.OpenerName, _model.IsEditingComplete, new[] {_model.Entry});
            // Resetting the baseline makes HasChanges false, so a close that follows does not ask
            // about these changes again.
            _model.RememberSavedValue();

            // These UI updates are skipped when the save was started to close the window.
            if (!_model.IsEditingComplete)
            {
                StatusBarMessage = FormLabels.EntrySaved;
                SaveSessionData();
                SetTitle();
            }
            IsSaving = false;
            // Once this is true, tab choices are stored and closing no longer asks about an empty
            // entry.
            WasSaved = true;
        }
        
        /// <summary>
        /// Handles save error. Updates UI.
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="ex"></param>
        private void SaveWorker_Error(BackgroundWorkerWindowCover worker, Exception ex)
        {
            // Only the exception message is shown, under the editor label.
            Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, FormLabels.EntryEditor, MessageBoxButton.OK, MessageBoxImage.Error);
            IsSaving = false;
        }

        /// <summary>
        /// Saves and closes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteSaveAndCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IsSaving = true;
            // IsEditingComplete true makes SaveWorker_WorkComplete skip the status message,
            // session data and title refresh. The callback then closes the window.
            _model.IsEditingComplete = true;
            SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(
                SaveButton,
                null,
                (worker, result) =>
                {
                    IsSaving = false;
                    this.SafeClose();
                });
            e.Handled = true;
        }

        #endregion

        #region revert entry commands...

        /// <summary>
        /// Only executes if the entry exists and its status is not read only
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteSetReadyForSRACommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled while the entry exists and its status is not read-only.
            e.CanExecute = (_model != null) && (_model.Entry != null) &&
                           (!_model.Entry.Status.IsReadOnly());
            e.Handled = true;
        }

        /// <summary>
        /// Handles SetReadyForSRACommand
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteSetReadyForSRACommand(object sender, ExecutedRoutedEventArgs e)
        {
            // A status change is saved right away through SetStatus.
            SetStatus(sender, PR3EntryStatus.ReadyForSRA);
            e.Handled = true;
        }

        public static RoutedCommand SetReadyForSRACommand = new RoutedCommand();

        /// <summary>
        /// Only executes if the entry exists and is in SRA review
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteSetRevisionRequiredCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while the entry is in SRA review.
            e.CanExecute = (_model != null) && (_model.Entry != null) &&
                           (_model.Entry.Status.IsSRAReview());
            e.Handled = true;
        }

        /// <summary>
        /// Handles SetRevisionRequiredCommand
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteSetRevisionRequiredCommand(object sender, ExecutedRoutedEventArgs e)
        {
            SetStatus(sender, PR3EntryStatus.RevisionRequired);
            e.Handled = true;
        }

        public static RoutedCommand SetRevisionRequiredCommand = new RoutedCommand();

        /// <summary>
        /// Takes the target status as its command parameter, unlike the two fixed-status commands.
        /// </summary>
        public static RoutedCommand SetStatusCommand = new RoutedCommand();

        /// <summary>
        /// Can Set Entry to SRA Review or Revision Required status.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteSetStatusCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // A boxed status unboxes here. Any other parameter, or none, gives null and disables
            // the command.
            PR3EntryStatus? status = e.Parameter as PR3EntryStatus?;
            e.CanExecute = status != null;
            e.Handled = true;
        }

        /// <summary>
        /// Handles set status command - this changes status...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteSetStatusCommand(object sender, ExecutedRoutedEventArgs e)
        {
            PR3EntryStatus? status = e.Parameter as PR3EntryStatus?;
            // Without a status parameter the event is left unhandled and nothing changes.
            if (status == null)
            {
                return;
            }
            SetStatus(sender, status.Value);
            e.Handled = true;
        }

        /// <summary>
        /// Sets status generically...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="status"></param>
        private void SetStatus(object sender, PR3EntryStatus status)
        {
            // The status is set on the model and the entry is saved at once. IsSaving keeps the
            // save commands disabled until the callback clears it.
            IsSaving = true;
            _model.SetEntryStatus(status);
            SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(
                SaveButton,
                null,
                (worker, result) =>
                {
                    IsSaving = false;
                });
        }

        #endregion

        #region validation command...

        private ValidationResultsWindow _validationWindow;

        /// <summary>
        /// Public entry point for validation. ExecuteValidateEntryCommand also goes through it.
        /// </summary>
        public void TriggerValidation()
        {
            // The worker starts only inside the callback given to WaitForDataBindingUpdateAsync,
            // after that helper has run for the validate button.
            this.WaitForDataBindingUpdateAsync(ValidateButton, new Action(() =>
            {
                ValidateWorker.StartBackgroundWorker(null, null);
            }));
        }
        public static RoutedCommand ValidateEntryCommand = new RoutedCommand();
        public static RoutedCommand ClearValidationCommand = new RoutedCommand();

        /// <summary>
        /// Can execute clear validation if validation results exist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteClearValidationCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only after ValidateWorker_WorkComplete has stored results on this window.
            // Clearing them sets them back to null, which disables the command again.
            e.CanExecute = PR3ValidationUI.GetLastValidationResults(this) != null;
            e.Handled = true;
        }

        /// <summary>
        /// Executes clear validation command...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteClearValidationCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The results window is closed and the in-window results are reset to null.
            if (_validationWindow != null)
            {
                _validationWindow.SafeClose();
                _validationWindow = null;
            }
            PR3ValidationUI.UpdateInWindowValidationResults(this, null);
            e.Handled = true;
        }

        /// <summary>
        /// Brings up and focuses the field of a validation result's path (called by the results grid).
        /// </summary>
        public void GoToFieldForValidationPath(string path)
        {
            new ControlFocusHelper(this, Dispatcher).FindAdorner(path);
        }

        /// <summary>
        /// Shows the given validation results on this window's fields.
        /// </summary>
        public void UpdateInWindowValidationResults(IEnumerable<PR3ValidationResult> results)
        {
            PR3ValidationUI.UpdateInWindowValidationResults(this, results);
        }

        /// <summary>
        /// Runs the validation
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private object ValidateWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            // The result set is returned from inside the using block, so the manager is disposed
            // after ValidateEntry returns.
            using (ValidationManager manager = new ValidationManager(DataRepository.Current))
            {
                return manager.ValidateEntry(_model.Entry);
            }
        }

        /// <summary>
        /// Fired when validation is complete...
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="r"></param>
        private void ValidateWorker_WorkComplete(BackgroundWorkerWindowCover worker, object r)
        {
            ValidationResultSet results = r as ValidationResultSet;
            // A result that is not a ValidationResultSet is ignored, and the window and in-window
            // results stay as they were.
            if (results == null) return;
            // A results window that is no longer visible is dropped and a new one is shown. A
            // visible window is reset with the new results and activated.
            if (_validationWindow != null && !_validationWindow.IsVisible)
            {
                _validationWindow = null;
            }
            if (_validationWindow == null)
            {
                _validationWindow = new ValidationResultsWindow(_model.Entry.ToString(), results, null, null, this);
                _validationWindow.ShowWindow();
            }
            else
            {
                _validationWindow.ResetValidation(_model.Entry.ToString(), results, null, null);
                _validationWindow.Activate();
            }
            // The results are also stored on this window, which enables ClearValidationCommand.
            PR3ValidationUI.UpdateInWindowValidationResults(this, results);
        }

        /// <summary>
        /// Can execute validate entry...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteValidateEntryCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Validation is always allowed, including in read-only mode.
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Validates current entry...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteValidateEntryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            TriggerValidation();
            e.Handled = true;
        }
        #endregion

        #region entry type selection changes...

        /// <summary>
        /// Set to true just before the code itself changes the entry type or the combo selection.
        /// The next SelectionChanged then skips every prompt and only resets the flag.
        /// </summary>
        private bool _entryTypeSelectionChangeHandled;

        /// <summary>
        /// Handles selection changed event for entry type combo box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EntryType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the model has no entry, selection changes are ignored and the flag is left as
            // it is.
            if (_model == null || _model.Entry == null) return;
            if (!_entryTypeSelectionChangeHandled)
            {
                // With no removed item there was no previous selection, so no prompt appears, but
                // the final report and status notifications still run.
                if (e.RemovedItems.Count > 0)
                {
                    MessageBoxResult? result= null;
                    // A warning appears when the entry type is now NoChange and a previous entry
                    // exists, or when it is Update but no previous entry ID is set. Other changes
                    // go through without a prompt.
                    if (_model.Entry.EntryType == PR3EntryType.NoChange && !String.IsNullOrWhiteSpace(_model.Entry.PreviousEntryID) && _model.Entry.PreviousEntry != null)
                    {
                        result = Xceed.Wpf.Toolkit.MessageBox.Show(this, FormLabels.EntryNoChangeRevertWarning, FormLabels.EntryEditor,
                                                                   MessageBoxButton.OKCancel, MessageBoxImage.Warning,
                                                                   MessageBoxResult.OK,
                                                                   MessageBoxStyleHelper.OkToChange());
                    }
                    else if (_model.Entry.EntryType == PR3EntryType.Update && String.IsNullOrWhiteSpace(_model.Entry.PreviousEntryID))
                    {
                        result = Xceed.Wpf.Toolkit.MessageBox.Show(this, FormLabels.EntryUpdateTypeWarning, FormLabels.EntryEditor,
                                                                   MessageBoxButton.OKCancel, MessageBoxImage.Warning,
                                                                   MessageBoxResult.OK,
                                                                   MessageBoxStyleHelper.OkToChange());
                    }
                    // On Cancel the old item is put back, and the flag makes the SelectionChanged
                    // this causes silent. Example: Update to NoChange, then Cancel. SelectedItem
                    // returns to Update, and the nested call skips the block and sets the flag
                    // back to false.
                    if (result != null && result.Value == MessageBoxResult.Cancel)
                    {
                        EnumComboBox combo = (EnumComboBox) sender;
                        _entryTypeSelectionChangeHandled = true;
                        combo.SelectedItem = e.RemovedItems[0];
                        return;// return since we are handling quietly and don't want to iterate 
                    }
                    // Accepting NoChange starts the revert and returns. The revert's completion or
                    // error handler raises the final report and status notifications instead.
                    if (_model.Entry.EntryType == PR3EntryType.NoChange)
                    {
                        RevertToNoChange();
                        return;
                    }
                }
                // The model notifications for the final report flag and the status run after every
                // accepted change except a switch to NoChange.
                _model.FinalReportChanged();
                _model.StatusChanged();
            }
            _entryTypeSelectionChangeHandled=false;
        }

        /// <summary>
        /// When user confirms to revert to no change set entry changes and start worker
        /// </summary>
        public void RevertToNoChange()
        {
            // FinalReport is cleared before the type is set. The flag keeps the resulting
            // SelectionChanged from prompting again.
            _model.Entry.FinalReport = false;
            _entryTypeSelectionChangeHandled = true;
            _model.Entry.EntryType = PR3EntryType.NoChange;
            _entryTypeSelectionChangeHandled = true;
            // In read-only mode only the in-memory fields change. Otherwise the revert worker
            // fetches the previous entry, and its callback then starts a save.
            if (_model.ReadOnlyMode) return;
            NoChangeRevertWorker.StartBackgroundWorker(null, (worker, result) => SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(SaveButton, null, null));
        }

        /// <summary>
        /// When user confirms to allow update entry, clear the entry change
        /// </summary>
        public void ResetToUpdate()
        {
            // The flag is set around the assignment and cleared right after. The entry is then
            // saved unless the window is read-only.
            _entryTypeSelectionChangeHandled = true;
            _model.Entry.EntryType = PR3EntryType.Update;
            _entryTypeSelectionChangeHandled = false;
            if (_model.ReadOnlyMode) return;
            SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(
                SaveButton,
                null,
                null);
        }

        /// <summary>
        /// Background worker that reverts information into entry for nochange considerations
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private object NoChangeRevertWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            // An in-memory previous entry is used first; otherwise the entry is read by
            // PreviousEntryID. With neither, null is returned, and the completion handler reports
            // this as not available.
            if (_model != null && _model.Entry != null && _model.Entry.PreviousEntry != null)
            {
                return _model.Entry.PreviousEntry;
            }
            if (_model != null && _model.Entry != null && !string.IsNullOrWhiteSpace(_model.Entry.PreviousEntryID))
            {
                using (EntryReader reader = new EntryReader(DataRepository.Current))
                    return reader.GetEntryById(_model.Entry.PreviousEntryID);
            }
            return null;
        }



        /// <summary>
        /// Handles the error event, reverting to an ok state
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="ex"></param>
        private void NoChangeRevertWorker_OnError(BackgroundWorkerWindowCover worker, Exception ex)
        {
            // The error shows the exception message. The entry falls back to Update and the
            // bindings are refreshed so the combo shows that type.
            Xceed.Wpf.Toolkit.MessageBox.Show(this, 
                string.Format(FormLabels.ErrorRevertingEntry, ex.Message), 
                FormLabels.EntryEditor, MessageBoxButton.OK, MessageBoxImage.Error);
            if (_model != null && _model.Entry != null)
            {
                _model.Entry.EntryType = PR3EntryType.Update;
            }
            if(_model != null)
            {
                _model.RefreshBinding();
            }
            _model.FinalReportChanged();
            _model.StatusChanged();
            // Clearing the flag ends the silent mode that RevertToNoChange started.
            _entryTypeSelectionChangeHandled = false;
        }

        /// <summary>
        /// Handles completion - either updates with change or triggers error condition
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="result"></param>
        private void NoChangeRevertWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            // Any PR3Entry result counts as found. The revert itself then works on the current
            // entry through DataObjectInitializer.
            if (result is PR3Entry)
            {
                DataObjectInitializer.RevertUpdateEntryToNoChange(_model.Entry);
                if (_model != null)
                {
                    _model.RefreshBinding();
                }
            }
            else
            {
                // A null result tells the user that the previous entry is not available and puts
                // the type back to Update.
                Xceed.Wpf.Toolkit.MessageBox.Show(this, FormLabels.PreviousEntryNotAvailable, FormLabels.EntryEditor,
                                                  MessageBoxButton.OK, MessageBoxImage.Information);
                if (_model != null && _model.Entry != null)
                {
                    _model.Entry.EntryType = PR3EntryType.Update;
                }
                if (_model != null)
                {
                    _model.RefreshBinding();
                }
            }

            // Both outcomes end with the notifications that EntryType_SelectionChanged skipped,
            // and then clear the silent flag.
            _model.FinalReportChanged();
            _model.StatusChanged();
            _entryTypeSelectionChangeHandled = false;
        }

        #endregion

        /// <summary>
        /// Close button...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through OnClosing, so unsaved changes still bring up a prompt.
            this.SafeClose();
        }

        /// <summary>
        /// Intercept close event...
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // The main window has already asked about pending changes.
            if (EditorWindowManager.IsApplicationClosing) return;
            // With changes, Yes cancels this close, saves with IsEditingComplete true and closes
            // again from the save callback. No closes without saving, and Cancel keeps the window
            // open.
            if (_model.HasChanges())
            {
                MessageBoxResult result = PromptToSaveUnsavedChanges();
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // The close is cancelled because the save finishes later. The callback
                        // closes the window when the save is done.
                        e.Cancel = true;
                        _model.IsEditingComplete = true;
                        SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(SaveButton, null,
                                                                               (worker, r) =>
                                                                               {
                                                                                   IsSaving = false;
                                                                                   this.SafeClose();
                                                                               });
                        break;
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                }
            }
            else if (!_model.ReadOnlyMode && !WasSaved)
            {
                // A writable entry that was never saved is offered a save even without changes,
                // with the same Yes, No and Cancel handling. Read-only windows and saved,
                // unchanged entries close without a prompt.
                MessageBoxResult result = PromptToSaveEmptyEntry();
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        e.Cancel = true;
                        _model.IsEditingComplete = true;
                        SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(SaveButton, null,
                                                                               (worker, r) =>
                                                                               {
                                                                                   IsSaving = false;
                                                                                   this.SafeClose();
                                                                               });
                        break;
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Prompts to save...
        /// </summary>
        /// <returns></returns>
        private MessageBoxResult PromptToSaveUnsavedChanges()
        {
            // Yes is the default button.
            return Xceed.Wpf.Toolkit.MessageBox.Show(this, FormLabels.SaveEntryChangesMessage,
                                                     FormLabels.EntryEditor,
                                                     MessageBoxButton.YesNoCancel, MessageBoxImage.Warning,
                                                     MessageBoxResult.Yes, MessageBoxStyleHelper.YesNoToSaveDontSave());
        }

        /// <summary>
        /// Prompts to save empty entry
        /// </summary>
        /// <returns></returns>
        private MessageBoxResult PromptToSaveEmptyEntry()
        {
            return Xceed.Wpf.Toolkit.MessageBox.Show(this, FormLabels.SaveEmptyEntryMessage,
                                                     FormLabels.EntryEditor,
                                                     MessageBoxButton.YesNoCancel, MessageBoxImage.Warning,
                                                     MessageBoxResult.Yes, MessageBoxStyleHelper.YesNoToSaveDontSave());
        }

        /// <summary>
        /// Fired on close...
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // A null model means the cleanup has already run, so a repeated call returns here.
            if (_model == null)
            {
                return;
            }
            // Child windows opened from this editor close with it.
            if (_validationWindow != null)
            {
                _validationWindow.SafeClose();
            }
            if (_historyWindow != null)
            {
                _historyWindow.SafeClose();
            }
            if (_referencesWindow != null)
            {
                _referencesWindow.SafeClose();
            }
            if (_reportWindow != null)
            {
                _reportWindow.SafeClose();
            }
            // The model is disposed after the child windows are closed, and the validation
            // triggers registered on this window are cleared.
            _model.Dispose();
            PR3ValidationUI.GetContainedValidationTriggers(this).Clear();
            
            _model = null;
            // Clearing DataContext detaches the remaining bindings from the disposed model.
            DataContext = null;

        }

        #region tab editor handling...

        /// <summary>
        /// Gets the editors/tab items for the entry editor... 
        /// </summary>
        private List<Control> _customEditors = new List<Control>();
        /// <summary>
        /// The contributor the entry had when the lookup box loaded. The contributor handlers
        /// restore it when the text matches its organization.
        /// </summary>
        private Data.Common.DataTypes.PR3Contributor _loadedContributor;
        /// <summary>
        /// _lastSelectedTabLoaded stops LoadLastSelectedTab from searching again after a search
        /// found no match. While _isLoadingLastSelectedTab is true, PersistEntryLastSelectedTab
        /// stores nothing.
        /// </summary>
        private bool _isLoadingLastSelectedTab, _lastSelectedTabLoaded;

        /// <summary>
        /// Sets custom tab editors...
        /// </summary>
        private void SetTabEditors()
        {
            // Earlier plugin tabs and their editor list are cleared first, so assigning a new
            // entry does not add the tabs twice.
            RemoveCurrentDynamicTabs();
            _customEditors.Clear();
            if (_plugin != null)
            {
                // The plugin chooses tabs by the entry's article and by whether the entry is in a
                // submission. A null array means no extra tabs.
                TabItem[] editorTabs = _plugin.InterfaceComponentFactory.EditorsForEntryArticle(_model.Entry.APArticle, _model.IsInSubmission);
                if (editorTabs != null)
                {
                    foreach (TabItem tabItem in editorTabs)
                    {
                        // A tab already wrapped in a ScrollViewer contributes its inner control. A
                        // bare control is taken out of its tab and wrapped in a ScrollViewer with
                        // automatic vertical scrolling. Content is set to null first because a WPF
                        // element can have only one logical parent.
                        if (tabItem.Content is ScrollViewer)
                        {
                            Control customControl = ((ScrollViewer)tabItem.Content).Content as Control;
                            if (customControl != null) _customEditors.Add(customControl);
                        }
                        else
                        {
                            Control customControl = tabItem.Content as Control;
                            if (customControl != null)
                            {
                                _customEditors.Add(customControl);
                                tabItem.Content = null;
                                tabItem.Content = new ScrollViewer
                                    { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = customControl };
                            }
                        }
                        // Each tab binds to the model like the fixed tabs and is added after index
                        // 1. Editor k in the list sits at tab index k + 2 as long as every tab
                        // yielded a control.
                        tabItem.DataContext = _model;
                        EntryEditorTabs.Items.Add(tabItem);
                    }
                }
            }
            // The enabled state is applied to the new editors first, and then the remembered tab
            // is restored.
            SetEnabled();
            LoadLastSelectedTab();
        }

        /// <summary>
        /// Removes all current dynamic tabs - identified by index 2 and up (idx 0 and 1 are fixed)
        /// </summary>
        private void RemoveCurrentDynamicTabs()
        {
            // Items 0 and 1 are the fixed tabs from the XAML. Everything after them came from the
            // plugin.
            while (EntryEditorTabs.Items.Count > 2)
            {
                EntryEditorTabs.Items.RemoveAt(2);
            }
        }

        /// <summary>
        /// Sets enabled based on read write
        /// </summary>
        private void SetEnabled()
        {
            foreach (Control customEditor in _customEditors)
            {
                // ControlsEnabled is the single switch. When it is false, plugin editors are
                // disabled and the two list editors become read-only.
                customEditor.IsEnabled = _model.ControlsEnabled;
            }
            DocumentsListEditor.IsReadOnly = !_model.ControlsEnabled;
            ReferencesListEditor.IsReadOnly = !_model.ControlsEnabled;
        }

        /// <summary>
        /// Sets the last selected tab if available
        /// </summary>
        private void LoadLastSelectedTab()
        {
            if (_lastSelectedTabLoaded)
                return;
            if (Entry != null && EntryEditorTabs != null)
            {
                // The stored value is an element name for the fixed tabs and an editor's full type
                // name for plugin tabs, matching what PersistEntryLastSelectedTab writes.
                string lastTab = UIPersistence.GetLastSelectedTab(Entry.InternalID);
                for (int i = 0; i < EntryEditorTabs.Items.Count; i++)
                {
                    TabItem item = (TabItem) EntryEditorTabs.Items[i];
                    if (i <= 1)
                    {
                        if (item.Name == lastTab)
                        {
                            // Selecting the item raises SelectionChanged, which may store the same
                            // value again.
                            item.IsSelected = true;
                            return;
                        }
                    }
                    else
                    {
                        if (_customEditors != null && 
                            _customEditors.Count > i - 2 &&
                            _customEditors[i - 2].GetType().FullName == lastTab)
                        {
                            item.IsSelected = true;
                            return;
                        }
                    }
                }

                // Reached only when no tab matched. Later calls then return at once.
                _lastSelectedTabLoaded = true;
            }
        }

        #endregion

    }
}
