/*
 * Shows a reference summary for one submission in a read-only grid, building it off the UI thread
 * through the worker cover. The constructor stores the submission and makes the window its own
 * DataContext, so the grid binds to Results. The first Loaded event and each Refresh click start
 * the worker. DoWork builds the table from the submission and the current reference data cache,
 * and WorkComplete assigns it to Results, whose change notification updates the grid.
 * OpenEntryCommand opens the entry whose identifier string is passed as the command parameter.
 */
using System.ComponentModel;
using System.Data;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Controls.Models;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class ReferenceCheckTool : Window, INotifyPropertyChanged
    {
        #region commands

        /// <summary>
        /// Being a routed command, any element in the window can raise it, and the binding in the
        /// window's markup handles it; its parameter must be the entry's identifier string.
        /// </summary>
        public static RoutedCommand OpenEntryCommand = new RoutedCommand();

        #endregion

        #region fields

        private PR3Submission _submission;

        #endregion

        #region properties

        private DataTable _results;

        public DataTable Results
        {
            get { return _results; }
            set
            {
                // Raising the change is what makes the grid show the new data, because each load
                // replaces the whole table rather than editing the old one.
                _results = value;
                OnPropertyChanged("Results");
            }
        }

        #endregion

        #region constructors

        public ReferenceCheckTool(PR3Submission submission)
        {
            InitializeComponent();

            // set field
            _submission = submission;

            // set bindings
            this.DataContext = this;

            // hook loaded event
            this.Loaded += OnLoaded;
        }

        #endregion

        #region methods

        /// <summary>
        /// refresh data
        /// </summary>
        public void RefreshData()
        {
            // load data
            ReferenceCheckWorker.StartBackgroundWorker(null, null);
        }

        #endregion

        #region events

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // load data
            ReferenceCheckWorker.StartBackgroundWorker(null, null);

            // only execute once
            this.Loaded -= OnLoaded;
        }

        private void CanExecuteOpenEntryCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // A null, blank or non-string parameter disables the command, and marking the query
            // handled stops it routing further.
            e.CanExecute = !string.IsNullOrWhiteSpace(e.Parameter as string);
            e.Handled = true;
        }

        private void ExecuteOpenEntryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var entryId = e.Parameter as string;
            if (!string.IsNullOrWhiteSpace(entryId))
            {
                EditorWindowManager.OpenEntryWindow(this, entryId, false);
            }
            e.Handled = true;
        }


        #endregion

        #region event handlers

        private object ReferenceCheckWorker_DoWork(Controls.Common.BackgroundWorkerWindowCover worker, object parameter)
        {
            // validate
            if (_submission == null)
                return null;

            // get summary
            return ReferenceHelpers.GetReferenceSummary(_submission, ReferenceDataCache.Current);
        }

        private void ReferenceCheckWorker_WorkComplete(Controls.Common.BackgroundWorkerWindowCover worker, object result)
        {
            // attempt to extract 
            var summaryTable = result as DataTable;
            if (summaryTable != null)
            {
                // set results
                Results = summaryTable;
            }
        }

        /// <summary>
        /// The Matches column holds an array of resolved references; its cells list them by their
        /// descriptions (MatchesTemplate) instead of showing the array's type name.
        /// </summary>
        private void ReferencesGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyName == "Matches")
                e.Column = new DataGridTemplateColumn() { Header = e.Column.Header, CellTemplate = (DataTemplate)FindResource("MatchesTemplate") };
        }

        #endregion

        #region property change event implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // dispatch event
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();
            e.Handled = true;
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;

            // remove overflow grid, needed for proper rendering
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
                overflowGrid.Visibility = Visibility.Collapsed;

            // clear the margin of the main panel border
            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
                mainPanelBorder.Margin = new Thickness();
        }
    }
}
