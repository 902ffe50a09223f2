/*
 * A WPF DataGrid that saves and restores per-column content filters as JSON, and lets users show
 * or hide columns from a header context menu. Columns are matched by a ColumnID attached property.
 * LoadFilters checks every "$type" in the JSON against the filter types before it deserializes,
 * then sets the filters and makes the DataGridExtensions filter host re-evaluate through
 * reflection. Column visibility is driven by ColumnToggle objects, which are rebuilt whenever
 * Columns changes or the header menu opens; each toggle writes its Enabled and ToggleState into
 * dictionaries on the grid, so a rebuilt toggle starts from the same values. An enable request for
 * a column that has no toggle yet is queued and applied on the next rebuild, and toggle changes
 * are mirrored onto an injected toggle list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using DataGridExtensions;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.ComponentModel;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public partial class CustomizableDataGrid : DataGrid
    {
        /// <summary>
        /// Empty argument array passed to the reflected parameterless EvaluateFilter call.
        /// </summary>
        private static readonly object[] NO_PARAMETERS = new object[0];
        /// <summary>
        /// Filter host taken from DataGridFilter.GetFilter; cached by ForceFilterRefresh once it is
        /// found.
        /// </summary>
        private DataGridFilterHost _host = null;
        /// <summary>
        /// Cached reflected EvaluateFilter method; stays null until the lookup succeeds.
        /// </summary>
        private MethodInfo _hostRefresh = null;
        /// <summary>
        /// The same list instance is cleared and refilled on every rebuild, so ColumnToggles always
        /// returns the latest set.
        /// </summary>
        private List<ColumnToggle> _columnToggles = new List<ColumnToggle>();
        /// <summary>
        /// Enabled requests for column IDs that had no toggle when SetColumnEnabled was called.
        /// </summary>
        private List<PendingColumnStatus> _pendingStatuses = new List<PendingColumnStatus>();
        /// <summary>
        /// Keyed by column ID so a value outlives toggle rebuilds; the ColumnToggle constructor
        /// reads it and treats a missing key as true.
        /// </summary>
        internal Dictionary<string, bool> columnEnabled = new Dictionary<string, bool>();
        /// <summary>
        /// Same scheme as columnEnabled, for the show/hide state chosen by the user.
        /// </summary>
        internal Dictionary<string, bool> columnToggleState = new Dictionary<string, bool>();
  
        public CustomizableDataGrid() : base()
        {
            this.InitializeComponent();
            this.HeadersVisibility = DataGridHeadersVisibility.Column;

            // Passing null rebuilds the toggles and applies pending statuses without binding any
            // menu.
            this.Columns.CollectionChanged += (sender, args) =>
            {
                // update ColumnToggle objects whenever the columns collection changes and raise PropertyChanged, if needed, on new/replaced data
                this.PopulateColumnToggleMenu(null);
            };
        }

        /// <summary>
        /// One saved entry: a column ID paired with its filter.
        /// </summary>
        public struct SavedFilterValue
        {
            public string ID { get; set; }
            public IContentFilter Filter { get; set; }
        }

        /// <summary>
        /// Only columns that have both an IContentFilter and a non-blank ID are written.
        /// TypeNameHandling.All stores each concrete filter type, so the filters can be restored as
        /// the same types.
        /// </summary>
        public string SaveFilters()
        {
            var list = new List<SavedFilterValue>();
            foreach (var column in this.Columns)
            {
                var filter = DataGridFilterColumn.GetFilter(column) as IContentFilter;
                var id = column.GetColumnID();
                if (filter != null && !string.IsNullOrWhiteSpace(id))
                    list.Add(new SavedFilterValue { ID = id, Filter = filter });
            }
            return JsonConvert.SerializeObject(list, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All
            });
        }

        /// <summary>
        /// Returns null for an unknown ID or a filter that is not an IContentFilter; with duplicate
        /// IDs the first column wins.
        /// </summary>
        public IContentFilter GetFilter(string columnId)
        {
            var column = this.Columns.FirstOrDefault(c => c.GetColumnID() == columnId);
            if (column == null)
                return null;
            return DataGridFilterColumn.GetFilter(column) as IContentFilter;
        }

        /// <summary>
        /// An unknown ID is ignored; the refresh makes the rows re-filter at once.
        /// </summary>
        public void SetFilter(string columnId, IContentFilter filter)
        {
            var column = this.Columns.FirstOrDefault(c => c.GetColumnID() == columnId);
            if (column == null)
                return;
            DataGridFilterColumn.SetFilter(column, filter);
            this.ForceFilterRefresh();
        }

        /// <summary>
        /// Creates a JSON string for serialization of DataGrid filters for multiple columns
        /// The Dictionary key is the column ID and value is the IContentFilter object
        /// </summary>
        public static string CreateFilterString(Dictionary<string, DataGridExtensions.IContentFilter> data)
        {
            // Writes the same format as SaveFilters, so the result can be passed to LoadFilters,
            // which skips entries whose filter is null.
            var list = new List<SavedFilterValue>();
            foreach (var element in data)
                list.Add(new SavedFilterValue { ID = element.Key, Filter = element.Value });
            return JsonConvert.SerializeObject(list, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All
            });
        }

        public void LoadFilters(string serializedFilters)
        {
            List<SavedFilterValue> filters = null;
            // Blank input leaves the current filters as they are.
            if (string.IsNullOrWhiteSpace(serializedFilters))
                return;
            try
            {
                // Every "$type" must name an accepted type before deserializing. Both this
                // exception and a JsonReaderException from JToken.Parse derive from JsonException,
                // so malformed JSON and rejected types are both logged and change nothing.
                if (!string.IsNullOrWhiteSpace(serializedFilters) && !HasOnlyFilterTypes(JToken.Parse(serializedFilters)))
                    throw new JsonSerializationException("Unexpected type in DataGrid filters");
                filters = JsonConvert.DeserializeObject<List<SavedFilterValue>>(serializedFilters, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All
                });
            }
            catch (JsonException ex)
            {
                LoggingWrapper.Warn($"Error deserializing DataGrid filters: {serializedFilters}", ex);
            }
            // Null after a logged failure, or when the JSON is the literal null.
            if (filters == null)
                return;
            // Columns with no saved entry keep their current filter; with duplicate saved IDs the
            // first entry is used.
            foreach (var column in this.Columns)
            {
                var colId = column.GetColumnID();
                var savedFilter = filters.Where(f => f.ID == colId);
                if (savedFilter.Any() && savedFilter.First().Filter != null)
                    DataGridFilterColumn.SetFilter(column, savedFilter.First().Filter);
            }
            this.ForceFilterRefresh();
        }

        /// <summary>
        /// Recursive walk: an object without "$type" passes, and one with it passes only if the
        /// value is a string that IsFilterType accepts. Children covers properties, values and
        /// array items, so nested filters inside "$values" are checked too.
        /// </summary>
        private static bool HasOnlyFilterTypes(JToken token)
        {
            var obj = token as JObject;
            if (obj != null)
            {
                var typeToken = obj["$type"];
                if (typeToken != null && (typeToken.Type != JTokenType.String || !IsFilterType((string)typeToken)))
                    return false;
            }
            return token.Children().All(HasOnlyFilterTypes);
        }

        /// <summary>
        /// Accepts SavedFilterValue, List&lt;SavedFilterValue&gt; and any type assignable to
        /// IContentFilter. Type.GetType can throw for some names even with throwOnError false, so
        /// any exception counts as a rejection.
        /// </summary>
        private static bool IsFilterType(string typeName)
        {
            Type type;
            try
            {
                type = Type.GetType(typeName, false);
            }
            catch (Exception)
            {
                return false;
            }
            return type != null
                && (type == typeof(SavedFilterValue)
                    || type == typeof(List<SavedFilterValue>)
                    || typeof(IContentFilter).IsAssignableFrom(type));
        }

        /// <summary>
        /// The lookup runs until it succeeds. If no host exists yet it returns without caching, so
        /// a later call tries again. An exception inside EvaluateFilter arrives wrapped in
        /// TargetInvocationException and is logged, not rethrown.
        /// </summary>
        public void ForceFilterRefresh()
        {
            if (_hostRefresh == null)
            {
                // only do once first time
                if (_host == null)
                    _host = DataGridFilter.GetFilter(this);
                if (_host == null)
                    return;
                var t = _host.GetType();
                _hostRefresh = t.GetMethod("EvaluateFilter", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod); // type is internal
            }
            if (_hostRefresh != null)
            {
                try
                {
                    _hostRefresh.Invoke(_host, CustomizableDataGrid.NO_PARAMETERS);
                }
                catch (TargetInvocationException ex)
                {
                    LoggingWrapper.Error($"Error calling EvaluateFilter on type {_hostRefresh.DeclaringType.FullName}", ex);
                }
            }
        }

        /// <summary>
        /// Reset all toggle states to "true" for all columns (defalt state after DataGrid instantiation)
        /// </summary>
        public void ResetColumnToggleStates()
        {
            // Clearing the dictionary makes toggles created later default to true; setting
            // ToggleState on the existing toggles writes true entries back.
            this.columnToggleState.Clear();
            foreach (var ct in ColumnToggles)
            {
                ct.ToggleState = true;
                ct.Refresh();
            }
        }

        /// <summary>
        /// Get the list of all known columns (populated when the Header context menu is invoked)
        /// </summary>
        public IEnumerable<ColumnToggle> ColumnToggles
        {
            // Empty until the first rebuild; holds the toggles from the most recent one.
            get { return this._columnToggles; }
        }

        /// <summary>
        /// Sets IsVisible for all columns (probably for Window driven events like WindowState.Normal/WindowState.Maximized)
        /// </summary>
        public void RefreshColumnVisibility()
        {
            // Re-applies the computed visibility to each column that has a toggle.
            foreach (var ct in ColumnToggles)
                ct.Refresh();
        }

        private void ColumnHeader_ContextMenuOpening(object sender, RoutedEventArgs e)
        {
            var header = sender as DataGridColumnHeader;
            // Only a column header's menu is filled; other senders are ignored.
            if (header == null)
                return;
            this.PopulateColumnToggleMenu(header.ContextMenu);
        }

        private void PopulateColumnToggleMenu(ContextMenu contextMenu)
        {
            // Order matters: pending statuses can match only the toggles just built. The menu is
            // bound last so it shows their final state.
            this._columnToggles.Clear();
            this._columnToggles.AddRange(this.GetSubscribedColumnToggles());
            this.ApplyPendingStatuses();
            if (contextMenu != null)
            {
                // The same list instance is assigned again, so ItemsSource is cleared first to
                // make the menu re-read it.
                contextMenu.ItemsSource = null;
                contextMenu.ItemsSource = this.ColumnToggles;
            }
        }

        /// <summary>
        /// A status is applied once a toggle with its ID exists. Unmatched statuses stay queued for
        /// later rebuilds.
        /// </summary>
        private void ApplyPendingStatuses()
        {
            foreach (var pendingStatus in this._pendingStatuses)
            {
                var match = this.ColumnToggles.Where(ct => ct.ColumnID == pendingStatus.ColumnID).FirstOrDefault();
                if (match != null)
                {
                    match.Enabled = pendingStatus.Enabled;
                    pendingStatus.Handled = true;
                }
            }
            // remove handled statuses
            this._pendingStatuses.RemoveAll(s => s.Handled);
        }

        /// <summary>
        /// Applied at once when a toggle exists. Otherwise it is queued with one entry per ID, and
        /// the latest value wins.
        /// </summary>
        public void SetColumnEnabled(string columnId, bool enabled)
        {
            var match = this.ColumnToggles.Where(ct => ct.ColumnID == columnId).FirstOrDefault();
            if (match != null)
            {
                match.Enabled = enabled;
            }
            else
            {
                var status = this._pendingStatuses.Where(s => s.ColumnID == columnId).FirstOrDefault();
                if (status == null)
                {
                    status = new PendingColumnStatus { ColumnID = columnId };
                    this._pendingStatuses.Add(status);
                }
                status.Enabled = enabled;
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps it attached once. The iterator is lazy, so
        /// toggles are subscribed only while AddRange enumerates them. Null entries from columns
        /// without an ID are dropped.
        /// </summary>
        private IEnumerable<ColumnToggle> GetSubscribedColumnToggles()
        {
            foreach (var ct in GetColumnToggles().Where(ct => ct != null))
            {
                ct.PropertyChanged -= this.ColumnToggle_PropertyChanged;
                ct.PropertyChanged += this.ColumnToggle_PropertyChanged;
                yield return ct;
            }
        }

        /// <summary>
        /// Creates a fresh toggle per column, ordered by DisplayIndex, and yields null for columns
        /// without an ID. Each creation also sets its column's visibility. Toggles returned here
        /// are not subscribed to PropertyChanged.
        /// </summary>
        public IEnumerable<ColumnToggle> GetColumnToggles()
        {
            return from c in this.Columns
                   orderby c.DisplayIndex
                   select ColumnToggle.Create(this, c);
        }

        /// <summary>
        /// External list kept in sync by ColumnToggle_PropertyChanged; null until SetColumnToggles
        /// is called.
        /// </summary>
        private List<ColumnToggle> _injectedColumnToggles;
        public IEnumerable<ColumnToggle> InjectedColumnToggles
        {
            get { return this._injectedColumnToggles; }
        }

        public void SetColumnToggles(List<ColumnToggle> columnToggles)
        {
            _injectedColumnToggles = columnToggles;
            // Copies ToggleState from each injected toggle to the current toggle with the same ID,
            // which updates that column's visibility.
            foreach (var columnToggle in _injectedColumnToggles)
            {
                var match = _columnToggles.FirstOrDefault(c => c.ColumnID == columnToggle.ColumnID);
                if (match != null)
                    match.ToggleState = columnToggle.ToggleState;
            }
        }

        /// <summary>
        /// Only ToggleState and ReadyToPersist are mirrored, and only when an injected toggle has
        /// the same ID; other property names are ignored.
        /// </summary>
        private void ColumnToggle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_injectedColumnToggles == null)
                return;
            var ct = sender as ColumnToggle;
            var match = _injectedColumnToggles.FirstOrDefault(c => c.ColumnID == ct.ColumnID);
            switch (e.PropertyName)
            {
                case "ToggleState":
                    if (match != null)
                        match.ToggleState = ct.ToggleState;
                    break;
                case "ReadyToPersist":
                    if (match != null)
                        match.ReadyToPersist = ct.ReadyToPersist;
                    break;
            }
        }
    }

    /// <summary>
    /// Toggle capably object to manage visibility of a column
    /// </summary>
    public class ColumnToggle : PropertyChangeBase, ICommand
    {
        /// <summary>
        /// Wraps one grid column and computes its visibility from Enabled and ToggleState.
        /// </summary>
        private DataGridColumn _column;
        private CustomizableDataGrid _grid;
        private bool _enabled;
        private bool _toggleState;
        private bool _readyToPersist;

        /// <summary>
        /// Column title
        /// </summary>
        public string Name
        {
            get
            {
                // Null when the header is not a string, such as a UI element.
                string title = null;
                if (this._column != null)
                    title = this._column.Header as string;
                return title;
            }
        }

        /// <summary>
        /// Determines if the toggle enabled. Used to render the checkbox enabled status
        /// </summary>
        public bool Enabled
        {
            get { return this._enabled; }
            set
            {
                this._enabled = value;
                // Recorded by column ID so a rebuilt toggle for the same column starts from this
                // value.
                if (this.ColumnID != null) this._grid.columnEnabled[this.ColumnID] = value;
                OnPropertyChanged("Enabled");
                this.Refresh();
            }
        }

        /// <summary>
        /// Access the current column visibility status
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // Reports the column's actual visibility as last set by Refresh, not ToggleState.
                return this._column != null && this._column.Visibility == Visibility.Visible;
            }
        }

        public bool HideInToggleMenu
        {
            get
            {
                // False without a column; otherwise reads the column's attached flag.
                return this._column != null && CustomizableDataGridColumn.GetHideInToggleMenu(_column);
            }
        }

        /// <summary>
        /// Determines if the column is visible or not, however this is unrelated to the DataGrid.IsVisible property
        /// </summary>
        public bool ToggleState
        {
            get { return _toggleState; }
            set
            {
                this._toggleState = value;
                // Recorded by column ID, like Enabled.
                if(ColumnID != null) this._grid.columnToggleState[this.ColumnID] = value;
                OnPropertyChanged("ToggleState");
                this.Refresh();
            }
        }

        /// <summary>
        /// Column ColumnID
        /// </summary>
        public string ColumnID
        {
            get
            {
                string id = null;
                if (_column != null)
                    id = this._column.GetColumnID();
                return id;
            }
        }

        /// <summary>
        /// Column DisplayIndex
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                // int.MaxValue when there is no column, which places such a toggle last in any
                // sort by this value.
                int id = int.MaxValue;
                if (_column != null)
                    id = this._column.DisplayIndex;
                return id;
            }
        }

        /// <summary>
        /// Creates a new ColumnToggle instance for a DataGridColumn, if the column has a valid columnID
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public static ColumnToggle Create(CustomizableDataGrid grid, DataGridColumn column)
        {
            // Returns null for a blank ID; GetSubscribedColumnToggles drops such nulls.
            if (grid == null || column == null || string.IsNullOrWhiteSpace(column.GetColumnID()))
                return null;
            return new ColumnToggle(grid, column);
        }

        private ColumnToggle(CustomizableDataGrid grid, DataGridColumn column)
        {
            this._grid = grid;
            this._column = column;
            // Enabled is set first while ToggleState is still false, so the first Refresh
            // collapses the column; the next line sets ToggleState and shows it again if both are
            // true.
            this.Enabled = !this._grid.columnEnabled.ContainsKey(ColumnID) || this._grid.columnEnabled[ColumnID];// default is true
            this.ToggleState = !this._grid.columnToggleState.ContainsKey(ColumnID) || this._grid.columnToggleState[ColumnID]; // default is true
        }

        #region ICommand

        /// <summary>
        /// Always executable; CanExecuteChanged is never raised.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Flips based on the column's real visibility. A visible column gets ToggleState false and
        /// a hidden one gets true, even when it stays collapsed because Enabled is false.
        /// </summary>
        public void Execute(object parameter)
        {
            this.ToggleState = this._column.Visibility != Visibility.Visible;
            // Setting false and then true raises two notifications ending in true on every
            // execute, and ColumnToggle_PropertyChanged mirrors both onto the injected toggle.
            this.ReadyToPersist = false;
            this.ReadyToPersist = true;
        }

        #endregion

        /// <summary>
        /// Visible only when Enabled and ToggleState are both true; every other combination
        /// collapses the column.
        /// </summary>
        public void Refresh()
        {
            if (this.Enabled)
            {
                if (this.ToggleState)
                {
                    this._column.Visibility = Visibility.Visible;
                }
                else
                {
                    this._column.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this._column.Visibility = Visibility.Collapsed;
            }
            OnPropertyChanged("IsVisible"); // update menu enabled status
        }

        public bool ReadyToPersist
        {
            get { return this._readyToPersist; }
            set
            {
                this._readyToPersist = value;
                OnPropertyChanged("ReadyToPersist");
            }
        }
    }

    /// <summary>
    /// A queued enable request; ApplyPendingStatuses sets Handled once it is applied, then removes
    /// it.
    /// </summary>
    public class PendingColumnStatus
    {
        public string ColumnID { get; set; }
        public bool Enabled { get; set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Attached properties that mark grid columns for filter saving and the toggle menu.
    /// </summary>
    public static class CustomizableDataGridColumn
    {
        /// <summary>
        /// No default value is registered, so it reads as null; columns without an ID are skipped
        /// by SaveFilters and get no toggle.
        /// </summary>
        public static readonly DependencyProperty ColumnIDProperty =
            DependencyProperty.RegisterAttached("ColumnID",
                typeof(string),
                typeof(CustomizableDataGridColumn));

        public static void SetColumnID(DataGridColumn column, string value)
        {
            column.SetValue(ColumnIDProperty, value);
        }

        public static string GetColumnID(DataGridColumn column)
        {
            return column.GetValue(ColumnIDProperty) as string;
        }

        /// <summary>
        /// Registered without metadata, so the default is false.
        /// </summary>
        public static readonly DependencyProperty HideInToggleMenuProperty =
            DependencyProperty.RegisterAttached("HideInToggleMenu",
                typeof(bool),
                typeof(CustomizableDataGridColumn));

        public static void SetHideInToggleMenu(DataGridColumn column, bool value)
        {
            column.SetValue(HideInToggleMenuProperty, value);
        }

        public static bool GetHideInToggleMenu(DataGridColumn column)
        {
            // The cast does not fail on unset columns because the default is false, not null.
            return (bool)column.GetValue(HideInToggleMenuProperty);
        }
    }
}
