/*
 * Lets the user edit a working copy of the lookup manager's combined data, one list-type table at
 * a time, and writes the edits to the internal lookup file only when SaveChanges is called. Edits
 * and deletions go into two pending lists keyed by table ID and primary key; the editor dialogs
 * feed AddOrChangeRow and then DetectPrimaryKeyChanges, and the Remove button and Delete key feed
 * AttemptDelete. When a deleted or renamed entry hides a value from another lookup file, that
 * value is put back into the copy. SaveChanges applies deletions before additions, rebuilds the
 * manager, takes a fresh copy and saves the internal file if HasChanges is set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Xceed.Wpf.Toolkit;
using DataGridEx = Teltera.SG.ProtocolReporter3.Controls.Common.Extensions.DataGridEx;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class LookupDataSettings : ISettingsWindowSection, INotifyPropertyChanged
    {
        /// <summary>
        /// Adds a new Lookup table entry
        /// </summary>
        public static readonly RoutedCommand AddLookupItemCommand = new RoutedCommand();

        /// <summary>
        /// Deletes a Lookup table entry (doesn't remove entries outside the internal lookup file)
        /// </summary>
        public static readonly RoutedCommand DeleteLookupItemCommand = new RoutedCommand();

        /// <summary>
        /// Dependency property indicating that one or more of the lookups are changed
        /// </summary>
        public static readonly DependencyProperty HasChangesProperty =
            DependencyProperty.Register(
                "HasChanges", typeof (bool), typeof (LookupDataSettings), new PropertyMetadata(default(bool))
            );

        /// <summary>
        /// Tracks edit mode changes
        /// </summary>
        private readonly List<LookupTableChange> _additionsAndChanges = new List<LookupTableChange>();

        /// <summary>
        /// Tracks deletions
        /// </summary>
        private readonly List<LookupTableChange> _deletions = new List<LookupTableChange>();
        
        /// <summary>
        /// Contains a copied table of lookups
        /// </summary>
        private LookupTableCollection _copiedData;

        /// <summary>
        /// The list of keys used to generated the lookup keys
        /// </summary>
        private ObservableCollection<LookupDataKey> _lookupKeys;
        /// <summary>
        /// The key of the currently selected lookup table
        /// </summary>
        private LookupDataKey _selectedKey;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public LookupDataSettings()
        {
            // InitializeComponent runs first so the visual tree exists either way; without an
            // initialized manager the constructor returns early, leaving _copiedData null and no
            // Loaded handler attached.
            InitializeComponent();
            if (!LookupManager.IsInitialized)
            {
                return;
            }
            // Grid edits go to this copy, not to the manager's data, until SaveChanges replays the
            // pending lists; the Loaded handler replaces the copy after a Rebuild.
            _copiedData = LookupManager.Current.Data.Copy();
            HasChanges = false;
            Loaded += LookupDataSettings_Loaded;
        }

        /// <summary>
        /// Resets all lookup data of a list to its original value
        /// </summary>
        private void ResetListLookupData(LookupTable lt)
        {
            // ToList takes a snapshot because rows are removed from the same table inside the
            // loop, and changing a DataTable's rows while enumerating them throws.
            foreach (var dr in lt.Data.AsEnumerable().ToList())
            {
                // Rows whose __SOURCE__ holds a string came from a lookup file and are kept; any
                // other value, such as DBNull, marks the row for deletion.
                if (!(dr["__SOURCE__"] is string))
                {
                    //it's not an override of an existing value, so delete it
                    DeleteRow(dr, lt.ID);
                    // DeleteRow only records the pending deletion and reads the key through the
                    // row's table, so it runs while the row is still in the table; the row leaves
                    // the copy here.
                    lt.Data.Rows.Remove(dr);
                }
            }
            // HasChanges is set even when no row was removed.
            OnPropertyChanged("LookupData");
            HasChanges = true;
        }

        /// <summary>
        /// Walks every table in the copy, including tables that are not of list type and so never
        /// appear in the key list.
        /// </summary>
        private void ResetAllLookupData()
        {
            foreach (var lt in _copiedData)
            {
                ResetListLookupData(lt);
            }
        }

        /// <summary>
        /// Resetting happens through the Reset button; this interface member leaves the control
        /// unchanged.
        /// </summary>
        public void ResetSettings()
        {
        }

        /// <summary>
        /// When the control is loaded, sets the list of lookup keys
        /// </summary>
        private void LookupDataSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuild before copying so each load starts from the current lookup files; the
            // existing LookupKeys instance is refilled in place, so the ListBox binding keeps the
            // same collection.
            LookupManager.Current.Rebuild();
            _copiedData = LookupManager.Current.Data.Copy();
            InitializeLookupKeys(LookupKeys);
            // Setting SelectedIndex flows through the TwoWay binding into SelectedKey, which makes
            // the grid bind LookupData for the first list.
            if (LookupKeyListBox.Items.Count > 0)
            {
                LookupKeyListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Change to indicate whether the lookups have been modified
        /// </summary>
        public bool HasChanges
        {
            get { return (bool) GetValue(HasChangesProperty); }
            set { SetValue(HasChangesProperty, value); }
        }

        /// <summary>
        /// Saves all lookup changes to the lookup file
        /// </summary>
        public bool SaveChanges()
        {
            // Pending changes are applied to the manager's internal data, not to the working copy;
            // the copy is only what the grid shows.
            LookupTableCollection internalData = LookupManager.Current.InternalData;
            //do deletions first so that re-adding matching data will work
            foreach (var ltc in _deletions)
            {
            	var lt = internalData[ltc.TableName];
                // Find uses the string key recorded at delete time. A key with no row in the
                // internal data, such as one defined only in another file, is skipped.
                var dr = lt.Data.Rows.Find(ltc.PrimaryKey);
                if (dr == null)
                {
                    continue;
                }
                // Example: renaming "A" to "B" queues a deletion of "A" and a change for "B", so
                // "A" is removed here and "B" is added below.
                lt.Data.Rows.Remove(dr);
            }
            _deletions.Clear();

            //now do all adds and edits
            foreach (var ltc in _additionsAndChanges)
            {
            	var lt = internalData[ltc.TableName];
                // ltc.Row is a live row of the working copy, not a snapshot, so it carries the
                // latest edits made to that entry.
                DataRow dr = lt.Data.Rows.Find(ltc.PrimaryKey);
                bool add = false;
                if (dr == null)
                {
                    add = true;
                    dr = lt.Data.NewRow();
                }

                // Values are copied by the internal table's column names, so the working-copy row
                // needs every one of those columns or the indexer throws.
                foreach (DataColumn c in lt.Data.Columns)
                {
                    dr[c.ColumnName] = ltc.Row[c.ColumnName];
                }

                if (add)
                {
                    // A new row is added only after it is filled, so the primary key constraint
                    // checks the final key.
                    lt.Data.Rows.Add(dr);
                }
            }
            _additionsAndChanges.Clear();
            //update the Lookup Manager and internal copy
            LookupManager.Current.Rebuild();
            // After Rebuild, the fresh copy replaces the old one, so later edits start from the
            // saved state.
            _copiedData = LookupManager.Current.Data.Copy();
            if (PropertyChanged != null)
            {
                //force a single update in order to update the bindings with the new source as well as the type
                PropertyChanged(this, new PropertyChangedEventArgs("LookupData"));
            }
            // The internal data above is changed in memory regardless; only the file write depends
            // on HasChanges.
            if (HasChanges)
            {
                LookupManager.Current.SaveInternalLookupFile();
            }
            HasChanges = false;
            // Always returns false, whether or not anything was saved.
            return false;
        }

        /// <summary>
        /// The currently selected lookup table used by the data editor
        /// </summary>
        public LookupDataKey SelectedKey
        {
            get { return _selectedKey; }
            set
            {
                // LookupDataKey does not override equality, so this is a reference comparison;
                // another key object with the same ID still raises both notifications. The
                // LookupData notification makes the grid rebind and regenerate its columns.
                var changed = _selectedKey != value;
                _selectedKey = value;
                if (changed)
                {
                    OnPropertyChanged("SelectedKey");
                    OnPropertyChanged("LookupData");
                }
            }
        }

        /// <summary>
        /// List keys used by this lookup data settings control
        /// </summary>
        public ObservableCollection<LookupDataKey> LookupKeys
        {
            get
            {
                // Created and filled on first access, usually by the ListBox binding; the Loaded
                // handler later refills this same instance.
                if (_lookupKeys == null)
                {
                    _lookupKeys = new ObservableCollection<LookupDataKey>();
                    InitializeLookupKeys(_lookupKeys);
                }
                return _lookupKeys;
            }
            
        }

        /// <summary>
        /// Initializes the lookup key list from the LookupManager file
        /// </summary>
        /// <param name="lookupKeys">Lookup key list to initialize</param>
        private void InitializeLookupKeys(ObservableCollection<LookupDataKey> lookupKeys)
        {
            // Clearing and refilling in place keeps the bound collection instance. Only Editable
            // tables are offered, sorted by DisplayName, and TemplateID is always null.
            lookupKeys.Clear();
            var keys =
                from ld in LookupManager.Current.Data
                where ld.LookupType == LookupTableType.Editable
                select
                    new LookupDataKey()
                    {
                        DisplayName = ld.DisplayName,
                        ID = ld.ID,
                        TemplateID = null
                    };
            foreach (var key in keys.OrderBy(ldk => ldk.DisplayName))
            {
                lookupKeys.Add(key);
            }
        }

        /// <summary>
        /// The data, in tabular form, indexed by the SelectedKey
        /// </summary>
        public DataTable LookupData
        {
            get
            {
                // Null when no list is selected; otherwise the table from the working copy, so the
                // grid edits the copy.
                return SelectedKey == null ? null : _copiedData[SelectedKey.ID].Data;
            }
        }

        /// <summary>
        /// Adds or changes a row
        /// </summary>
        /// <param name="editedRow">The new row</param>
        /// <param name="originalRow">The row being replaced, or null if the item is new</param>
        private void AddOrChangeRow(DataRow editedRow, DataRow originalRow)
        {
            // Only the first primary key column is used, read as a string; a non-string or empty
            // key makes the method return without adding or recording anything.
            var primaryKey = editedRow[LookupData.PrimaryKey[0].ColumnName] as string;
            if (string.IsNullOrEmpty(primaryKey))
            {
                return;
            }
            // Example: editing "B" and renaming it to "A" while another row "A" exists removes
            // that other "A" from the copy, so the add or copy below does not break the key
            // constraint. The ReferenceEquals check keeps the row being edited.
            var existingRow = LookupData.Rows.Find(primaryKey);
            if (existingRow != null && ! ReferenceEquals(existingRow, originalRow))
            {
                //there is already a row with this primary key - delete it
                LookupData.Rows.Remove(existingRow);
            }
            
            DataRow r;
            if (originalRow == null)
            {
                // Rows.Add accepts only a detached row created by this table, so editedRow has to
                // come from LookupData.NewRow.
                LookupData.Rows.Add(editedRow);
                r = editedRow;
            }
            else
            {
                // For an edit, the existing row object stays in the table and is the one tracked,
                // so the grid's DataRowView keeps pointing at it.
                DataGridEx.CopyRowInto(editedRow, originalRow);
                r = originalRow;
            }

            //track the original source of the row (not preserved in originalRow in the event that
            //originalRow was not null and was modified)
            if (string.IsNullOrEmpty(r["__PREVIOUS_SOURCE__"] as string))
            {
                // GetOverriddenValue looks in the other lookup files, so the recorded previous
                // source names a file other than the internal one.
                OverriddenValue prevSource = GetOverriddenValue(SelectedKey.ID, primaryKey);
                if (prevSource != null)
                {
                    r["__PREVIOUS_SOURCE__"] = prevSource.Row["__SOURCE__"];
                }
            }

            //cleanup old tracked changelists
            _additionsAndChanges.RemoveAll(ltc => ltc.TableName == SelectedKey.ID && ltc.PrimaryKey == primaryKey);
            _deletions.RemoveAll(ltc => ltc.TableName == SelectedKey.ID && ltc.PrimaryKey == primaryKey);
            //mark new value
            _additionsAndChanges.Add(
                new LookupTableChange() {TableName = SelectedKey.ID, PrimaryKey = primaryKey, Row = r}
            );
            HasChanges = true;
        }

        /// <summary>
        /// Runs after AddOrChangeRow. A null original key means a new entry, and an unchanged key
        /// means no rename. Example: renaming "A" to "B" where another file defines "A" drops
        /// pending changes under "A", queues its deletion and puts that file's "A" back into the
        /// copy.
        /// </summary>
        private void DetectPrimaryKeyChanges(string tableId, string originalPrimaryKey, string newPrimaryKey)
        {
            if (originalPrimaryKey == null || originalPrimaryKey == newPrimaryKey)
            {
                return;
            }
            _additionsAndChanges.RemoveAll(
                ltc => ltc.TableName == tableId && ltc.PrimaryKey == originalPrimaryKey
            );
            _deletions.Add(
                new LookupTableChange() { TableName = tableId, PrimaryKey = originalPrimaryKey }
            );
            // By now the edited row already holds the new key, so restoring a row under the old
            // key does not clash with the primary key constraint.
            RevertToOriginalValue(tableId, originalPrimaryKey);
            HasChanges = true;
        }

        /// <summary>
        /// Searches every lookup file except the internal data for a table with this ID that holds
        /// the key, and picks the one LookupManager.Rebuild merges last, so the one in effect
        /// (merged by descending Priority). Returns null when no file
        /// qualifies. Row is the row in that file, not a copy.
        /// </summary>
        public static OverriddenValue GetOverriddenValue(string tableId, string primaryKey)
        {
            LookupTableCollection prevSource = LookupManager.Current.LookupFileData
                .Where(
                    lfd =>
                        ! ReferenceEquals(lfd, LookupManager.Current.InternalData) 
                        &&  lfd.Contains(tableId)
                        && lfd[tableId].Data.Rows.Find(primaryKey) != null
                )
                .OrderByDescending(lfd => lfd.Priority)
                .LastOrDefault();
            if (prevSource != null)
            {
                return new OverriddenValue()
                {
                    File = prevSource,
                    PrimaryKey = primaryKey,
                    TableName = tableId,
                    Row = prevSource[tableId].Data.Rows.Find(primaryKey)
                };
            }

            return null;
        }

        /// <summary>
        /// If the original value was an override, reverts to it and marks the key as changed
        /// </summary>
        /// <param name="originalValue">The original value</param>
        private void RevertToOriginalValue(OverriddenValue originalValue)
        {
            // A null value means nothing is hidden behind the entry, so nothing is restored.
            // Callers must first remove or rename the row holding the key, or Rows.Add throws a
            // ConstraintException.
            if (originalValue != null)
            {
                var r = _copiedData[originalValue.TableName].Data.NewRow();
                foreach (DataColumn c in _copiedData[originalValue.TableName].Data.Columns)
                {
                    // Copied by the working table's column names, so the file's table needs each
                    // of them.
                    r[c] = originalValue.Row[c.ColumnName];
                }
                // Set after the copy loop so it overrides the copied value; a string __SOURCE__
                // also makes ResetListLookupData keep this row.
                r["__SOURCE__"] = originalValue.File.Filename;
                _copiedData[originalValue.TableName].Data.Rows.Add(r);

                // Picks the file merged just before this one (LookupManager.Rebuild merges by
                // descending Priority) that also holds the key, or null when there is none.
                var mergeOrder = LookupManager.Current.LookupFileData.OrderByDescending(lfd => lfd.Priority).ToList();
                var prevSource = mergeOrder
                                    .Take(mergeOrder.IndexOf(originalValue.File))
                                    .Where
                                    (
                                        lfd => lfd.Contains(originalValue.TableName)
                                            && lfd[originalValue.TableName].Data.Rows.Find(originalValue.PrimaryKey) != null
                                    )
                                    .Select(lfd => lfd.Filename)
                                    .LastOrDefault();
                r["__PREVIOUS_SOURCE__"] = prevSource;
                // The restored row is not added to any pending list; it only shows the other
                // file's value in the copy.
                HasChanges = true;
            }
        }

        private void RevertToOriginalValue(string tableId, string primaryKey)
        {
            OverriddenValue prevSource = GetOverriddenValue(tableId, primaryKey);
            RevertToOriginalValue(prevSource);
        }

        /// <summary>
        /// Only records the deletion; the caller removes the row. An empty key records nothing.
        /// Repeated deletions of one key are harmless on save, because Find returns null after the
        /// first removal.
        /// </summary>
        private void DeleteRow(DataRow data, string tableId)
        {
            var primaryKey = data[data.Table.PrimaryKey[0].ColumnName] as string;
            if (string.IsNullOrEmpty(primaryKey))
            {
                return;
            }
            //clean up old tracked changed collections
            _additionsAndChanges.RemoveAll(ltc => ltc.TableName == tableId && ltc.PrimaryKey == primaryKey);
            _deletions.Add(new LookupTableChange() { TableName = tableId, PrimaryKey = primaryKey });
            HasChanges = true;
        }

        /// <summary>
        /// Copies the grid's row style without its EventSetters, so the confirmation dialog's rows
        /// do not open the editor on double-click or delete on the Delete key. Returns null when
        /// the grid has no row style.
        /// </summary>
        public Style CreateRowStyleForConfirmationBox()
        {
            if (LookupDataGrid.RowStyle == null)
            {
                return null;
            }
            var newStyle = new Style(typeof(DataGridRow));
            //lose the event setters (mouse double click, key down)
            foreach (var setterBase in LookupDataGrid.RowStyle.Setters)
            {
                if (setterBase is EventSetter)
                {
                    continue;
                }
                newStyle.Setters.Add(setterBase);
            }
            foreach (var triggerBase in LookupDataGrid.RowStyle.Triggers)
            {
                newStyle.Triggers.Add(triggerBase);
            }
            return newStyle;
        }

        /// <summary>
        /// Builds a standalone one-row table with the same column names and types, so the dialog
        /// shows the row without binding to the lookup file's table. No constraints or keys are
        /// copied.
        /// </summary>
        public static DataView CreateTableForConfirmationBox(DataRow row)
        {
            var source = new DataTable();
            foreach (DataColumn column in row.Table.Columns)
            {
                source.Columns.Add(column.ColumnName, column.DataType);
            }
            var r = source.NewRow();
            foreach (DataColumn column in row.Table.Columns)
            {
                r[column.ColumnName] = row[column];
            }
            source.Rows.Add(r);
            return source.AsDataView();            
        }

        /// <summary>
        /// A column object can belong to only one grid, so text and template columns are rebuilt
        /// with the same header and binding or template. Other column types and columns with an
        /// empty header are dropped; for example, the __PREVIOUS_SOURCE__ column has an empty
        /// header and is left out.
        /// </summary>
        public IEnumerable<DataGridColumn> CreateColumnsForConfirmationBox()
        {
            return LookupDataGrid.Columns
                .Select(
                    c =>
                    {
                        var textColumn = c as DataGridTextColumn;
                        if (textColumn != null)
                        {
                            return new DataGridTextColumn()
                            {
                                Header = c.Header,
                                Binding = textColumn.Binding
                            } as DataGridColumn;
                        }

                        var templateColumn = c as DataGridTemplateColumn;
                        if (templateColumn != null)
                        {
                            return new DataGridTemplateColumn()
                            {
                                Header = c.Header,
                                CellTemplate = templateColumn.CellTemplate
                            };
                        }

                        return null;
                    }
                )
                .Where(c => c != null && ! string.IsNullOrWhiteSpace(c.Header as string) && c != null)
                .ToList();
        }

        public IEnumerable<ISettingsWindowSection> AllSections { get; set; }

        /// <summary>
        /// Replaces the working copy without a Rebuild and leaves the pending lists as they are.
        /// </summary>
        public void RefreshLookupData()
        {
            _copiedData = LookupManager.Current.Data.Copy();
            OnPropertyChanged("LookupData");
        }

        public void RefreshSettings()
        {
            /* Do nothing, because it doesn't have any settings */
        }

        /// <summary>
        /// Property changed handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Calls PropertyChanged which is a callback hookup for data bindings.
        /// </summary>
        /// <param name="property">The property being changed.</param>
        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Reformats columns: creates readonly columns for reserved names and tags the primary key column
        /// </summary>
        private void LookupDataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            //Do we need to create a special column for this reserved name?
            if (LookupStructure.IsReservedName(e.PropertyName))
            {
                //create a readonly column
                var newColumn = new DataGridTextColumn()
                {
                    Header = e.PropertyName == "__SOURCE__" ? FormLabels.Source : string.Empty,
                    Binding = new Binding(e.PropertyName)
                    {
                        Converter =
                            e.PropertyName == "__SOURCE__"
                                ? new Common.Converters.SourceDisplayNameConverter()
                                : new Common.Converters.PreviousSourceDisplayNameConverter()
                    },
                    IsReadOnly = true
                };
                //Mark the column as such
                DataGridEx.SetColumnID(newColumn, e.PropertyName);
                // Replacing e.Column and returning skips the key tagging below. SetColumnID tags
                // the column because one reserved column has an empty header and cannot be found
                // by it.
                e.Column = newColumn;
                return;
            }
            //Tag the primary key column
            var textColumn = e.Column as DataGridTextColumn;
            if (textColumn != null)
            {
                // Generated columns bind by column name, so the binding path identifies the first
                // primary key column, whose header gets FormLabels.KeyTag. PropertyChanged pushes
                // each keystroke straight into the DataRow.
                if (LookupData.PrimaryKey[0].ColumnName == ((Binding) textColumn.Binding).Path.Path)
                {
                    e.Column.Header
                        = string.Format("{0} {1}", LookupData.PrimaryKey[0].ColumnName, FormLabels.KeyTag);
                }
                ((Binding) textColumn.Binding).UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                ((Binding) textColumn.Binding).Mode = BindingMode.TwoWay;
            }

            //Replace checkbox columns
            var checkboxColumn = e.Column as DataGridCheckBoxColumn;
            if (checkboxColumn != null)
            {
                // The checkbox column is replaced with the extension's result, keeping its width
                // and header.
                e.Column
                    = ((Binding) checkboxColumn.Binding).CreateBoolCheckboxColumn(
                        checkboxColumn.Width,
                        checkboxColumn.Header as string
                    );
            }
        }

        //move special columns to the end
        private void LookupDataGrid_AutoGeneratedColumns(object sender, System.EventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid == null)
            {
                return;
            }

            // __SOURCE__ is moved last, then __PREVIOUS_SOURCE__ is moved last, which shifts the
            // others; the columns end in the order ..., source, previous source.
            var sourceColumn =
                grid.Columns.Where(c => c.GetColumnID() == "__SOURCE__").FirstOrDefault();
            sourceColumn.DisplayIndex = grid.Columns.Count - 1;

            var prevSourceColumn =
                grid.Columns.Where(c => c.GetColumnID() == "__PREVIOUS_SOURCE__").FirstOrDefault();
            prevSourceColumn.DisplayIndex = grid.Columns.Count - 1;
        }

        private void ExportLookupFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Exports the working copy, including edits not yet saved.
            var dialog = new ExportLookupFile(_copiedData);
            dialog.ShowDialog(Window.GetWindow(this));
        }

        //Edits the row and detects a primary key change, in the case of a rename
        private void LookupDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the row through the row style's EventSetter; items that are not
            // DataRowViews are ignored.
            var row = sender as DataGridRow;
            if (row == null)
            {
                return;
            }
            var rowV = row.Item as DataRowView;
            if (rowV == null)
            {
                return;
            }
            var original = rowV.Row;
            var editor
                = new LookupDataRowEditor(SelectedKey.ID, SelectedKey.DisplayName.Trim(), LookupData, original, this);
            var dialog = editor.ShowDialog(Window.GetWindow(this));
            if (dialog.HasValue && dialog.Value)
            {
                // The order matters: AddOrChangeRow first writes the new key into the original
                // row, which frees the old key for DetectPrimaryKeyChanges to restore an
                // overridden value; in the reverse order that restore would hit a duplicate key.
                // Items.Refresh redraws rows changed in place.
                AddOrChangeRow(editor.EditRow, editor.OriginalRow);
                DetectPrimaryKeyChanges(SelectedKey.ID, editor.OriginalPrimaryKey, editor.NewPrimaryKey);
                LookupDataGrid.Items.Refresh();
            }
        }

        private void CanExecuteAddLookupItemCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Add is enabled only while a list is selected; Handled stops the routed search here.
            e.CanExecute = SelectedKey != null;
            e.Handled = true;
        }

        private void ExecuteAddLookupItemCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // A null original row makes the editor create a new entry; the result goes through the
            // same two steps as a double-click edit.
            var editor = new LookupDataRowEditor(SelectedKey.ID, SelectedKey.DisplayName.Trim(), LookupData, null, this);
            var dialog = editor.ShowDialog(Window.GetWindow(this));
            if (dialog.HasValue && dialog.Value)
            {
                AddOrChangeRow(editor.EditRow, editor.OriginalRow);
                DetectPrimaryKeyChanges(SelectedKey.ID, editor.OriginalPrimaryKey, editor.NewPrimaryKey);
                LookupDataGrid.Items.Refresh();
            }
            e.Handled = true;
        }

        private void CanExecuteDeleteLookupItemCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Remove is enabled only while a row is selected.
            e.CanExecute
                = LookupDataGrid.SelectedItem is DataRowView;
            e.Handled = true;
        }

        private void ExecuteDeleteLookupItemCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // e.Handled is set only once a delete was attempted; the early returns leave the
            // command unhandled.
            var view = LookupDataGrid.SelectedItem as DataRowView;
            if (view == null)
            {
                return;
            }
            var data = view.Row;
            if (data == null)
            {
                return;
            }
            AttemptDelete(data);
            e.Handled = true;
        }

        private void LookupDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var row = sender as DataGridRow;
            if (row == null)
            {
                return;
            }
            var rowV = row.Item as DataRowView;
            if (rowV == null)
            {
                return;
            }
            var data = rowV.Row;
            // Delete on a focused row takes the same path as the Remove button; Handled keeps the
            // DataGrid from acting on the key itself. Other keys pass through.
            if (e.Key == Key.Delete)
            {
                AttemptDelete(data);
                e.Handled = true;
            }
        }

        private void AttemptDelete(DataRow row)
        {
            // When another file defines the key, the user sees that file's row and is told it will
            // be restored. After confirmation the steps run in a fixed order: queue the deletion,
            // remove the row from the copy, then restore, because the restored row reuses the same
            // key. Example: deleting "A" found in both the internal file and file F queues
            // deletion of "A" and the copy then shows F's "A".
            var primaryKey = row[LookupData.PrimaryKey[0]] as string;
            var originalValue = GetOverriddenValue(SelectedKey.ID, primaryKey);
            if (originalValue == null)
            {
                if (! PromptForNormalDelete(primaryKey))
                {
                    return;
                }
            }
            else
            {
                if (! PromptForOverriddenDelete(primaryKey, originalValue.Row))
                {
                    return;
                }
            }
            DeleteRow(row, SelectedKey.ID);
            LookupData.Rows.Remove(row);
            RevertToOriginalValue(originalValue);
        }

        private bool PromptForNormalDelete(string primaryKey)
        {
            var result
                = MessageBox.Show(
                    string.Format(FormLabels.LookupDataRowDeleteWarning, primaryKey, SelectedKey.DisplayName.Trim()),
                    FormLabels.RemoveLookupItem,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question,
                    MessageBoxResult.OK,
                    MessageBoxStyleHelper.OkToRemove()
                );
            // OK is the default button; only OK confirms.
            return result == MessageBoxResult.OK;
        }

        private bool PromptForOverriddenDelete(string primaryKey, DataRow row)
        {
            var dialog
                = new RemoveLookupDataDialog
                (
                    string.Format(
                        FormLabels.LookupDataDeleteRestoreWarning,
                        primaryKey, SelectedKey.DisplayName.Trim()
                    ),
                    CreateTableForConfirmationBox(row),
                    CreateColumnsForConfirmationBox(),
                    CreateRowStyleForConfirmationBox()
                );
            dialog.ShowDialog(Window.GetWindow(this));
            // Built from the other file's row; only the OK result confirms.
            return dialog.ClearData == RemoveLookupDataDialog.ClearDataResult.OK;
        }

        private void ResetLookupData_OnClick(object sender, RoutedEventArgs e)
        {
            // ClearAll resets every table in the copy and ClearThis only the selected list; both
            // change only the copy and the pending lists until SaveChanges.
            e.Handled = true;
            var dialog = new ClearLookupDataDialog(SelectedKey == null ? string.Empty : SelectedKey.DisplayName.Trim());
            dialog.ShowDialog(Window.GetWindow(this));
            if (dialog.ClearData == ClearLookupDataDialog.ClearDataResult.ClearAll)
            {
                ResetAllLookupData();
            }
            else if (dialog.ClearData == ClearLookupDataDialog.ClearDataResult.ClearThis && SelectedKey != null)
            {
                ResetListLookupData(_copiedData[SelectedKey.ID]);
            }
        }

        /// <summary>
        /// An item in the key ListBox: ID indexes the working copy, and DisplayName is shown and
        /// used for sorting.
        /// </summary>
        public class LookupDataKey
        {
            public string DisplayName { get; set; }
            public string ID { get; set; }
            public string TemplateID { get; set; } 
        }

        /// <summary>
        /// A pending change keyed by table ID and primary key. Row is set only for additions and
        /// changes and points to the live working-copy row; deletions leave it null.
        /// </summary>
        private class LookupTableChange
        {
            public string TableName { get; set; }
            public string PrimaryKey { get; set; }
            public DataRow Row { get; set; }
        }

        /// <summary>
        /// A value hidden behind an entry: File is the lookup file that holds it, and Row belongs
        /// to that file's table.
        /// </summary>
        public class OverriddenValue
        {
            public LookupTableCollection File;
            public string PrimaryKey;
            public string TableName;
            public DataRow Row;
        }
    }
}
