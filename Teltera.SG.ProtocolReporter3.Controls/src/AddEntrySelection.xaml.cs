using DataGridExtensions;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.DataGridFilters;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for AddEntrySelection.xaml
    /// </summary>
    public partial class AddEntrySelection : Window
    {
        private AddEntrySelectionModel _model;
        private bool _hasSetDefaults = false;
        private string _state;
        private string _infcirc;

        #region Command Handlers

        public static RoutedCommand AddSelectedEntriesCommand = new RoutedCommand();

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            //force the focus to change in case the user has typed text into the search text box
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), sender as Button);
            DoSearch();
        }

        private void SearchTextBox_TextCleared()
        {
            //force the focus to change in case the user has typed text into the search text box
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), SearchTextBox);
            DoSearch();
        }

        private void DoSearch()
        {
            if (!string.IsNullOrWhiteSpace(_model.SearchText))
            {
                try
                {
                    _model.SearchResultIDs = SearchManager.Current.Search(_model.SearchText)
                                                                  .Select(sr => sr.InternalID)
                                                                  .ToArray();
                }
                catch
                {
                    // if an error occurred, show a message
                    Xceed.Wpf.Toolkit.MessageBox.Show(FormLabels.SearchError, FormLabels.Search, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                _model.SearchResultIDs = null;
            }

            RebindDataGrid();
        }

        private void StatusFilterPopup_Closed(object sender, EventArgs e)
        {
            StatusFilterButton.IsChecked = false;
        }

        public void RebindDataGrid()
        {
            _model.UpdateFilteredItems();

            this.WaitForDataBindingUpdateAsync(AddEntryGrid, new Action(() =>
            {
                SetDefaultGridFilters();
            }));
        }

        /// <summary>
        /// Sets the search criteria in the grid based on filter values specified in the constructor.
        /// </summary>
        private void SetDefaultGridFilters()
        {
            if (!_hasSetDefaults)
            {
                Dictionary<string, DataGridExtensions.IContentFilter> filter = new Dictionary<string, DataGridExtensions.IContentFilter>();

                if (!string.IsNullOrWhiteSpace(_state))
                {
                    filter.Add("State", new DistinctValuesFilter(new string[] { _state }));
                }

                if (!string.IsNullOrWhiteSpace(_infcirc))
                {
                    filter.Add("INFCIRC", new DistinctValuesFilter(new string[] { _infcirc }));
                }

                if (filter.Any())
                {
                    string filterString = CustomizableDataGrid.CreateFilterString(filter);
                    AddEntryGrid.LoadFilters(filterString);
                }
            }

            _hasSetDefaults = true;
        }

        private void AddEntryGrid_CheckboxStateChanged(object sender, RoutedEventArgs e)
        {
            // manually notify the PropertyChanged event. We can't bite into the event that is attached in the DataGridRowHeader 
            // because it is always created after it's been assigned in the xaml
            _model.TriggerSelectedUpdate();
        }

        #endregion

        /// <summary>
        /// For the purpose of initializing, defaulting, and validating.
        /// </summary>
        /// <param name="dataTemplateCode">The data template code currently selected.</param>
        /// <param name="allowedArticles">Forced specifications of allowed articles.</param>
        /// <param name="defaultReportingStart">The default value for the ReportingStart field</param>
        /// <param name="defaultReportingEnd">The default value for the ReportingEnd field</param>
        /// <param name="state">The state to filter by for all entries</param>
        /// <param name="infcirc">the infcirc to filter by for all entries</param>
        private AddEntrySelection(string dataTemplateCode, string[] allowedArticles, DateTime? defaultReportingStart, DateTime? defaultReportingEnd, string state, string infcirc)
        {
            _infcirc = infcirc;
            _state = state;
            _model = new AddEntrySelectionModel(dataTemplateCode, allowedArticles, defaultReportingStart, defaultReportingEnd);
            this.DataContext = _model;

            _model.InitializeStatusFilter();
            this.InitializeComponent();
        }

        private void SetColumnFilter(string columnId, string filterValue)
        {
            DataGridColumn column = AddEntryGrid.GetColumnByID(columnId);

            if (column != null)
            {
                DataGridFilterColumn.SetFilter(column, filterValue);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            _model.GridItems = AddEntryGrid.Items;
            AddEntryGrid.Items.CurrentChanged += Items_CurrentChanged;
        }

        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            _model.TriggerSelectedUpdate();
        }

        #region Methods/Events Related to the Load Entries Worker

        private void AddEntryWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadEntriesWorker.StartBackgroundWorker(null, null);
        }

        private object LoadEntriesWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            _model.RetrieveData();

            return null;
        }

        private void LoadEntriesWorker_WorkComplete(BackgroundWorkerWindowCover worker, object parameter)
        {
            RebindDataGrid();
        }

        private void LoadEntriesWorker_OnError(BackgroundWorkerWindowCover worker, Exception ex)
        {
            Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, FormLabels.AddExistingEntries, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        #endregion

        /// <summary>
        /// Shows the selection window.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="dataTemplateCode">The data template code currently selected.</param>
        /// <param name="allowedArticles">Forced specifications of allowed articles.</param>
        /// <param name="defaultReportingStart">The default value for the ReportingStart field</param>
        /// <param name="defaultReportingEnd">The default value for the ReportingEnd field</param>
        /// <param name="state">The state to filter by for all entries</param>
        /// <param name="infcirc">The infcirc to filter by for all entries</param>
        /// <returns>
        /// A List of Strings representing the IDs of the checked entries if it was closed by pressing 
        /// the "Add Selected Entries" button. If the Search Control was closed via the 
        /// Cancel Button or the X in the windows chrome, an empty list will be returned.
        /// </returns>
        public static IEnumerable<string> Show(Window parent, string dataTemplateCode, string[] allowedArticles, DateTime? defaultReportingStart, DateTime? defaultReportingEnd, string state, string infcirc)
        {
            AddEntrySelection window = new AddEntrySelection(dataTemplateCode, allowedArticles, defaultReportingStart, defaultReportingEnd, state, infcirc);

            WindowHelpers.ShowDialog(window, parent);

            return window.SelectedEntryIDs == null ? new string[0] : window.SelectedEntryIDs;
        }

        public IEnumerable<string> SelectedEntryIDs { get; private set; }     

        #region Command Handlers

        private void CanExecuteAddSelectedEntriesCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            IEnumerable<AddEntrySelectionModel.EntrySelection> items = AddEntryGrid.Items.OfType<AddEntrySelectionModel.EntrySelection>().Where(se => se.IsChecked);

            e.CanExecute = items.Count() > 0;
            e.Handled = true;
        }

        private void ExecuteAddSelectedEntriesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<AddEntrySelectionModel.EntrySelection> items = AddEntryGrid.Items.OfType<AddEntrySelectionModel.EntrySelection>().Where(se => se.IsChecked);
            this.SelectedEntryIDs = items.Select(se => se.Entry.InternalID).ToList();

            this.Close();
            e.Handled = true;
        }

        /// <summary>
        /// Handles the Click event of the CancelButton control.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion        
    }
}
