/*
 * Shows the entries of one article of the selected declaration in a read-only grid and carries out
 * the toolbar commands on them. The constructor builds a SubmissionEntriesGridModel from the
 * shared SubmissionEditorModel, generates columns from the plugin configuration and makes that
 * model the DataContext. Every selection change is mirrored into both models, and CanExecute
 * handlers read those models and the grid state. Each command changes the declaration's entries,
 * renumbers them, raises EntriesChanged and then puts the selection back on the affected rows,
 * scrolling to them and focusing a cell. Editing always works on deep copies opened through
 * EditorWindowManager, with the window's last validation results passed along.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

#endregion

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for SubmissionEntryGrid.xaml
    /// </summary>
    public partial class SubmissionEntryGrid : UserControl
    {
        /// <summary>
        /// The _submission editor model.
        /// </summary>
        private SubmissionEditorModel _submissionEditorModel;

        /// <summary>
        /// The _model.
        /// </summary>
        private SubmissionEntriesGridModel _model;

        /// <summary>
        /// The warn on entry edit.
        /// </summary>
        private const int WARN_ON_ENTRY_EDIT = 10;


        #region commands
        /// <summary>
        /// Static routed commands shared by every instance. The XAML wires each one to the same
        /// handler for both Executed and PreviewExecuted, and checks availability with
        /// PreviewCanExecute. CanExecute answers are re-queried after selection changes and moves
        /// through CommandManager.InvalidateRequerySuggested.
        /// </summary>
        public static RoutedCommand AddNewEntryCommand = new RoutedCommand();
        public static RoutedCommand AddExistingEntriesCommand = new RoutedCommand();
        public static RoutedCommand MoveUpCommand = new RoutedCommand();
        public static RoutedCommand MoveDownCommand = new RoutedCommand();
        public static RoutedCommand RenumberEntriesCommand = new RoutedCommand();
        public static RoutedCommand EditEntryCommand = new RoutedCommand();
        public static RoutedCommand RemoveEntryCommand = new RoutedCommand();
        #endregion

        /// <summary>
        /// Generates the columns for the entries based upon the available entry
        /// columns for the plugin and the current article.
        /// </summary>
        private void GenerateColumns()
        {
            // ReSharper disable once CompareNonConstrainedGenericWithNull
            if (_model.Plugin != null)
            {
                // Columns are configured per article, so each article's grid can get a different
                // set. The article ID comes from _model, and the columns go into EntryGrid, so
                // this only works after the constructor has built the model and called
                // InitializeComponent.
                var columns =
                    _model.Plugin.ComponentConfiguration.GetEntryEditorColumns(_model.ArticleInfo.ID);

                foreach (EntryColumn entryColumn in columns)
                {
                    var col = new DataGridTextColumn
                                  {
                                      Header = entryColumn.HeaderText,
                                      Binding = entryColumn.Binding
                                  };

                    // A column ID is attached only when the configuration supplies a non-blank
                    // one; otherwise the column is added without an ID.
                    if (!String.IsNullOrWhiteSpace(entryColumn.ColumnID))
                    {
                        Common.Extensions.DataGridEx.SetColumnID(col, entryColumn.ColumnID);
                    }

                    // A style already in use is sealed and cannot take new setters. The column's
                    // existing setters are therefore copied into a fresh style, which then gets
                    // word wrapping and replaces the original.
                    var wrapWordStyle = new Style();

                        foreach (var setter in col.ElementStyle.Setters)
                        {
                            wrapWordStyle.Setters.Add(setter);
                        }

                        wrapWordStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));

                        col.ElementStyle = wrapWordStyle;

                    // Columns are appended in the order the configuration returns them.
                    this.EntryGrid.Columns.Add(col);

                }
            
            }

        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SubmissionEntryGrid"/> class.
        /// </summary>
        /// <param name="submissionEditorModel">
        /// The submission editor model.
        /// </param>
        /// <param name="articleInfo">
        /// The article info.
        /// </param>
        /// <param name="declarationArticles">
        /// The declaration articles. 
        /// </param>
        public SubmissionEntryGrid(SubmissionEditorModel submissionEditorModel, ArticleInfo articleInfo, ArticleInfo[] declarationArticles)
        {
            // The editor model is shared with the caller. Subscribing while loaded keeps ReadOnlyMode in
            // step when the submission's read-only state changes later.
            _submissionEditorModel = submissionEditorModel;
            this.Loaded += (s, a) =>
                {
                    _submissionEditorModel.PropertyChanged -= SubmissionEditorModelOnPropertyChanged;
                    _submissionEditorModel.PropertyChanged += SubmissionEditorModelOnPropertyChanged;
                    _model.ReadOnlyMode = _submissionEditorModel.IsReadOnly;
                };
            this.Unloaded += (s, a) => _submissionEditorModel.PropertyChanged -= SubmissionEditorModelOnPropertyChanged;

            // The grid model captures the submission, this article, the currently selected
            // declaration, its articles and the read-only flag as they are at construction. Only
            // IsReadOnly is propagated afterwards.
            _model = new SubmissionEntriesGridModel(
                _submissionEditorModel.Submission, 
                articleInfo, 
                _submissionEditorModel.SelectedDeclaration, 
                declarationArticles, 
                _submissionEditorModel.IsReadOnly);

            _model.PropertyChanged += ModelOnPropertyChanged;

            // InitializeComponent must come before GenerateColumns because it creates EntryGrid.
            // DataContext is set after the columns exist, so the Entries binding fills a grid
            // whose columns are already configured.
            this.InitializeComponent();

            this.GenerateColumns();

            this.DataContext = _model;

            this.Tag = articleInfo.ID;
        }

        /// <summary>
        /// The submission editor model on property changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void SubmissionEditorModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsReadOnly is forwarded; every other editor model change is ignored here. The
            // cast assumes the sender is the SubmissionEditorModel subscribed on Loaded.
            switch (e.PropertyName)
            {
                case "IsReadOnly":
                    _model.ReadOnlyMode = (sender as SubmissionEditorModel).IsReadOnly;
                    break;
            }
        }

        /// <summary>
        /// Handles model property changed events.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
            }
        }

        #region entry grid event handling

        /// <summary>
        /// Handle the grid loaded event. Provides an update chance to update the needed adorners.
        /// </summary>
        /// <param name="sender">Normal event sender.</param>
        /// <param name="e">Normal event arguments.</param>
        private void EntryGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Refresh the local data
            if (EntriesChanged != null)
            {
                // Listeners are notified before the selection is restored, so they can refresh
                // their data first. The event is null when nobody has subscribed.
                EntriesChanged();
            }

            // A selection kept in the editor model is reapplied by InternalID whenever the grid
            // loads. IsEntryEditingComplete is passed as selectCell, so it decides whether the
            // first cell of the selected row also gets keyboard focus.
            if (_submissionEditorModel.SelectedEntries.Count() > 0)
            {
                this.RestoreSelection(_submissionEditorModel.SelectedEntries.Select(i => i.InternalID).ToArray(), _submissionEditorModel.IsEntryEditingComplete);
            }
        }

        /// <summary>
        /// Handle the entry loading row 
        /// </summary>
        /// <param name="sender">Normal event sender.</param>
        /// <param name="e">Normal event arguments.</param>
        private void EntryGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Rows are only tagged once a declaration and its entries exist. Items that are not
            // PR3Entry are skipped.
            if (sender is DataGrid && _model != null && _model.Declaration != null &&
                _model.Entries != null)
            {
                var entry = e.Row.Item as PR3Entry;
                if (entry == null)
                {
                    return;
                }

                // The validation path is the entry's InternalID in brackets; for example, an ID of
                // E1 gives "[E1]". LoadingRow can fire again for a row, so the adorner is redrawn
                // only when the path actually changes.
                var validationPath = string.Format("[{0}]", entry.InternalID);
                if (PR3ValidationUI.GetValidationPath(e.Row) != validationPath)
                {
                    PR3ValidationUI.SetValidationPath(e.Row, validationPath);
                    PR3ValidationUI.UpdateRowAdorner(e.Row);
                }
            }
        }

        /// <summary>
        /// Handle the mouse double click.
        /// </summary>
        /// <param name="sender">Normal event sender.</param>
        /// <param name="e">Normal event arguments.</param>
        private void EntryGrid_RowDoubleClick(object sender, RoutedEventArgs e)
        {
            // The row style's EventSetter makes the row itself the sender. A double click opens
            // the editor for that single entry, with the same copy and validation handling as the
            // Edit command.
            var row = (DataGridRow)sender;
            if (row != null)
            {
                var entry = row.DataContext as PR3Entry;
                if (entry != null)
                {
                    this.EditEntry(entry);
                }
            }
        }

        /// <summary>
        /// Handles the grid select change event to refresh the UI.
        /// </summary>
        /// <param name="sender">Normal event sender.</param>
        /// <param name="e">Normal event arguments.</param>
        private void EntryGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The editor model's SelectedEntries is rebuilt from the grid's full current
            // selection, while AddedEntries holds only the rows newly selected by this change. The
            // grid model's list is updated incrementally from the added and removed items instead.
            // The foreach casts assume every item is a PR3Entry.
            _submissionEditorModel.SelectedEntries.Clear();
            _submissionEditorModel.AddedEntries.Clear();
            _submissionEditorModel.SelectedEntries.AddRange(EntryGrid.SelectedItems.Cast<IDeclarationData>());

            foreach (PR3Entry entry in e.AddedItems)
            {
                _submissionEditorModel.AddedEntries.Add(entry);
                _model.SelectedEntries.Add(entry);
            }

            foreach (PR3Entry entry in e.RemovedItems)
            {
                _model.SelectedEntries.Remove(entry);
            }

            // Selection drives the CanExecute handlers for moving, editing and removing, so the
            // toolbar buttons are asked to re-query now.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Handle the toolbar loading to configure the toolbar overflow button visibility..
        /// </summary>
        /// <param name="sender">Normal event sender.</param>
        /// <param name="e">Normal event arguments.</param>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // OverflowGrid and MainPanelBorder are looked up by name in the toolbar's template.
            // When a template lacks a part, FindName returns null and that step is skipped.
            // Otherwise the overflow area is always collapsed and the main panel's margin is set
            // to zero.
            var toolBar = sender as ToolBar;

            // Remove the toolbar overflow button when there is nothing in it

            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }

            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness();
            }
        }


        /// <summary>
        /// Reloads the grid model's entries from the submission, for when the submission's entries
        /// were changed outside this control.
        /// </summary>
        public void RefreshFromSubmission()
        {
            _model.RefreshEntries();
        }

        #endregion



        /// <summary>
        /// Counts the items in the grid's current view. The result is 0 before InitializeComponent
        /// has created EntryGrid.
        /// </summary>
        public int EntryCount
        {
            get
            {
                if (EntryGrid == null)
                {
                    return 0;
                }

                return EntryGrid.Items.Count;
            }
        }




        /// <summary>
        /// Refreshes the grid.
        /// </summary>
        public void Refresh()
        {
            // Items.Refresh rebuilds the view from the source list so reordered or renumbered
            // entries show. Sort then reapplies the current sort through DataGridEx.
            EntryGrid.Items.Refresh();

            this.Sort();
        }


        /// <summary>
        /// Resorts the data grid based upon the columns sort descriptions.
        /// </summary>
        private void Sort()
        {
            // Only the first sort description is reapplied. With none, the view keeps its source
            // order and nothing is done. SortDirection is cleared on every column before
            // DataGridEx.Sort is called.
            var sortDescription = EntryGrid.Items.SortDescriptions.Any() ? 
    new SortDescription?(EntryGrid.Items.SortDescriptions.First()) : default(SortDescription?);

            if (sortDescription != null)
            {
                foreach (var column in EntryGrid.Columns)
                {
                    column.SortDirection = null;
                }
                
                // ReSharper disable once PossibleInvalidOperationException
                Common.Extensions.DataGridEx.Sort(EntryGrid, sortDescription.Value);
            }
            
        }

        #region entry selection handling

        /// <summary>
        /// Restores the selection.
        /// </summary>
        /// <param name="selectedItemIds">The selected items.</param>
        ///  <param name="selectCell">When true the cell will be selected, otherwise just the row</param>
        private void RestoreSelection(string[] selectedItemIds, bool selectCell)
        {
            // Every grid item whose InternalID is in the list is selected, and IDs with no
            // matching item are ignored. An empty list leaves nothing selected and skips the
            // scrolling.
            EntryGrid.SelectedItems.Clear();

            var itemsToSelect = new List<IDeclarationData>();
            itemsToSelect.AddRange(EntryGrid.Items.OfType<IDeclarationData>().Where(i => selectedItemIds.Contains(i.InternalID)));
            foreach (var pr3Entry in itemsToSelect)
            {
                this.EntryGrid.SelectedItems.Add(pr3Entry);
            }

            // The scroll target is the selected item that comes first in the grid's current order,
            // not first in the ID array. For example, IDs [C, A] in a grid showing A, B, C scroll
            // to A.
            var entry = itemsToSelect.OrderBy(i => this.EntryGrid.Items.IndexOf(i)).FirstOrDefault();

            if (entry != null)
            {
                //// Force grid to update layout so that row visualization is available
                this.EntryGrid.UpdateLayout();

                //// workaround to move focus to last item so that the selected row is visible
                this.EntryGrid.ScrollIntoView(entry);

                // Focusing a cell needs realized row containers, which is why layout is updated
                // and the row is scrolled into view first. The cell chosen is column 0 of
                // SelectedIndex.
                if (selectCell)
                {
                    SelectCellByIndex(this.EntryGrid, this.EntryGrid.SelectedIndex, 0);
                }
            }
        }

        /// <summary>
        /// Selects a cell in a given row and column by index.
        /// </summary>
        /// <param name="dataGrid">The data grid with the cell to be selected.</param>
        /// <param name="rowIndex">The index of the cells row</param>
        /// <param name="columnIndex">The column index.</param>
        private static void SelectCellByIndex(DataGrid dataGrid, int rowIndex, int columnIndex)
        {
            // An out-of-range row, including -1 when nothing is selected, returns quietly. An
            // out-of-range column throws ArgumentException, so a grid with no columns throws for
            // column 0.
            if (rowIndex < 0 || rowIndex > (dataGrid.Items.Count - 1))
            {
                return;
            }

            if (columnIndex < 0 || columnIndex > (dataGrid.Columns.Count - 1))
            {
                throw new ArgumentException(String.Format("{0} is an invalid column index.", columnIndex));
            }

            // Get the item in the grid
            var rowItem = dataGrid.Items[rowIndex];
            // With row virtualization, a row that is off screen has no container yet. Scrolling it
            // into view realizes the row, so the second lookup can succeed.
            var row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row == null)
            {
                dataGrid.ScrollIntoView(rowItem);
                row = dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            }

            if (row != null)
            {
                var cell = GetCell(dataGrid, row, columnIndex);
                cell.Focus();
            }
        }

        /// <summary>
        /// Retrieves the cell for a given data grid row and column
        /// </summary>
        /// <param name="dataGrid">The data grid</param>
        /// <param name="rowContainer">Container which holds he cells for the given row</param>
        /// <param name="column">The column number</param>
        /// <returns>The DataGridCell if it was found</returns>
        private static DataGridCell GetCell(DataGrid dataGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                // The cells live inside the row's DataGridCellsPresenter. If the row's template
                // has not been applied yet, the presenter is missing, so ApplyTemplate builds it
                // and the search is repeated.
                DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);

                if (presenter == null)
                {
                    rowContainer.ApplyTemplate();
                    presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }

                if (presenter != null)
                {
                    // Cells can be virtualized by column too, so the column is scrolled into view
                    // before a second lookup. Null is returned when the row or its presenter
                    // cannot be found.
                    var cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    if (cell == null)
                    {
                        dataGrid.ScrollIntoView(rowContainer, dataGrid.Columns[column]);
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }

                    return cell;
                }

            }
            return null;
        }

        /// <summary>
        /// Gets the first child of a given type from a DependencyObject.
        /// </summary>
        /// <typeparam name="T">Type of the child object to find.</typeparam>
        /// <param name="obj">The object to start searching for children.</param>
        /// <returns>The child of the specified type if found</returns>
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth-first search in child order. Each child is tested before its own subtree is
            // searched, so the first match in that order is returned, or null when the subtree has
            // none. The object passed in is never tested itself.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }

                var childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }



        #endregion

        #region Add New Entry

        /// <summary>
        /// Executed to determine if add new entry command can be executed.
        /// </summary>
        /// <param name="sender">
        /// Command sender.
        /// </param>
        /// <param name="e">
        /// Execute routed event arguments.
        /// </param>
        private void CanExecuteAddNewEntryCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Availability comes entirely from the grid model's CanAddEntries, the same rule that
            // gates adding existing entries.
            e.CanExecute = _model.CanAddEntries;
            e.Handled = true;
        }

        /// <summary>
        /// Adds a new entry for the current submission.
        /// </summary>
        /// <param name="sender">
        /// Command sender.
        /// </param>
        /// <param name="e">
        /// Executed routed event arguments.
        /// </param>
        private void ExecuteAddNewEntryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Force the focus to the add new entry button so selections will respond correctly. This fixes a bug where 
            // selections did not correctly update without this fix etc.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), this.AddNewEntryButton);

            // The new entry is initialized for this plugin and article. Its number, state,
            // reporting period and INFCIRC are then taken from the declaration and submission, so
            // it matches its siblings.
            var entry = DataObjectInitializer.InitializeEntry(_model.Plugin, _model.ArticleInfo.ID, false);

            // Calculate the entry number
            entry.EntryNumber = _model.Declaration.Entries.Max(
                    en => en.EntryNumber == null ? default(int?) : en.EntryNumber + 1);
            // Max over nullable values skips nulls and yields null when no entry in the
            // declaration has a number, including when it has no entries; the new entry then gets
            // 1. For example, numbers 3, null and 7 give 8. The maximum is taken across all of the
            // declaration's entries, not just this article's.
            if (entry.EntryNumber == null)
            {
                entry.EntryNumber = 1;
            }

            entry.State = _model.Submission.State;
            entry.ReportingPeriodStart = _model.Declaration.ReportingPeriodStart;
            entry.ReportingPeriodEnd = _model.Declaration.ReportingPeriodEnd;
            entry.INFCIRC = _model.Declaration.INFCIRC;

            //// ERROR NOTE: enumeration was modified exception by CompoundFISEntry_Date1_B_1
            //// seems to be a problem with the article component when the databound settings
            //// are set. Might have something to do with the parent. Any algorithm that modififies
            //// or attemps to do any look up will bomb and cause a native exception without the 
            //// exception being captured by try/catch.
            //// possible race condition in native code.
            _model.Declaration.Entries.Add(entry);
            // After the entry joins the declaration, RefreshChildObjectData is called with the
            // submission and ForceRenumber renumbers the entries. This puts the new entry in
            // sequence before the editor opens.
            _model.Declaration.RefreshChildObjectData(_model.Submission);

            // force all entries whenever a new entry is added to be renumbered so the new one can immediately 
            // be resequenced and ready for editing.
            _model.ForceRenumber();

            // The entry's ID is recorded as a pending addition with EditorWindowManager. Removing
            // the entry later cancels this record through CancelPendingEntryAddition.
            Controls.Models.EditorWindowManager.AddPendingEntryAddition(new[] { entry.InternalID });
            // The new row is selected and its first cell focused before the editor opens, which
            // needs the entry to already be among the grid's items.
            this.RestoreSelectionAfterAdd(entry);
            // The editor gets a deep copy, never the entry shown in the grid. The copy carries the
            // submission and declaration IDs so its changes can be matched back to this
            // declaration. If the copy is null, no editor opens and EntriesChanged is not raised.
            var editingEntry = DataObjectInitializer.DeepCopyEntry(entry);
            if (editingEntry != null)
            {

                // All entries needs their parent data synchronized so changes can be reconciled
                editingEntry.SubmissionID = _model.Submission.InternalID;
                editingEntry.DeclarationNumber = _model.Declaration.DeclarationNumber;
                editingEntry.DeclarationID = _model.Declaration.InternalID;

                // Launch the editor for editing the entry
                EditorWindowManager.OpenEntryWindow(Window.GetWindow(this), editingEntry, true, false);

                if (this.EntriesChanged != null)
                {
                    this.EntriesChanged();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// The restore selection after add.
        /// </summary>
        /// <param name="entry">
        /// The pr 3 entry.
        /// </param>
        private void RestoreSelectionAfterAdd(PR3Entry entry)
        {
            // Finds the grid item whose InternalID is contained in the new entry's ID. First
            // throws InvalidOperationException if no item matches.
            var addedEntry = this.EntryGrid.Items.OfType<IDeclarationData>().Where(i => entry.InternalID.Contains(i.InternalID)).First();

            this.EntryGrid.SelectedItems.Clear();
            this.EntryGrid.SelectedItems.Add(addedEntry);

            //// Force grid to update layout so that row visualization is available
            this.EntryGrid.UpdateLayout();

            //// workaround to move focus to last item so that the selected row is visible
            this.EntryGrid.ScrollIntoView(addedEntry);

            // The selection is replaced by the one new row, which is scrolled to and whose first
            // cell gets focus.
            SelectCellByIndex(this.EntryGrid, this.EntryGrid.SelectedIndex, 0);
        }




        /// <summary>
        /// Raised with no arguments after entries are added or removed and when the grid loads, so
        /// listeners must read the models to see what changed.
        /// </summary>
        public event Action EntriesChanged;
        #endregion

        #region Add existing

        /// <summary>
        /// Can execute add existing entries command.
        /// </summary>
        /// <param name="sender">
        /// Command sender.
        /// </param>
        /// <param name="e">
        /// Executed routed event arguments.
        /// </param>
        private void CanExecuteAddExistingEntriesCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copying existing entries follows the same availability rule as adding a new one.
            e.CanExecute = _model.CanAddEntries;
            e.Handled = true;
        }


        /// <summary>
        /// Adds existing entries to this declaration article.
        /// </summary>
        /// <param name="sender">
        /// Command sender.
        /// </param>
        /// <param name="e">
        /// Executed routed event arguments.
        /// </param>
        private void ExecuteAddExistingEntriesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Copying existing entries needs the hosting window to be a SubmissionEditor; in any
            // other window the command does nothing.
            var parent = Window.GetWindow(this) as SubmissionEditor;
            if (parent == null)
            {
                return;
            }

            //// Prompt the user to select entries from another submission for this declaration
            var entriesToCopy = AddEntrySelection.Show(
                Window.GetWindow(this),
                _model.Declaration.DataTemplateCode,
                new[] { _model.ArticleInfo.ID },
                _model.Declaration.ReportingPeriodStart,
                _model.Declaration.ReportingPeriodEnd,
                _model.Submission.State,
                _model.Declaration.INFCIRC).ToArray();

            // The selection dialog offers only entries with this declaration's template code, this
            // article, and the same reporting period, state and INFCIRC. The chosen entries go to
            // the grid model first, then to the editor window, which is handed
            // AddExistingEntriesCallback to run afterwards.
            _model.AddEntries(entriesToCopy);

            parent.AddExistingEntries(entriesToCopy, _model.Declaration, this.AddExistingEntriesCallback);
            
            e.Handled = true;
        }

        /// <summary>
        /// Callback that handles the post async processing after adding existing entries from another submission by
        /// renumbering and restore the add entries to the selection.
        /// </summary>
        private void AddExistingEntriesCallback()
        {
            // Renumbering comes first, so the copied entries have their numbers before listeners
            // are notified and the selection is restored.
            _model.ForceRenumber();

            if (this.EntriesChanged != null)
            {
                this.EntriesChanged();
            }

            // AddedEntries holds the InternalIDs kept by the grid model. When it is empty, the
            // selection is left as it is.
            if (_model.AddedEntries.Count() > 0)
            {
                this.RestoreSelectionAfterAddExisting(_model.AddedEntries);
            }
        }

        /// <summary>
        /// The restore selection after add existing.
        /// </summary>
        /// <param name="entryIds">
        /// The entry ids.
        /// </param>
        private void RestoreSelectionAfterAddExisting(List<string> entryIds)
        {
            // The first ID decides which row is scrolled into view. Every ID must match a grid
            // item, since First throws otherwise. Matching checks whether the stored ID contains
            // the item's InternalID.
            var addedEntry = this.EntryGrid.Items.OfType<IDeclarationData>().Where(i => entryIds[0].Contains(i.InternalID)).First();

            this.EntryGrid.SelectedItems.Clear();
            foreach (var id in entryIds)
            {
                var entry = this.EntryGrid.Items.OfType<IDeclarationData>().Where(i => id.Contains(i.InternalID)).First();
                this.EntryGrid.SelectedItems.Add(entry);
            }

            //// Force grid to update layout so that row visualization is available
            this.EntryGrid.UpdateLayout();

            //// workaround to move focus to last item so that the selected row is visible
            this.EntryGrid.ScrollIntoView(addedEntry);

            // Focus goes to column 0 of SelectedIndex, which need not be the row that was scrolled
            // to when several entries are selected.
            SelectCellByIndex(this.EntryGrid, this.EntryGrid.SelectedIndex, 0);
        }

        #endregion
        #region Move Up

        /// <summary>
        /// The can move up can execute handler. This simply delegates to the model to evaluate the
        /// expression of whether the move up command can be executed or not.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CanMoveUpCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Moving rearranges the source list and renumbers it in source order. It is therefore
            // offered only when the grid shows ascending entry-number order or no sort at all. A
            // read-only submission disables it as well.
            if (_model.ReadOnlyMode || !IsGridSortedByEntryNumber())
            {
                e.CanExecute = false;
                e.Handled = true;
                return;
            }

            var firstItem = EntryGrid.Items.Cast<PR3Entry>().FirstOrDefault();
            // Allowed when something is selected and the top row is not part of the selection,
            // since the top row has nowhere to go. For example, selecting rows 2 and 4 of 5 is
            // allowed, but selecting rows 1 and 3 is not.
            e.CanExecute = firstItem != null &&
                EntryGrid.SelectedItems.Count > 0 && EntryGrid.SelectedItems.Contains(firstItem) == false;
            e.Handled = true;
        }

        /// <summary>
        /// The execute move up command.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ExecuteMoveUpCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Direction -1 shifts every selected entry up by one position.
            this.MoveSelectedItems(-1);

            //// Force the focus to the grid so arrow keys will work for navigation and users do not need to
            //// explicitly select the grid after they move items.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), EntryGrid);
            e.Handled = true;
        }

        #endregion
        #region Move Down

        /// <summary>
        /// The can move down can execute handler. This simply delegates to the model to evaluate the
        /// expression of whether the move down command can be executed or not.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CanMoveDownCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (_model.ReadOnlyMode || !IsGridSortedByEntryNumber())
            {
                e.CanExecute = false;
                e.Handled = true;
                return;
            }

            var entry = EntryGrid.Items.Cast<PR3Entry>().LastOrDefault();
            // Mirror of move up: the bottom row must not be selected, so every selected entry has
            // a row below it.
            e.CanExecute = entry != null &&
                EntryGrid.SelectedItems.Count > 0 && EntryGrid.SelectedItems.Contains(entry) == false;
            e.Handled = true;
        }

        /// <summary>
        /// The execute move down command.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ExecuteMoveDownCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Direction +1 shifts every selected entry down by one position.
            this.MoveSelectedItems(1);

            //// Force the focus to the grid so arrow keys will work for navigation and users do not need to
            //// explicitly select the grid after they move items.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), EntryGrid);
            e.Handled = true;
        }

        /// <summary>
        /// The move selected items.
        /// </summary>
        /// <param name="direction">
        /// The direction.
        /// </param>
        private void MoveSelectedItems(int direction)
        {
            // Works on the source list, not the view. If ItemsSource is not an IList<PR3Entry>,
            // nothing moves.
            var selectedEntries = _model.SelectedEntries.ToList();

            var entries = EntryGrid.ItemsSource as IList<PR3Entry>;
            if (entries == null)
            {
                return;
            }

            //// keep the entries in the same order as their positions
            selectedEntries = selectedEntries.OrderBy(entries.IndexOf).ToList();

            // The indexes are taken before anything is removed and sorted ascending.
            // selectedEntries is sorted the same way, so selectedIndexes[i] belongs to
            // selectedEntries[i].
            var selectedIndexes = selectedEntries.Select(entries.IndexOf).OrderBy(i => i).ToArray();

            ////Remove selected entries
            foreach (var entry in selectedEntries)
            {
                entries.Remove(entry);
            }

            ////reinsert it at destination position
            for (var i = 0; i < selectedIndexes.Length; i++)
            {
                // Example for direction -1 with A,B,C,D,E where B and D are selected: the indexes
                // are [1,3], and removing them leaves A,C,E. Inserting B at 0 gives B,A,C,E, then
                // D at 2 gives B,A,D,C,E. Inserting in ascending order keeps each position valid,
                // and the CanExecute checks keep every target inside the list.
                var itemIndex = selectedIndexes[i] + direction;
                entries.Insert(itemIndex, selectedEntries[i]);
            }

            //// force the renumber back for all of the entries back
            var usedNumbers =
                _model.Declaration.Entries.Where(
                    entry => entry.APArticle != _model.ArticleInfo.ID && entry.EntryNumber != null).Select(
                        entry => entry.EntryNumber.Value);

            // Numbering restarts at 1 in source order and skips numbers held by other articles'
            // entries in the declaration, so the new positions become the new entry numbers.
            this.RenumberItems(0, usedNumbers, false);

            ////HACK: get the editor to refresh its view to display the new sort order
            this.Refresh();


            // Button availability depends on positions, which have just changed.
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion
        #region Renumber

        /// <summary>
        /// Determines if the data grid is sorted by entry number.
        /// </summary>
        /// <returns>True if the grid is sorted by entry number, false if it is not</returns>
        private bool IsGridSortedByEntryNumber()
        {
            if (this.EntryGrid == null)
            {
                return false;
            }

            // More than one sort description means the order is not purely by entry number.
            if (this.EntryGrid.Items.SortDescriptions.Count > 1)
            {
                return false;
            }

            // An unsorted grid counts as sorted by entry number: with no descriptions,
            // FirstOrDefault yields a default SortDescription whose PropertyName is null and whose
            // Direction is Ascending. A sort on another property, or a descending sort, returns
            // false.
            var sortDescription = this.EntryGrid.Items.SortDescriptions.FirstOrDefault();

            if (sortDescription.PropertyName == null || sortDescription.PropertyName == "EntryNumber")
            {
                if (sortDescription.Direction == ListSortDirection.Ascending)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles the can renumber entries command.
        /// </summary>
        /// <param name="sender">Normal event sender.</param>
        /// <param name="e">Command execute routed event args.</param>
        private void CanRenumberEntriesCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _model.CanRenumberEntries;
            e.Handled = true;
        }

        /// <summary>
        /// Handles the execute renumber entries command.
        /// </summary>
        /// <param name="sender">Normal event sender.</param>
        /// <param name="e">Command execute routed event args.</param>
        private void ExecuteRenumberEntriesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike a move, this renumbers in the grid's displayed order, so whatever sort the
            // user chose becomes the new numbering. Numbers used by other articles of the
            // declaration are skipped.
            var usedNumbers =
                _model.Declaration.Entries.Where(
                    entry => entry.APArticle != _model.ArticleInfo.ID && entry.EntryNumber != null).Select(
                        entry => entry.EntryNumber.Value);

            //// force renumbering to 1
            this.RenumberItems(0, usedNumbers, true);

            //// Reset back to the first item for now, should eventually preserve selection if / when needed
            this.Refresh();
            // The selection is reset to the first row rather than kept.
            this.RestoreSelectionAfterRenumber();
            e.Handled = true;
        }

        /// <summary>
        /// Renumbers entries using the entry number.
        /// </summary>
        /// <param name="startingNumber">The starting number for the sequence.</param>
        /// <param name="usedNumbers">The used numbers in the sequence.</param>
        /// <param name="inSortOrder">
        /// When true the renumbering will be done in the data grids sort order, otherwise it will be based
        /// on the order of the original data items.
        /// </param>
        /// <returns>
        /// The last sequence number.
        /// </returns>
        private int RenumberItems(int startingNumber, IEnumerable<int> usedNumbers, bool inSortOrder)
        {
            // Example: startingNumber 0, usedNumbers {2,3} and three entries assign 1, 4 and 5,
            // and the method returns 5. With no entries, or when the source cast yields null,
            // startingNumber is returned unchanged. In source order the list is ItemsSource
            // itself; in sort order it is a snapshot of the view's items.
            var counter = startingNumber;
            var entries = !inSortOrder
                             ?
                                 EntryGrid.ItemsSource as IList<PR3Entry>
                             : 
                                 EntryGrid.Items.OfType<PR3Entry>().ToList();

            if (entries != null)
            {
                foreach (var entry in entries)
                {
                    counter++;
                    // usedNumbers is enumerated again on every check, so a deferred query is
                    // re-run each time. It excludes this article's entries, so numbers assigned
                    // here do not change its result.
                    while (usedNumbers.Contains(counter))
                    {
                        counter++;
                    }

                    entry.EntryNumber = counter;
                }
            }

            return counter;
        }

        /// <summary>
        /// The restore selection after renumber.
        /// </summary>
        private void RestoreSelectionAfterRenumber()
        {
            // An empty grid leaves the selection untouched. Otherwise the selection is replaced by
            // the top row, which is scrolled to and focused.
            if (EntryGrid.Items.Count > 0)
            {
                //// Select the first one.
                var selectItem = EntryGrid.Items[0];

                this.EntryGrid.SelectedItems.Clear();
                this.EntryGrid.SelectedItems.Add(selectItem);

                //// Force grid to update layout so that row visualization is available
                this.EntryGrid.UpdateLayout();

                //// workaround to move focus to last item so that the selected row is visible
                this.EntryGrid.ScrollIntoView(selectItem);

                SelectCellByIndex(this.EntryGrid, this.EntryGrid.SelectedIndex, 0);
            }
        }

        #endregion
        #region EditEntry

        /// <summary>
        /// The can execute edit entry command handler. This simply delegates to the model to evaluate the
        /// expression of whether the edit entry command can be executed or not.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CanEditEntryCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Whether Edit is available comes from the grid model's CanEditEntries.
            e.CanExecute = _model.CanEditEntries;
            e.Handled = true;
        }

        /// <summary>
        /// The execute edit entry command.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ExecuteEditEntryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Every selected row opens in its own editor window.
            this.EditEntry(EntryGrid.SelectedItems.Cast<PR3Entry>().ToArray());
            e.Handled = true;
        }

        /// <summary>
        /// Opens an editor for one or more entries.
        /// </summary>
        /// <param name="entries">The entries to edit</param>
        private void EditEntry(params PR3Entry[] entries)
        {
            // WARN_ON_ENTRY_EDIT is 10, so ten or more entries ask for confirmation first. For
            // example, 9 entries open straight away, 10 prompt, and Cancel opens none of them.
            if ((entries.Length >= WARN_ON_ENTRY_EDIT) &&
                (this.ConfirmToManyEntriesEdit(entries.Length) == false))
            {
                return;
            }

            foreach (var entry in entries)
            {
                // Each editor works on a deep copy, and entries whose copy is null are skipped.
                // The grid model's read-only mode is passed on to the editor.
                var editCopy = DataObjectInitializer.DeepCopyEntry(entry);
                if (editCopy != null)
                {
                    var editor = EditorWindowManager.OpenEntryWindow(Window.GetWindow(this), editCopy, false, _model.ReadOnlyMode);
                    var window = Window.GetWindow(this);

                    // apply latest validation results to the editor
                    if (window != null)
                    {
                        // The last validation results stored on the window are narrowed to this
                        // entry's InternalID and pushed into the new editor. A plain result
                        // collection is wrapped in a ValidationResultSet first. With no window or
                        // no stored results, the editor opens without them.
                        var valResults = PR3ValidationUI.GetLastValidationResults(window);
                        if (valResults != null)
                        {
                            var valResultSet = valResults as ValidationResultSet ?? new ValidationResultSet(valResults);
                            if (valResultSet != null)
                            {
                                PR3ValidationUI.UpdateInWindowValidationResults(
                                    editor,
                                    valResultSet.GetResultsForEntry(entry.InternalID));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prompt to confirm when more than the expected number of entries need to be edited.
        /// </summary>
        /// <param name="numberOfEntries">The number of entries to edit</param>
        /// <returns>True if we want to proceed editting, false if not.</returns>
        private bool ConfirmToManyEntriesEdit(int numberOfEntries)
        {
            // The entry count is formatted into the label text. The dialog defaults to OK, and
            // only OK proceeds.
            var message = string.Format(FormLabels.EditLargeNumberOfEntries, numberOfEntries);
            var result = MessageBox.Show(
                Window.GetWindow(this),
                message,
                FormLabels.EditEntries,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question,
                MessageBoxResult.OK,
                Common.Extensions.MessageBoxStyleHelper.OkToEdit());

            return (result == MessageBoxResult.OK);
        }

        #endregion

        #region RemoveEntry

        /// <summary>
        /// Handles the can remove entry command.
        /// </summary>
        /// <param name="sender">Normal event sender.</param>
        /// <param name="e">Command execute routed event args.</param>
        private void CanExecuteRemoveEntryCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Whether Remove is available comes from the grid model's CanRemoveEntries.
            e.CanExecute = _model.CanRemoveEntries;
            e.Handled = true;
        }

        /// <summary>
        /// Handles the execute remove entry command.
        /// </summary>
        /// <param name="sender">Normal event sender.</param>
        /// <param name="e">Command execute routed event args.</param>
        private void ExecuteRemoveEntryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The XAML binds the Remove button's CommandParameter to the model's SelectedEntries.
            // If the parameter is not an IEnumerable<PR3Entry>, nothing happens. ToList takes a
            // snapshot before anything is removed.
            var selection = e.Parameter as IEnumerable<PR3Entry>;
            if (selection == null)
            {
                return;
            }

            var entriesToRemove = selection.ToList();
            // IDs are captured up front so their pending-addition records can be cancelled after
            // the entries are gone.
            var internalIdToRemove = entriesToRemove.Select(en => en.InternalID).ToArray();
            // Singular or plural texts are chosen by count. Only Cancel stops the removal; any
            // other dialog result continues.
            if (MessageBox.Show(
                    entriesToRemove.Count > 1 ? FormLabels.RemoveDeclarationEntriesMessage : FormLabels.RemoveDeclarationEntryMessage, 
                    entriesToRemove.Count > 1 ? FormLabels.RemoveDeclarationEntries : FormLabels.RemoveDeclarationEntry,
                    MessageBoxButton.OKCancel, 
                    MessageBoxImage.Question,
                    MessageBoxResult.OK,
                    Common.Extensions.MessageBoxStyleHelper.OkToRemove()) == MessageBoxResult.Cancel)
            {
                e.Handled = true;
                return;
            }

            //// Ensures that handling will continue to work after the data item is deleted.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), RemoveEntryButton);

            // The order of steps is: remove the entries, renumber the rest, cancel
            // pending-addition records for the removed IDs, notify listeners, and only then
            // restore the selection on the shorter grid.
            _model.RemoveEntries(entriesToRemove);
            _model.ForceRenumber();
            EditorWindowManager.CancelPendingEntryAddition(internalIdToRemove);

            if (this.EntriesChanged != null)
            {
                this.EntriesChanged();
            }

            RestoreSelectionAfterRemove();
            e.Handled = true;
        }

        /// <summary>
        /// The restore selection after remove.
        /// </summary>
        private void RestoreSelectionAfterRemove()
        {
            // The top row is added to whatever the grid still has selected. With an empty grid
            // nothing happens.
            if (this.EntryGrid.Items.Count > 0)
            {
                //// Select the first one.
                var selectItem = this.EntryGrid.Items[0];
                this.EntryGrid.SelectedItems.Add(selectItem);

                //// Force grid to update layout so that row visualization is available
                this.EntryGrid.UpdateLayout();

                //// workaround to move focus to last item so that the selected row is visible
                this.EntryGrid.ScrollIntoView(selectItem);

                SelectCellByIndex(this.EntryGrid, this.EntryGrid.SelectedIndex, 0);
            }
        }

        #endregion


    }
}
