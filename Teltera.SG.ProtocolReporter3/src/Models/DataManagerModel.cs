/*
 * Keeps a category tree, the grid's item list, a search filter and several bulk-action menus in
 * step for one screen. Editor events first refresh every category count, then publish the changed
 * items or deleted IDs through UpdatedData or DeletedData, and finally reassign DeclarationData
 * from the selected category. Choosing a category clears any search, which reloads the grid.
 * Setting SearchResults narrows the grid to matching InternalIDs. The ContributorMode setting
 * picks one of two category sets, and switching sets carries expansion and selection across by
 * name and data type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Microsoft.Win32;
using System.Windows.Media.Imaging;

namespace Teltera.SG.ProtocolReporter3.Models
{
    internal class DataManagerModel : PropertyChangeBase
    {
        #region Constructor / Setup

        /// <summary>
        /// Kept only so the new-entry and new-submission menus can hand it to
        /// MenuViewModel.GetEntries and GetSubmissions.
        /// </summary>
        private Window _owner;
        public DataManagerModel(Window owner)
        {
            _owner = owner;

            // Assigned through the setter, so SingleSelectedDeclarationData also starts null,
            // because an empty list never has exactly one item.
            SelectedDeclarationData = new List<IDeclarationData>();
            // ContributorMode reads false while SettingsManager is not initialized, so the SRA
            // category set is the default in that case.
            CategoryGroups = ContributorMode ? DataManagerCategory.ContributorCategories : DataManagerCategory.SRACategories;

            EditorWindowManager.EntryUpdated += EntryUpdated;
            EditorWindowManager.EntryUpdated2 += EntryUpdated2;
            EditorWindowManager.SubmissionUpdated += SubmissionUpdated;
            EditorWindowManager.SubmissionUpdated2 += SubmissionUpdated2;
            EditorWindowManager.EntryDeleted += EntryDeleted;
            EditorWindowManager.SubmissionDeleted += SubmissionDeleted;

            // Without initialized settings no handler is attached, so later mode changes made in
            // settings never reach SettingsChanged.
            if (SettingsManager.IsInitialized)
            {
                SettingsManager.Current.GeneralSettings.PropertyChanged += SettingsChanged;
            }
        }
        #endregion

        #region function overloading to solve the FocusOnDecaritionDataGrid issue
        /// <summary>
        /// The order matters: counts are refreshed first, then UpdatedData always raises a change
        /// for the view. DeclarationData raises only if SelectedCategory.Data returns a different
        /// list instance. SelectedCategory is read without a null check, so a category must already
        /// be selected when editors raise events.
        /// </summary>
        private void SubmissionUpdated(PR3Submission[] submissions)
        {
            UpdateAllCategoryCounts();
            IsFocusOnDeclarationDataGrid = false;
            UpdatedData = submissions;
            DeclarationData = SelectedCategory.Data;
        }

        private void SubmissionUpdated2(string openerName, bool isEditingComplete, PR3Submission[] submissions)
        {
            UpdateAllCategoryCounts();
            // Focus returns to the grid only for the main window's editor when editing has
            // finished. For example, ("MainWin", false) and ("Other", true) both give false.
            IsFocusOnDeclarationDataGrid = (openerName == "MainWin") && (isEditingComplete == true);
            UpdatedData = submissions;
            DeclarationData = SelectedCategory.Data;
        }

        /// <summary>
        /// The focus flag is not touched here, so it keeps whatever value the last update event
        /// left.
        /// </summary>
        private void SubmissionDeleted(string[] submissionIds)
        {
            UpdateAllCategoryCounts();
            DeletedData = submissionIds;
            DeclarationData = SelectedCategory.Data;
        }

        private void EntryUpdated(PR3Entry[] entries)
        {
            UpdateAllCategoryCounts();
            IsFocusOnDeclarationDataGrid = false;
            UpdatedData = entries;
            DeclarationData = SelectedCategory.Data;
        }

        private void EntryUpdated2(string openerName, bool isEditingComplete, PR3Entry[] entries)
        {
            UpdateAllCategoryCounts();
            IsFocusOnDeclarationDataGrid = (openerName == "MainWin") && (isEditingComplete == true);
            UpdatedData = entries;
            DeclarationData = SelectedCategory.Data;
        }

        private void EntryDeleted(string[] entryIds)
        {
            UpdateAllCategoryCounts();
            DeletedData = entryIds;
            DeclarationData = SelectedCategory.Data;
        }

        /// <summary>
        /// For force update data gridview.
        /// Please note: only call this method after delete/remove a bunch of declaration data
        /// </summary>
        public void TriggerDataUpdate()
        {
            // Unlike the event handlers, this checks for a missing category or data before
            // reassigning the grid.
            UpdateAllCategoryCounts();
            if ((SelectedCategory != null) && (SelectedCategory.Data != null))
            {
                DeclarationData = SelectedCategory.Data;
            }
        }
        #endregion 

        #region helper functions for auto-focus after editor closing
        /// <summary>
        /// Only top-level groups of the submission data type are refreshed. Nested categories are
        /// reached only if Refresh itself descends into them.
        /// </summary>
        private void UpdateSubmissionCategoryCounts()
        {
            foreach (var cg in CategoryGroups.Where(cg => cg.DataType == DeclarationDataType.Submission))
                cg.Refresh();
        }

        private void UpdateEntryCategoryCounts()
        {
            foreach (var cg in CategoryGroups.Where(cg => cg.DataType == DeclarationDataType.Entry))
                cg.Refresh();
        }

        /// <summary>
        /// Updates the counts in each category group node for both Entries and Submissions.
        /// </summary>
        private void UpdateAllCategoryCounts()
        {
            // Every top-level group is refreshed, whatever its data type.
            foreach (var cg in CategoryGroups)
                cg.Refresh();
        }
        #endregion

        #region bindings needed for UI
        public IEnumerable<DataManagerCategory> CategoryGroups
        {
            get { return _categoryGroups; }
            set
            {
                // Changes are compared by reference, so assigning the same category set again
                // raises nothing.
                var changed = _categoryGroups != value;
                _categoryGroups = value;
                if (changed)
                    OnPropertyChanged("CategoryGroups");
            }
        }

        private IEnumerable<DataManagerCategory> _categoryGroups;

        public DataManagerCategory SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                // The field is set before search state is cleared. Clearing SearchResults runs
                // FilterData, which therefore reads the new category's data. A null value would
                // throw when Data is read below.
                _selectedCategory = value;
                // Clear search results so the next search refreshes.
                if (SearchResults != null)
                    SearchResults = null;
                // Only the text is cleared here. No search runs, since filtering is driven solely
                // by SearchResults.
                if (!string.IsNullOrEmpty(SearchTerm))
                    SearchTerm = string.Empty;

                OnPropertyChanged("SelectedCategory");
                DeclarationData = _selectedCategory.Data;
            }
        }

        private DataManagerCategory _selectedCategory;

        /// <summary>
        /// This always raises a change, even when the value is unchanged, so the view is told again
        /// after every editor update.
        /// </summary>
        public bool IsFocusOnDeclarationDataGrid
        {
            get { return _isFocusOnDeclarationDataGrid; }
            set
            {
                _isFocusOnDeclarationDataGrid = value;
                OnPropertyChanged("IsFocusOnDeclarationDataGrid");
            }
        }

        private bool _isFocusOnDeclarationDataGrid;

        /// <summary>
        /// Editor events store the raw PR3Entry or PR3Submission arrays here. The list is therefore
        /// fixed-size, and Add or Remove on it throws NotSupportedException.
        /// </summary>
        public IList<IDeclarationData> UpdatedData
        {
            get { return _updatedData; }
            set
            {
                _updatedData = value;
                OnPropertyChanged("UpdatedData");
            }
        }

        private IList<IDeclarationData> _updatedData;

        public string[] DeletedData
        {
            get { return _deletedData; }
            set
            {
                _deletedData = value;
                OnPropertyChanged("DeletedData");
            }
        }

        private string[] _deletedData;

        /// <summary>
        /// The comparison is by reference, so refilling the same list instance in place would not
        /// notify the grid.
        /// </summary>
        public IList<IDeclarationData> DeclarationData
        {
            get { return _declarationData; }
            set
            {
                var changed = _declarationData != value;
                _declarationData = value;
                if (changed)
                    OnPropertyChanged("DeclarationData");
            }
        }

        private IList<IDeclarationData> _declarationData;

        public IList<IDeclarationData> SelectedDeclarationData
        {
            get
            {
                return _selectedDeclarationData;
            }
            set
            {
                _selectedDeclarationData = value;
                // The value must be non-null because Count() is called on it. For example, one
                // selected item is exposed as the single selection, while zero or three items give
                // null.
                SingleSelectedDeclarationData = SelectedDeclarationData.Count() == 1
                    ? SelectedDeclarationData.First()
                    : null;
                OnPropertyChanged("SelectedDeclarationData");
            }
        }

        private IList<IDeclarationData> _selectedDeclarationData;

        public IDeclarationData SingleSelectedDeclarationData
        {
            get { return _singleSelectedDeclarationData; }
            set
            {
                var changed = _singleSelectedDeclarationData != value;
                _singleSelectedDeclarationData = value;
                if (changed)
                    OnPropertyChanged("SingleSelectedDeclarationData");
            }
        }

        private IDeclarationData _singleSelectedDeclarationData;

        /// <summary>
        /// Storing the term triggers no search or filter. The grid changes only when SearchResults
        /// is assigned.
        /// </summary>
        public string SearchTerm
        {
            get { return _searchTerm; }
            set
            {
                var changed = _searchTerm != value;

                _searchTerm = value;
                if (changed)
                    OnPropertyChanged("SearchTerm");
            }
        }

        private string _searchTerm;

        public IList<SearchResult> SearchResults
        {
            get { return _searchResults; }
            set
            {
                _searchResults = value;

                // The filter runs before notifying, so listeners to SearchResults already see the
                // narrowed DeclarationData.
                FilterData();
                OnPropertyChanged("SearchResults");
            }
        }

        private void FilterData()
        {
            // ToList always builds a new list, so DeclarationData always raises a change here.
            // With null results, the list is a copy of every item in the category.
            DeclarationData =
                SelectedCategory.Data
                .Where(d => Filter(d))
                .Select(d => d)
                .ToList();
        }

        private bool Filter(object obj)
        {
            // Null results mean no filter at all. An empty result list instead keeps nothing,
            // since no ID can match.
            if (SearchResults == null) return true;
            // Once a filter is active, objects that are not declaration data are dropped.
            if (!(obj is IDeclarationData)) return false;

            // The InternalID array is rebuilt for each item, so the work grows with items times
            // results.
            return (obj as IDeclarationData).InternalID.In(SearchResults.Select(sr => sr.InternalID).ToArray());
        }

        private IList<SearchResult> _searchResults;

        public IEnumerable<MenuViewModel> BulkEntryStatusMenu
        {
            get
            {
                // The menu is built on first read and then cached for the model's lifetime. The
                // array order below becomes the menu order.
                if (_bulkEntryStatusMenu == null)
                {
                    var menu = new List<MenuViewModel>();

                    foreach(var item in new PR3EntryStatus[]
                    {
                        PR3EntryStatus.Cancelled, 
                        PR3EntryStatus.ReadyForSRA, 
                        PR3EntryStatus.SRAReview,
                        PR3EntryStatus.ReadyForAgency,
                        PR3EntryStatus.RevisionRequired,
                        PR3EntryStatus.AcceptedByAgency,
                        PR3EntryStatus.AgencyRevisionRequested,
                        PR3EntryStatus.SubmittedToAgency,
                        PR3EntryStatus.Updated,
                        PR3EntryStatus.UpdateRequired,
                        PR3EntryStatus.Draft
                    })
                    {
                        string displayText;
                        // The localized text is preferred, and GetDescription is the fallback when
                        // no localization exists.
                        if (!item.TryGetLocalizedDescription(out displayText))
                            displayText = item.GetDescription();

                        // The status value itself travels with each menu item, so a click can tell
                        // which status to apply.
                        menu.Add(new MenuViewModel(displayText, null, null, item));
                    }

                    _bulkEntryStatusMenu = menu;
                }

                return _bulkEntryStatusMenu;
            }
        }

        private IEnumerable<MenuViewModel> _bulkEntryStatusMenu;

        public IEnumerable<MenuViewModel> BulkEntryTypeMenu
        {
            get
            {
                if (_bulkEntryTypeMenu == null)
                {
                    // "Update" carries PR3EntryType.Update and "No change" carries PR3EntryType.NoChange.
                    _bulkEntryTypeMenu = new MenuViewModel[]
                    {
                        new MenuViewModel(MenuResources.DataManager_BulkEntryType_Update, null, null, PR3EntryType.Update),
                        new MenuViewModel(MenuResources.DataManager_BulkEntryType_NoChange, null, null, PR3EntryType.NoChange),
                    };
                }

                return _bulkEntryTypeMenu;
            }
        }

        private IEnumerable<MenuViewModel> _bulkEntryTypeMenu;

        public IEnumerable<MenuViewModel> BulkSubmissionStatusMenu
        {
            get
            {
                if (_bulkSubmissionStatusMenu == null)
                {
                    var menu = new List<MenuViewModel>();

                    foreach (var item in new PR3SubmissionStatus[]
                    {
                        PR3SubmissionStatus.Draft,
                        PR3SubmissionStatus.AgencyRevisionRequested,
                        PR3SubmissionStatus.ReadyForAgency,
                        PR3SubmissionStatus.RevisionRequired,
                        PR3SubmissionStatus.AcceptedByAgency,
                        PR3SubmissionStatus.SubmittedToAgency,
                    })
                    {
                        string displayText;
                        if (!item.TryGetLocalizedDescription(out displayText))
                            displayText = item.GetDescription();

                        menu.Add(new MenuViewModel(displayText, null, null, item));
                    }

                    _bulkSubmissionStatusMenu = menu;
                }
                return _bulkSubmissionStatusMenu;
            }
        }

        private IEnumerable<MenuViewModel> _bulkSubmissionStatusMenu;

        public IEnumerable<MenuViewModel> NewEntryOptions
        {
            get
            {
                if (_newEntryMenu == null)
                {
                    // This is a single top-level item with an icon loaded from a pack URI. Its
                    // children come from MenuViewModel.GetEntries for the owner window.
                    _newEntryMenu = new []{ new MenuViewModel(MenuResources.DataManagerToolbar_NewEntry, new BitmapImage(new Uri("pack://application:,,,/Teltera.SG.ProtocolReporter3.Controls.Common;component/Images/Koloria/Blueprint_Blog.png", UriKind.Absolute)) ,true, MenuViewModel.GetEntries(_owner, true)) };
                }

                return _newEntryMenu;
            }
        }

        private IEnumerable<MenuViewModel> _newEntryMenu;

        public IEnumerable<MenuViewModel> NewSubmissionOptions
        {
            get
            {
                if (_newSubmissionMenu == null)
                {
                    // Built the same way as the entry menu, with children from
                    // MenuViewModel.GetSubmissions.
                    _newSubmissionMenu = new[] { new MenuViewModel(MenuResources.DataManagerToolbar_NewSubmission, new BitmapImage(new Uri("pack://application:,,,/Teltera.SG.ProtocolReporter3.Controls.Common;component/Images/Koloria/Project.png", UriKind.Absolute)), true, MenuViewModel.GetSubmissions(_owner, true)) };
                }

                return _newSubmissionMenu;
            }
        }

        private IEnumerable<MenuViewModel> _newSubmissionMenu;

        public bool CategoryHidden
        {
            get { return _categoryHidden; }
            set
            {
                var changed = _categoryHidden != value;
                _categoryHidden = value;
                if (changed)
                    OnPropertyChanged("CategoryHidden");
            }
        }

        private bool _categoryHidden;

        /// <summary>
        /// An auto-property that raises no change notification, so bindings will not see updates to
        /// it.
        /// </summary>
        public bool SwappingViewList { get; set; }
        #endregion

        /// <summary>
        /// Only the ContributorMode setting is handled. State is carried over and counts refreshed
        /// before CategoryGroups is replaced, so the tree binds to nodes that are already expanded,
        /// selected and counted.
        /// </summary>
        protected void SettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ContributorMode")
            {
                OnPropertyChanged("ContributorMode");
                var currentContainerList = CategoryGroups;
                var newCategoryList = ContributorMode ? DataManagerCategory.ContributorCategories : DataManagerCategory.SRACategories;
                UpdateMatchingCategories(currentContainerList, newCategoryList);

                foreach (var item in newCategoryList)
                {
                    item.Refresh();
                }

                CategoryGroups = newCategoryList;
            }
        }

        /// <summary>
        /// Descendants are gathered recursively and then united with the given level, and Union
        /// drops duplicates. The result is deferred, so each enumeration walks the whole tree
        /// again.
        /// </summary>
        private IEnumerable<DataManagerCategory> Flatten(IEnumerable<DataManagerCategory> e)
        {
            return e.Where(c => c.Categories != null)
                .SelectMany(c => Flatten(c.Categories))
                .Union(e);
        }

        /// <summary>
        /// A target node copies IsExpanded and IsSelected from a source node with the same Name and
        /// DataType, including false values. If several matched nodes end up selected, the last one
        /// in flattened order wins.
        /// </summary>
        private void UpdateMatchingCategories(IEnumerable<DataManagerCategory> fromList, IEnumerable<DataManagerCategory> toList)
        {
            var flatFrom = Flatten(fromList);
            var flatTo = Flatten(toList);

            DataManagerCategory selectedItem = null;

            foreach (var dmcTo in flatTo)
            {
                // flatFrom is deferred, so the source tree is re-flattened for every target node.
                var dmcFrom = flatFrom.FirstOrDefault(cg => cg.Name == dmcTo.Name && cg.DataType == dmcTo.DataType);
                if (dmcFrom != null)
                {
                    dmcTo.IsExpanded = dmcFrom.IsExpanded;
                    dmcTo.IsSelected = dmcFrom.IsSelected;

                    if (dmcTo.IsSelected)
                        selectedItem = dmcTo;
                }
            }

            // We want to insure we only have one selection
            // and then expand the tree up to the root
            if (selectedItem != null)
            {
                // All other target nodes are cleared so that at most one node stays selected, and
                // its ancestors are then expanded so it is visible.
                foreach (var item in flatTo)
                {
                    if (item != selectedItem) 
                        item.IsSelected = false;
                }

                for (var parent = selectedItem.Parent; parent != null; parent = parent.Parent)
                    parent.IsExpanded = true;
            }
            else if (toList.Any())
            {
                // When nothing matched, the first top-level category of the new set is selected
                // instead.
                toList.First().IsSelected = true;
            }
        }

        public bool ContributorMode
        {
            get
            {
                // This is false whenever SettingsManager is not initialized.
                return SettingsManager.IsInitialized && SettingsManager.Current.GeneralSettings.ContributorMode;
            }
            set
            {
                // Without initialized settings the assigned value is discarded. With settings, the
                // category set is swapped directly, without carrying over expansion or selection.
                if (SettingsManager.IsInitialized)
                {
                    SettingsManager.Current.GeneralSettings.ContributorMode = value;
                    CategoryGroups = ContributorMode ? DataManagerCategory.ContributorCategories : DataManagerCategory.SRACategories;
                    OnPropertyChanged("ContributorMode");
                }
            }
        }

        /// <summary>
        /// Pairs a mode flag with its label, for a selector bound to ContributorModeOptions.
        /// </summary>
        public class ContributorModeOption
        {
            public bool Value { get; set; }
            public string DisplayText { get; set; }
        }

        public ContributorModeOption[] ContributorModeOptions
        {
            get
            {
                // A new array is created on every read. SRA mode is false and contributor mode is
                // true, matching the ContributorMode flag.
                return new ContributorModeOption[]
                {
                    new ContributorModeOption() {Value = false, DisplayText = FormLabels.SRAMode},
                    new ContributorModeOption() {Value = true, DisplayText = FormLabels.ContributorMode }
                };
            }
        }

        /// <summary>
        /// This always raises a change on assignment, even when the value is the same.
        /// </summary>
        public bool IsUpdating
        {
            get
            {
                return _isUpdating;
            }
            set
            {
                _isUpdating = value;
                OnPropertyChanged("IsUpdating");
            }
        }

        private bool _isUpdating;
    }

    /// <summary>
    /// Used to split category groups and to match categories across the two sets. Submission is 0
    /// and Entry is implicitly 1.
    /// </summary>
    public enum DeclarationDataType
    {
        Submission = 0,
        Entry
    }
}
