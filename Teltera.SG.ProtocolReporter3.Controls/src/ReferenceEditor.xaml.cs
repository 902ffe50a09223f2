/*
 * Edits a reference from one entry to another and lets the user pick the target entry. On load it
 * reads the parent entry and its plugin, disables the parent window, and starts a background load
 * of entry headers. That load splits the headers into all, correctable and updateable lists. When
 * it finishes, the control rebinds the popup grid, sets the two radio buttons from the current
 * reference and re-enables the window. The reference type picks which list the grid shows, and
 * search results and ParentSelectionIDs narrow it further. Switching radio modes keeps the cleared
 * values in the _previous fields, so switching back restores them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

using Microsoft.Win32;

using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for ReferenceEditor.xaml
    /// </summary>
    public partial class ReferenceEditor
    {
        #region Fields (10) 

        // Private fields
        //   

        private ReferenceEditorModel _model;
        /// <summary>
        /// Stays null until the background load completes, so ReferenceType_Changed ignores any
        /// type change raised before then.
        /// </summary>
        private PR3ReferenceType? _lastReferenceType;

        /// <summary>
        /// Null when ParentObject is not a PR3Entry; the plugin then stays null, no updateable
        /// entries are built and RebindItemsGrid does nothing.
        /// </summary>
        private PR3Entry _parentEntry;
        private Window _parentWindow;
        private DataTemplatePluginBase _plugin;
        /// <summary>
        /// SetParameter replaces this with a prefixed label.
        /// </summary>
        private string _windowTitle = FormLabels.Reference;

        #endregion Fields 

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceEditor" /> class.
        /// </summary>
        public ReferenceEditor()
        {
            // Required to initialize variables
            this.InitializeComponent();

            // The model holds SelectedEntry and is the binding source for the XAML.
            this._model = new ReferenceEditorModel();
            this.DataContext = this._model;
        }

        #endregion Constructors 

        #region Methods (25) 

        // Public Methods 

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void InitializeValues()
        {
            // If ParentObject is not a PR3Entry, _plugin stays null, so HasNotBeenUpdated and
            // SupportsUpdate both return false for every entry.
            this._parentEntry = ParentObject as PR3Entry;
            if (this._parentEntry != null)
                this._plugin = PluginManager.Current.GetPlugin(_parentEntry.DataTemplateCode);

            var value = this.Value as PR3Reference;

            this._parentWindow = Window.GetWindow(this);
            // The window is disabled only when there is a parent entry;
            // LoadEntrySelections_WorkComplete enables it again.
            if (this._parentWindow != null && this._parentEntry != null)
                this._parentWindow.IsEnabled = false;

            this.LoadEntrySelectionsWorker.StartBackgroundWorker(null, null);
        }

        /// <summary>
        /// Gets the window title.
        /// </summary>
        /// <value>The window title.</value>
        public override string WindowTitle
        {
            get { return this._windowTitle; }
        }

        /// <summary>
        /// Gets the initial focus element.
        /// </summary>
        /// <returns></returns>
        public override IInputElement GetInitialFocus()
        {
            // Set the focus on the first name text box control
            return this.InitialField;
        }

        /// <summary>
        /// Determines whether the value is empty of content.
        /// </summary>
        /// <returns></returns>
        public override bool IsValueEmpty()
        {
            var reference = this.Value as PR3Reference;

            // A missing reference counts as empty, as does one the validation rules judge empty.
            return (reference == null || ReferenceValidationRules.IsEmpty(reference));
        }

        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public override void SetParameter(string parameter)
        {
            // For example, the parameter "New" gives "New " followed by the reference label.
            this._windowTitle = String.Format("{0} {1}", parameter, FormLabels.Reference);
        }

        // Private Methods 

        private bool HasNotBeenUpdated(PR3Entry d)
        {
            // Without a plugin no entry counts as not updated, so the correctable list comes out
            // empty.
            if (this._plugin == null)
                return false;

            var entry = d;
            if (entry == null)
                return false;

            bool? result;
            using (var reader = new EntryReader(DataRepository.Current))
            {
                result = reader.HasBeenUpdated(entry.InternalID, entry.State, entry.StateCode, entry.DeclarationNumber, entry.EntryNumber);
            }
            // An unknown (null) result counts as not updated: null and false give true, and only
            // true gives false.
            return !result.HasValue || result == false;
        }

        /// <summary>
        /// True only when the entry uses this plugin's template, its article is one the plugin's
        /// configuration allows to be updated, and its status is eligible for update.
        /// </summary>
        private bool SupportsUpdate(PR3Entry d)
        {
            if (this._plugin == null)
                return false;

            var entry = d;
            if (entry == null)
                return false;

            var acceptableArticles = this._plugin.ComponentConfiguration.GetEntriesThatCanBeUpdated();

            // All three conditions must hold; the article check uses the list read from the
            // plugin's component configuration.
            return entry.DataTemplateCode == this._plugin.Info.ID && entry.APArticle.In(acceptableArticles) && 
                entry.Status.IsEligibleForUpdate();
        }

        #region Properties (2) 

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>The search text.</value>
        public string SearchText { get; set; }

        /// <summary>
        /// Gets or sets the search result IDs.
        /// </summary>
        /// <value>The search result IDs.</value>
        public string[] SearchResultIDs { get; set; }

        #endregion Properties 

        /// <summary>
        /// _entries holds every header except the parent entry. _correctableEntries is the part of
        /// it that has not been updated. _updateableEntries narrows that further to the parent's
        /// article and to entries the plugin can update.
        /// </summary>
        private IEnumerable<PR3Entry> _entries;
        private IEnumerable<PR3Entry> _correctableEntries;
        private IEnumerable<PR3Entry> _updateableEntries;

        /// <summary>
        /// Values kept from whichever radio mode was last unchecked, so checking it again restores
        /// them; ReferenceType_Changed clears them all.
        /// </summary>
        private string _previousInternalID;
        private PR3Entry _previousSelectedEntry;
        private string _previousState;
        private string _previousStateCode;
        private int? _previousDeclaration;
        private int? _previousEntry;

        /// <summary>
        /// True while the grid is rebound or its selection is set by code, so
        /// EntriesGrid_RowSelected ignores row selections that the user did not make.
        /// </summary>
        private bool _isOpeningPopup = false;

        /// <summary>
        /// Handles the Loaded event of the ReferenceEditorControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ReferenceEditorControl_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeValues();
        }

        /// <summary>
        /// Handles the SelectionChanged event of the ReferenceType control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ReferenceType_Changed(object sender, RoutedEventArgs e)
        {
            // Changes before the load completes are ignored, so the initial binding does not wipe
            // the stored reference.
            if (!_lastReferenceType.HasValue)
                return;

            var reference = this.Value as PR3Reference;

            // Nothing is cleared unless the type really differs from the last one handled.
            if (reference == null || _lastReferenceType.Value == reference.ReferenceType)
                return;

            // Both the ID-based and the number-based target are cleared, because the chosen entry
            // may not be in the list for the new type.
            this._model.SelectedEntry = null;
            reference.InternalID = null;
            reference.DisplayState = null;
            reference.DisplayDeclarationNumber = null;
            reference.DisplayEntryNumber = null;
            reference.StateCode = null;
            reference.State = null;
            reference.Declaration = null;
            reference.Entry = null;

            _previousSelectedEntry = null;
            _previousInternalID = null;
            _previousState = null;
            _previousStateCode = null;
            _previousDeclaration = null;
            _previousEntry = null;

            // Recording the new type makes a repeated event with the same type a no-op.
            _lastReferenceType = reference.ReferenceType;
            reference.UpdateReferenceMethod();

            RebindItemsGrid();
        }

        /// <summary>
        /// Shows the error and then closes the window that hosts the control.
        /// </summary>
        private void LoadEntrySelections_OnError(BackgroundWorkerWindowCover worker, Exception ex)
        {
            var window = Window.GetWindow(this);
            MessageBox.Show(window, ex.Message, FormLabels.Reference, MessageBoxButton.OK, MessageBoxImage.Hand);
            window.Close();
        }
        private object LoadEntrySelections_Work(BackgroundWorkerWindowCover worker, object parameter)
        {
            using (var reader = new EntryReader(DataRepository.Current))
            {
                // The parent entry is excluded, so an entry cannot reference itself.
                this._entries = reader.GetAllEntryHeaders().Where(e => this._parentEntry == null || e.InternalID != this._parentEntry.InternalID);
                // ToList runs HasNotBeenUpdated, which queries the repository per entry, once on
                // the worker thread instead of on every rebind.
                var correctableEntries = this._entries.Where(e => this.HasNotBeenUpdated(e)).ToList();
                this._correctableEntries = correctableEntries;
                // With no parent entry the updateable list is empty.
                if (this._parentEntry != null)
                    this._updateableEntries = correctableEntries.Where(e => this.MatchesArticle(e) && this.SupportsUpdate(e)).ToList();
                else
                    this._updateableEntries = new List<PR3Entry>();
            }

            return null;
        }

        private void LoadEntrySelections_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            RebindItemsGrid();

            var value = this.Value as PR3Reference;
            if (value != null)
            {
                // Explicit mode is chosen only when there is no internal ID but there is a
                // non-blank state, a declaration or an entry number; if all of these are blank,
                // the internal ID radio is checked instead.
                ExplicitNumberRadio.IsChecked = String.IsNullOrWhiteSpace(value.InternalID) && (!String.IsNullOrWhiteSpace(value.State) ||
                    value.Declaration != null || value.Entry != null);
                InternalIDRadio.IsChecked = !ExplicitNumberRadio.IsChecked;
                // The selection is matched by InternalID against the full entry list.
                _model.SelectedEntry = _entries.FirstOrDefault(en => en.InternalID == value.InternalID);
                // Setting this arms ReferenceType_Changed from now on.
                _lastReferenceType = value.ReferenceType;
                // If another reference of the parent is already an Update, only Related and
                // Correction remain selectable here.
                if (_parentEntry != null && _parentEntry.References != null && _parentEntry.References.Any(r => r != value && r.ReferenceType == PR3ReferenceType.Update))
                    InitialField.AllowableValues = new[] { PR3ReferenceType.Related, PR3ReferenceType.Correction };
            }
            if (_parentWindow != null)
                _parentWindow.IsEnabled = true;
        }



        private bool MatchesSearch(PR3Entry entry)
        {
            // A null SearchResultIDs means no search is active, so every entry matches.
            return SearchResultIDs == null || SearchResultIDs.Contains(entry.InternalID);
        }


        private bool MatchesArticle(PR3Entry entry)
        {
            // Without a parent there is nothing to compare against, so nothing matches.
            if (_parentEntry == null)
                return false;

            return entry.APArticle == this._parentEntry.APArticle &&
                   entry.DataTemplateCode == this._parentEntry.DataTemplateCode;
        }

        private bool MatchesState(PR3Entry entry)
        {
            if (_parentEntry == null)
                return false;
            // A parent with neither state nor state code matches every entry.
            if (String.IsNullOrWhiteSpace(_parentEntry.State) && String.IsNullOrWhiteSpace(_parentEntry.StateCode))
                return true;

            // Equality on either field is enough.
            return _parentEntry.State == entry.State || _parentEntry.StateCode == entry.StateCode;
        }


        /// <summary>
        /// Chooses a base list by reference type, then applies the filters shared by every type.
        /// </summary>
        private void RebindItemsGrid()
        {
            var value = this.Value as PR3Reference;

            if (value == null || _parentEntry == null)
                return;

            // The flag guards against the grid raising row selections while its items change.
            this._isOpeningPopup = true;

            IEnumerable<PR3Entry> entries = null;
            switch (value.ReferenceType)
            {
                case PR3ReferenceType.Related:
                    entries = _entries;
                    break;
                case PR3ReferenceType.Correction:
                    // Correction needs an entry that has not been updated, has the parent's
                    // article and template, matches the state and has been submitted.
                    entries = _correctableEntries.Where(e => MatchesArticle(e) && MatchesState(e) && e.Status.IsSubmitted());
                    break;
                case PR3ReferenceType.Update:
                    // Article and update support were already checked in the worker, so only the
                    // state is checked here.
                    entries = _updateableEntries.Where(MatchesState);
                    break;
            }

            // Hides the parent itself and any ID in ParentSelectionIDs, except this reference's
            // current or stashed ID. For example, with ParentSelectionIDs {"a","b"} and
            // value.InternalID "a", "a" stays and "b" is hidden. The search filter applies last.
            EntriesGrid.ItemsSource = entries.Where(e => e.InternalID != ParentObject.InternalID && 
                ((ParentSelectionIDs == null || value.InternalID == e.InternalID || _previousInternalID == e.InternalID ||
                !ParentSelectionIDs.Any(id => id != null && id.Equals(e.InternalID))) && MatchesSearch(e)));

            this._isOpeningPopup = false;
        }

        /// <summary>
        /// Stashes and clears the ID and the selected entry, then unchecks the select button.
        /// </summary>
        private void InternalIDRadio_Unchecked(object sender, RoutedEventArgs e)
        {
            var value = this.Value as PR3Reference;
            if (value != null)
            {
                _previousInternalID = value.InternalID;
                value.InternalID = null;
            }
            if (_model.SelectedEntry != null)
            {
                _previousSelectedEntry = _model.SelectedEntry;
                _model.SelectedEntry = null;
            }
            SelectEntryButton.IsChecked = false;
        }

        private void InternalIDRadio_Checked(object sender, RoutedEventArgs e)
        {
            var value = this.Value as PR3Reference;
            // The stashed ID is restored only if the reference has no ID now; the selected entry
            // is restored regardless.
            if (_previousInternalID != null && value != null && value.InternalID == null)
                value.InternalID = _previousInternalID;
            _model.SelectedEntry = _previousSelectedEntry;
        }

        /// <summary>
        /// Stashes and clears all four explicit-number fields so that only the ID mode stays
        /// populated.
        /// </summary>
        private void ExplicitNumberRadio_Unchecked(object sender, RoutedEventArgs e)
        {
            var value = this.Value as PR3Reference;
            if (value != null)
            {
                _previousStateCode = value.StateCode;
                value.StateCode = null;
                _previousState = value.State;
                value.State = null;
                _previousDeclaration = value.Declaration;
                value.Declaration = null;
                _previousEntry = value.Entry;
                value.Entry = null;
            }
        }

        private void ExplicitNumberRadio_Checked(object sender, RoutedEventArgs e)
        {
            var value = this.Value as PR3Reference;
            if (value == null)
                return;

            // Each field takes its stashed value only when it is null. State and state code then
            // fall back to the parent's values if still blank. Declaration and entry have no
            // fallback.
            if (value.StateCode == null)
                value.StateCode = _previousStateCode;
            if (String.IsNullOrWhiteSpace(value.StateCode) && _parentEntry != null)
                value.StateCode = _parentEntry.StateCode;

            if (value.State == null)
                value.State = _previousState;
            if (String.IsNullOrWhiteSpace(value.State) && _parentEntry != null)
                value.State = _parentEntry.State;

            if (!value.Declaration.HasValue)
                value.Declaration = _previousDeclaration;
            if (!value.Entry.HasValue)
                value.Entry = _previousEntry;
            value.UpdateReferenceMethod();
        }

        /// <summary>
        /// Focus moves to the search button before the cleared text rebinds the grid.
        /// </summary>
        private void SearchTextBox_TextCleared()
        {
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), SearchButton);

            DoSearch();
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), sender as Button);

            DoSearch();
        }

        private void DoSearch()
        {
            // Blank text removes the filter. If the search throws, the previous SearchResultIDs is
            // kept and the grid is still rebound.
            if (!String.IsNullOrWhiteSpace(SearchText))
            {
                try
                {
                    SearchResultIDs = SearchManager.Current.Search(SearchText).Select(sr => sr.InternalID).ToArray();
                }
                catch
                {
                    MessageBox.Show(FormLabels.SearchError, FormLabels.Search, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                SearchResultIDs = null;
            }

            RebindItemsGrid();
        }

        private void SelectEntryButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup follows the toggle button; a null IsChecked counts as unchecked.
            SelectEntryPopup.IsOpen = SelectEntryButton.IsChecked != null && SelectEntryButton.IsChecked.Value;
        }

        private void SelectEntryPopup_Closed(object sender, EventArgs e)
        {
            // Keeps the toggle in step when the popup closes without a button click.
            SelectEntryButton.IsChecked = false;
        }

        private void EntriesGrid_RowSelected(object sender, RoutedEventArgs e)
        {
            // Ignores selections made by code and reselection of the current entry.
            if (this._isOpeningPopup)
                return;

            var gridRow = sender as System.Windows.Controls.DataGridRow;
            if (gridRow == null)
                return;

            var gridEntry = gridRow.Item as PR3Entry;
            if (gridEntry == null || gridEntry == this._model.SelectedEntry)
                return;

            var reference = this.Value as PR3Reference;
            if (reference == null)
                return;

            // Picking a row switches the reference to ID mode by clearing the explicit fields,
            // then closes the popup.
            this._model.SelectedEntry = gridEntry;
            reference.InternalID = gridEntry.InternalID;
            reference.State = null;
            reference.StateCode = null;
            reference.Declaration = null;
            reference.Entry = null;
            SelectEntryPopup.IsOpen = false;
        }

        private void SelectEntryButton_Checked(object sender, RoutedEventArgs e)
        {
            var reference = this.Value as PR3Reference;
            if (reference == null)
                return;

            // Preselects the row for the current ID under the guard flag, so it is not taken as a
            // user pick.
            this._isOpeningPopup = true;

            this._model.SelectedEntry = _entries.Where(en => en.InternalID == reference.InternalID).FirstOrDefault();
            EntriesGrid.SelectedItem = this._model.SelectedEntry;

            this._isOpeningPopup = false;
        }

        private void SelectEntryPopup_Opened(object sender, EventArgs e)
        {
            // The popup is limited to twice the control's width, and each column auto-sizes up to
            // 200.
            this.SelectEntryPopup.MaxWidth = this.ActualWidth * 2;
            foreach (var col in this.EntriesGrid.Columns)
            {
                col.MaxWidth = 200;
                col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
            }
        }

        #endregion Methods 
    }
}
