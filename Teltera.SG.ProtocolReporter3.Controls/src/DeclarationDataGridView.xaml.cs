/*
 * The data manager's grid of entries or submissions. Its rows come from the DeclarationData of
 * the inherited DataContext. Selection changes, opening (double click, Enter, context menu) and
 * deleting (Delete key, context menu) are raised as events for the host to carry out, as are the
 * bulk status and entry type changes of the context menu. Transfer export, agency export and the
 * detail reports of the selection are run here. The host announces data changes beforehand
 * (RememberSelectedItems, UpdatedItemsToBeSelected, ItemToBeSelectedAfterDelete); the selection
 * is put back once the new rows are bound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DataGridExtensions;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for DeclarationDataGridView.xaml
    /// </summary>
    public partial class DeclarationDataGridView : UserControl
    {
        /// <summary>
        /// Raised on every selection change, including the ones made by ApplySelectionAfterRebind.
        /// </summary>
        public event EventHandler<DeclarationDataSelectedEventArgs> SelectedItemsChanged;
        public event EventHandler<DeclarationDataSelectedEventArgs> OpenSelectedItems;
        public event EventHandler<DeclarationDataSelectedEventArgs> DeleteSelectedItems;
        /// <summary>
        /// The bulk changes are only raised here; the host applies them to the listed records.
        /// </summary>
        public event Action<IEnumerable<PR3Entry>, PR3EntryStatus> OnEntryStatusChange;
        public event Action<IEnumerable<PR3Submission>, PR3SubmissionStatus> OnSubmissionStatusChange;
        public event Action<IEnumerable<PR3Entry>, PR3EntryType> OnEntryTypeChange;

        /// <summary>
        /// IDs to select, or the row index to select, once the rows have been rebound.
        /// </summary>
        private string[] _idsToSelect;
        /// <summary>
        /// A value of -1 means no index. ApplySelectionAfterRebind uses the ids when they are set
        /// and falls back to the index only otherwise.
        /// </summary>
        private int _indexToSelect = -1;

        private readonly MenuItem _editMenuItem, _deleteMenuItem, _entryStatusMenu, _submissionStatusMenu, _entryTypeMenu,
            _exportMenuItem, _agencyExportMenuItem, _entryReportMenuItem, _submissionReportMenuItem;

        public DeclarationDataGridView()
        {
            InitializeComponent();

            // The context menu is built here: the grid is a XAML class of its own, so elements
            // inside it cannot carry names.
            var menu = new ContextMenu();
            menu.Opened += ContextMenu_Opened;
            // Edit and Delete raise the same events as double click, Enter and the Delete key,
            // each carrying the current selection.
            menu.Items.Add(_editMenuItem = CreateMenuItem(MenuResources.DataManagerGrid_Edit, () => Raise(OpenSelectedItems)));
            menu.Items.Add(_deleteMenuItem = CreateMenuItem(MenuResources.DataManagerGrid_Delete, () => Raise(DeleteSelectedItems)));
            menu.Items.Add(new Separator());
            // The submenu headers get no click action; their items are filled in below.
            menu.Items.Add(_entryStatusMenu = CreateMenuItem(MenuResources.DataManagerGrid_BulkEntryStatusChange, null));
            menu.Items.Add(_submissionStatusMenu = CreateMenuItem(MenuResources.DataManagerGrid_BulkStatusChange, null));
            menu.Items.Add(_entryTypeMenu = CreateMenuItem(MenuResources.DataManager_BulkEntryTypeChange, null));
            menu.Items.Add(new Separator());
            menu.Items.Add(_exportMenuItem = CreateMenuItem(MenuResources.DataManagerGrid_ExportSelected, ExportSelected));
            menu.Items.Add(_agencyExportMenuItem = CreateMenuItem(MenuResources.DataManagerGrid_AgencyExportSelected, AgencyExportSelected));
            menu.Items.Add(_entryReportMenuItem = CreateMenuItem(MenuResources.DataManager_EntryReport, ExecuteEntryReportOnSelected));
            menu.Items.Add(_submissionReportMenuItem = CreateMenuItem(MenuResources.DataManager_SubmissionReport, ExecuteSubmissionReportOnSelected));
            DeclarationDataGrid.ContextMenu = menu;

            // One item per enum value, labelled by Describe. The foreach variable is fresh on each
            // turn, so each item raises its own status.
            foreach (PR3EntryStatus status in Enum.GetValues(typeof(PR3EntryStatus)))
                _entryStatusMenu.Items.Add(CreateMenuItem(Describe(status), () => RaiseEntryStatusChange(status)));
            foreach (PR3SubmissionStatus status in Enum.GetValues(typeof(PR3SubmissionStatus)))
                _submissionStatusMenu.Items.Add(CreateMenuItem(Describe(status), () => RaiseSubmissionStatusChange(status)));
            _entryTypeMenu.Items.Add(CreateMenuItem(MenuResources.DataManager_BulkEntryType_Update, () => RaiseEntryTypeChange(PR3EntryType.Update)));
            _entryTypeMenu.Items.Add(CreateMenuItem(MenuResources.DataManager_BulkEntryType_NoChange, () => RaiseEntryTypeChange(PR3EntryType.NoChange)));
        }

        #region state set by the host

        public IList SelectedItems
        {
            get { return DeclarationDataGrid.SelectedItems; }
        }

        /// <summary>
        /// True when the grid lists entries, false for submissions.
        /// </summary>
        public bool IsEntry
        {
            // The answer comes from the rows themselves, so an empty or unbound grid counts as
            // submissions and shows the submission menu items.
            get { return DeclarationDataGrid.ItemsSource != null && DeclarationDataGrid.ItemsSource.OfType<PR3Entry>().Any(); }
        }

        /// <summary>
        /// When true, the column filters are cleared once the next rows are bound.
        /// </summary>
        public bool ClearFiltersOnChange { get; set; }

        /// <summary>
        /// When true, the grid takes the keyboard focus once the next rows are bound.
        /// </summary>
        public bool FocusOnDeclarationDataGrid { get; set; }

        public void RememberSelectedItems()
        {
            // The selected rows are kept by InternalID, so the same records are selected again
            // after rebinding even when the new rows are different objects.
            SelectAfterRebind(SelectedItems.OfType<IDeclarationData>().Select(d => d.InternalID).ToArray(), -1);
        }

        public void UpdatedItemsToBeSelected(IList<IDeclarationData> updatedData)
        {
            // A null list clears the selection after rebinding, because an empty id array matches
            // no row.
            SelectAfterRebind(updatedData == null ? new string[0] : updatedData.Select(d => d.InternalID).ToArray(), -1);
        }

        /// <summary>
        /// After a delete the row that took the place of the first deleted row is selected.
        /// </summary>
        public void ItemToBeSelectedAfterDelete(string[] deletedIds)
        {
            var rows = DeclarationDataGrid.Items.OfType<IDeclarationData>().ToList();
            // Gives the index of the first row whose id was deleted, or -1 when none matches or
            // deletedIds is null, in which case nothing is selected. Rows A,B,C,D with B and C
            // deleted give 1, which is D after the rebind.
            var first = rows.FindIndex(d => deletedIds != null && deletedIds.Contains(d.InternalID));
            SelectAfterRebind(null, first);
        }

        private void SelectAfterRebind(string[] ids, int index)
        {
            // Each call overwrites the pending request, so only the last request made before the
            // rebind is applied.
            _idsToSelect = ids;
            _indexToSelect = index;
            // The host reassigns DeclarationData right after this call; bindings update at once,
            // so a Background dispatch runs when the new rows are in.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ApplySelectionAfterRebind));
        }

        private void ApplySelectionAfterRebind()
        {
            // The flag is reset once it is used, so later rebinds keep the user's filters.
            if (ClearFiltersOnChange)
            {
                ClearFiltersOnChange = false;
                foreach (var column in DeclarationDataGrid.Columns)
                    DataGridFilterColumn.SetFilter(column, null);
                DeclarationDataGrid.ForceFilterRefresh();
            }

            // The rows are read from Items after any filter reset above.
            var rows = DeclarationDataGrid.Items.OfType<IDeclarationData>().ToList();
            var select = new List<IDeclarationData>();
            // The ids take precedence over the index. The index is clamped to the last row: rows
            // A,B,C with C deleted give index 2, which becomes 1 after the rebind to A,B, so B is
            // selected.
            if (_idsToSelect != null)
                select.AddRange(rows.Where(d => _idsToSelect.Contains(d.InternalID)));
            else if (_indexToSelect >= 0 && rows.Count > 0)
                select.Add(rows[Math.Min(_indexToSelect, rows.Count - 1)]);
            // The request is used up, so a later unrelated rebind does not apply it again.
            _idsToSelect = null;
            _indexToSelect = -1;

            // The selection is cleared even when nothing matches, so no earlier selection survives
            // the rebind. Each change raises SelectionChanged and so SelectedItemsChanged.
            DeclarationDataGrid.SelectedItems.Clear();
            foreach (var item in select)
                DeclarationDataGrid.SelectedItems.Add(item);
            if (select.Any())
                DeclarationDataGrid.ScrollIntoView(select.First());

            // Unlike ClearFiltersOnChange, this flag is not reset here, so it applies after every
            // rebind until the host clears it.
            if (FocusOnDeclarationDataGrid)
                DeclarationDataGrid.Focus();
        }

        #endregion

        #region reports on the selection

        public void ExecuteEntryReportOnSelected()
        {
            // Only the entries in the selection are reported; with none, nothing opens.
            var entries = SelectedItems.OfType<PR3Entry>().ToList();
            if (entries.Any())
                ReportHelpers.ShowDataManagerEntryReport(entries);
        }

        public void ExecuteSubmissionReportOnSelected()
        {
            // Only the submissions in the selection are reported; with none, nothing opens.
            var submissions = SelectedItems.OfType<PR3Submission>().ToList();
            if (submissions.Any())
                ReportHelpers.ShowDataManagerSubmissionReport(submissions);
        }

        #endregion

        #region grid and menu handlers

        private void DeclarationDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Raise(SelectedItemsChanged);
        }

        private void DeclarationDataGrid_RowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Raise(OpenSelectedItems);
            // Marking it handled stops the double click from going further.
            e.Handled = true;
        }

        private void DeclarationDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The keys are handled in the preview phase, before the grid sees them, so the grid's
            // own handling of Enter and Delete does not run.
            if (e.Key == Key.Enter)
            {
                Raise(OpenSelectedItems);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                Raise(DeleteSelectedItems);
                e.Handled = true;
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var hasSelection = SelectedItems.Count > 0;
            var isEntry = IsEntry;
            // Every item starts enabled only when something is selected; the next two lines then
            // override agency export and transfer export.
            foreach (var item in new[] { _editMenuItem, _deleteMenuItem, _exportMenuItem, _entryStatusMenu, _submissionStatusMenu, _entryTypeMenu, _entryReportMenuItem, _submissionReportMenuItem })
                item.IsEnabled = hasSelection;
            // Agency export works on one submission, so it needs exactly one selected submission.
            _agencyExportMenuItem.IsEnabled = SelectedItems.OfType<PR3Submission>().Count() == 1;
            // Transfer export stays off while an export wizard is already open.
            _exportMenuItem.IsEnabled = hasSelection && !ExportTransferPackageWizard.IsOpen;
            // Entry-only items show for entries and submission-only items for submissions; edit,
            // delete and transfer export show for both.
            _entryStatusMenu.Visibility = _entryTypeMenu.Visibility = _entryReportMenuItem.Visibility = isEntry ? Visibility.Visible : Visibility.Collapsed;
            _submissionStatusMenu.Visibility = _agencyExportMenuItem.Visibility = _submissionReportMenuItem.Visibility = isEntry ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ExportSelected()
        {
            // The selection is passed on as a typed list of the kind of row the grid holds.
            if (IsEntry)
                ExportTransferPackageWizard.Open(SelectedItems.OfType<PR3Entry>().ToList());
            else
                ExportTransferPackageWizard.Open(SelectedItems.OfType<PR3Submission>().ToList());
        }

        private void AgencyExportSelected()
        {
            // The selected record is read again from the repository by its InternalID, and that
            // record goes to the agency export window. If it is not found, nothing opens.
            var header = SelectedItems.OfType<PR3Submission>().FirstOrDefault();
            if (header == null)
                return;
            PR3Submission submission;
            using (var reader = new SubmissionReader(DataRepository.Current))
            {
                submission = reader.GetSubmissionById(header.InternalID);
            }
            if (submission != null)
                WindowHelpers.ShowWindow(new AgencyExport2(submission));
        }

        private void RaiseEntryStatusChange(PR3EntryStatus status)
        {
            if (OnEntryStatusChange != null)
                OnEntryStatusChange(SelectedItems.OfType<PR3Entry>().ToList(), status);
        }

        private void RaiseSubmissionStatusChange(PR3SubmissionStatus status)
        {
            if (OnSubmissionStatusChange != null)
                OnSubmissionStatusChange(SelectedItems.OfType<PR3Submission>().ToList(), status);
        }

        private void RaiseEntryTypeChange(PR3EntryType entryType)
        {
            if (OnEntryTypeChange != null)
                OnEntryTypeChange(SelectedItems.OfType<PR3Entry>().ToList(), entryType);
        }

        #endregion

        private void Raise(EventHandler<DeclarationDataSelectedEventArgs> handler)
        {
            if (handler != null)
                handler(this, new DeclarationDataSelectedEventArgs { SelectedItems = SelectedItems.OfType<IDeclarationData>().ToList() });
        }

        private static MenuItem CreateMenuItem(string header, Action click)
        {
            var item = new MenuItem { Header = header };
            // A null action is used for the submenu headers, which only open their items.
            if (click != null)
                item.Click += (sender, e) => click();
            return item;
        }

        private static string Describe(Enum value)
        {
            string description;
            // The localized description is preferred, with the plain description as the fallback.
            if (!value.TryGetLocalizedDescription(out description))
                description = value.GetDescription();
            return description;
        }
    }
}
