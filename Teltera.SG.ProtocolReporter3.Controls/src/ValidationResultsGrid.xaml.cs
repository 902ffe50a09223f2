/*
 * A WPF user control that lists validation results in a grid that can be filtered, sorted and used
 * to jump to the offending field. When its data context changes it subscribes to the new
 * ValidationResultsModel's ResultsBound event, and it subscribes to its host window's Closed event
 * so both subscriptions can be dropped later. Each ResultsBound hands the work to
 * parentWindow.WaitForDataBindingUpdateAsync, which applies the default filter once per data
 * context and then refreshes columns, sort and the MessageType filter. A go-to link opens an entry
 * or submission editor on the result's field and can close the host window afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using DataGridExtensions;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Common.DataGridFilters;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for ValidationResultsGrid.xaml
    /// </summary>
    public partial class ValidationResultsGrid : UserControl
    {
        /// <summary>
        /// Strips a leading "Declarations.[id].Entries.[id]." from a field path, where each id is
        /// hex digits and hyphens in any case. For example,
        /// "Declarations.[ab-12].Entries.[cd-34].Amount" becomes "Amount". Text elsewhere in the
        /// path is left alone.
        /// </summary>
        private static readonly Regex EntryValidationPathPrefixRemover = new Regex(@"^Declarations\.\[[0-9a-f\-]*\]\.Entries\.\[[0-9a-f\-]*\]\.", RegexOptions.IgnoreCase);

        /// <summary>
        /// Registered without metadata, so CloseAfterGoToLink is false unless it is set.
        /// </summary>
        public static readonly DependencyProperty CloseAfterGoToLinkProperty = DependencyProperty.Register("CloseAfterGoToLink", typeof(bool), typeof(ValidationResultsGrid));

        /// <summary>
        /// The model whose ResultsBound event this control is subscribed to, kept so
        /// ValidationResultsGrid_Closed can unsubscribe from it.
        /// </summary>
        private ValidationResultsModel attachedModel;
        /// <summary>
        /// Set once the Closed handler has been added, so repeated TryGetWindow calls never
        /// subscribe twice.
        /// </summary>
        private bool attachedWindowClosed;
        /// <summary>
        /// Cleared on every data context change, so the default filter is applied again for each
        /// new model.
        /// </summary>
        private bool hasSetDefaults;
        /// <summary>
        /// Cached on first success, because Window.GetWindow returns null until the control is
        /// inside a window.
        /// </summary>
        private Window parentWindow;

        /// <summary>
        /// Gets or sets if the parent window should close after activating a GoToLink 
        /// </summary>
        public bool CloseAfterGoToLink
        {
            get { return (bool)GetValue(CloseAfterGoToLinkProperty); }
            set { SetValue(CloseAfterGoToLinkProperty, value); }
        }

        #region [ Constructors ]
        public ValidationResultsGrid()
        {
            InitializeComponent();
        }
        #endregion

        #region [ Support ]

        /// <summary>
        /// Called from both Loaded and DataContextChanged, because the data context can change
        /// before the control has been placed in a window.
        /// </summary>
        private void TryGetWindow()
        {
            if (parentWindow == null)
                parentWindow = Window.GetWindow(this);

            if (parentWindow != null &&
                !attachedWindowClosed)
            {
                parentWindow.Closed += ValidationResultsGrid_Closed;
                attachedWindowClosed = true;
            }
        }

        #endregion

        #region [ Event Handlers ]

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TryGetWindow();
        }

        private void ValidationResultsGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            hasSetDefaults = false;
            TryGetWindow();

            ValidationResultsModel newModel = e.NewValue as ValidationResultsModel;
            ValidationResultsModel oldModel = e.OldValue as ValidationResultsModel;

            // Replacing one model with another detaches the handler from the old one, so it no
            // longer refreshes this grid.
            if (oldModel != null && newModel != oldModel)
                oldModel.ResultsBound -= model_ResultsBound;

            // With no new model the method stops after detaching the old one.
            if (newModel == null) return;

            if (newModel != oldModel)
            {
                newModel.ResultsBound += model_ResultsBound;
                attachedModel = newModel;

                if (oldModel != null)
                    oldModel.ResultsBound -= model_ResultsBound;
            }

            // Refreshes straight away only once a host window is known, since model_ResultsBound
            // dispatches its work through parentWindow.
            if (attachedModel != null &&
                parentWindow != null)
            {
                model_ResultsBound();
            }
        }

        /// <summary>
        /// The work runs only after pending data binding has settled. The FieldPath column is kept
        /// hidden, the default filter is set only on the first call after a context change, and
        /// then the grid is refreshed.
        /// </summary>
        void model_ResultsBound()
        {
            parentWindow.WaitForDataBindingUpdateAsync(this, (Action)delegate
            {
                //Just a precaution in case the resultsgrid dont set these too
                ValidationGrid.SetColumnEnabled("FieldPath", false);

                if (!hasSetDefaults)
                {
                    SetDefaultFilter();
                    hasSetDefaults = true;
                }

                RefreshGrid();
            });
        }

        /// <summary>
        /// Removes both subscriptions, so the model no longer calls into this control once its
        /// window has closed.
        /// </summary>
        void ValidationResultsGrid_Closed(object sender, EventArgs e)
        {
            if (parentWindow != null)
                parentWindow.Closed -= ValidationResultsGrid_Closed;

            if (attachedModel != null)
                attachedModel.ResultsBound -= model_ResultsBound;
        }

        /// <summary>
        /// Groups rows by MessageType and keeps the results' own order inside each group.
        /// </summary>
        private void SetDefaultSort()
        {
            ValidationGrid.Items.SortDescriptions.Clear();
            ValidationGrid.Items.SortDescriptions.Add(new SortDescription("MessageType", ListSortDirection.Ascending));
            ValidationGrid.Items.SortDescriptions.Add(new SortDescription("OriginalSortOrder", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Turns the model's Show flags into the MessageType filter values. For example, ShowErrors
        /// and ShowInfo set gives ["Error", "Info"]. With no flag set the list holds only "-1"
        /// instead of being empty.
        /// </summary>
        private void UpdateFilter()
        {
            ValidationResultsModel model = DataContext as ValidationResultsModel;
            if (model == null) return;

            // Does nothing if the MessageType column has no DistinctValuesFilter.
            DistinctValuesFilter filter = ValidationGrid.GetFilter("MessageType") as DistinctValuesFilter;
            if (filter == null) return;

            List<string> values = new List<string>();
            if (model.ShowErrors)
                values.Add("Error");

            if (model.ShowWarnings)
                values.Add("Warning");

            if (model.ShowInfo)
                values.Add("Info");

            if (!values.Any())
                values.Add("-1");

            filter.FilterValues = values.ToArray();
            ValidationGrid.SetFilter("MessageType", filter);
        }

        /// <summary>
        /// The default shows Error and Warning rows only. The filter is serialized with
        /// CreateFilterString and loaded through LoadFilters.
        /// </summary>
        private void SetDefaultFilter()
        {
            var filters = new Dictionary<string, IContentFilter>
            {
                {"MessageType", new DistinctValuesFilter(new[] {"Error", "Warning"}) }
            };

            string filterString = CustomizableDataGrid.CreateFilterString(filters);
            ValidationGrid.LoadFilters(filterString);
        }
        #endregion

        #region [ Refresh ]
        /// <summary>
        /// The title column is enabled only when ShowTitleColumn is true. Each refresh resets the
        /// sort to the default and reapplies the MessageType filter from the model's flags.
        /// </summary>
        public void RefreshGrid()
        {
            ValidationResultsModel model = DataContext as ValidationResultsModel;
            if (model == null) return;

            ValidationGrid.SetColumnEnabled("ObjectDisplayName", model?.ShowTitleColumn == true);
            
            ValidationGrid.RefreshColumnVisibility();
            SetDefaultSort();
            UpdateFilter();
        }
        #endregion

        #region [ Filter ]
        private void MessageTypeButton_Toggle(object sender, RoutedEventArgs e)
        {
            UpdateFilter();
        }

        #endregion

        #region [ Sorting ]

        /// <summary>
        /// Replaces the DataGrid's own sorting. The clicked column flips from Ascending to
        /// Descending; from Descending or unsorted it goes to Ascending. Tie-break columns use the
        /// same direction. Sorting by FieldFriendlyName uses OriginalSortOrder alone, and any
        /// column not listed ends up with no sort at all after Clear.
        /// </summary>
        private void ValidationGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            ValidationGrid.Items.SortDescriptions.Clear();

            ListSortDirection direction = 
                (e.Column.SortDirection.HasValue && 
                e.Column.SortDirection.Value == ListSortDirection.Ascending) 
                ? ListSortDirection.Descending 
                : ListSortDirection.Ascending;

            switch (e.Column.SortMemberPath)
            {
                case "MessageType":
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("MessageType", direction));
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("ObjectDisplayName", direction));
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("OriginalSortOrder", direction));
                    break;
                case "ObjectDisplayName":
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("ObjectDisplayName", direction));
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("MessageType", direction));
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("OriginalSortOrder", direction));
                    break;
                case "FieldFriendlyName":
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("OriginalSortOrder", direction));
                    break;
                case "MessageText":
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("MessageText", direction));
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("ObjectDisplayName", direction));
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("MessageType", direction));
                    ValidationGrid.Items.SortDescriptions.Add(new SortDescription("OriginalSortOrder", direction));
                    break;
            }

            // Clears the sort arrows on the other columns so only the clicked column shows one.
            // Handled stops the grid from applying its default sort on top.
            foreach (var column in ValidationGrid.Columns)
                column.SortDirection = null;
            e.Column.SortDirection = direction;
            e.Handled = true;
        }

        #endregion [ Sorting ]


        #region [ GoToLink Click ]
        /// <summary>
        /// The result comes from the DataContext of the clicked element, which is the row's
        /// PR3ValidationResult.
        /// </summary>
        private void GoToLink_Click(object sender, RoutedEventArgs e)
        {
            PR3ValidationResult result = ((FrameworkElement)sender).DataContext as PR3ValidationResult;
            if (result == null) return;

            ValidationResultsModel model = DataContext as ValidationResultsModel;
            if (model == null) return;

            Window parent = Window.GetWindow(this);
            // When closing is enabled, the user is asked first, and any answer other than Yes
            // aborts before an editor is opened.
            if (CloseAfterGoToLink
                && parent != null
                && CustomConfirmationBox.Show(parent, FormLabels.ValidationResults_CloserAfterGoToPrompt, parent.Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            // An entry ID takes precedence over a submission ID. The entry window gets the path
            // with its declaration and entry prefix removed, together with only that entry's
            // results.
            if (!string.IsNullOrWhiteSpace(result.EntryID))
            {
                var path = EntryValidationPathPrefixRemover.Replace(result.FieldPath, string.Empty);

                var win = EditorWindowManager.OpenEntryWindow(Window.GetWindow(this), result.EntryID, false);
                // If no window is opened the method returns before the host window can be closed.
                if (win == null) return;
                win.GoToFieldForValidationPath(path);
                win.UpdateInWindowValidationResults(model.Results.GetResultsForEntry(result.EntryID));

            }
            else if (!string.IsNullOrWhiteSpace(result.SubmissionID))
            {
                // The submission window gets the full field path, after its declaration has been
                // selected when the result names one.
                var win = EditorWindowManager.OpenSubmissionWindow(Window.GetWindow(this), result.SubmissionID, false);
                if (win == null) return;
                if (!string.IsNullOrWhiteSpace(result.DeclarationID))
                {
                    win.SelectDeclarationIfExists(result.DeclarationID);
                }

                win.GoToFieldForValidationPath(result.FieldPath);
                win.UpdateInWindowValidationResults(model.Results.GetResultsForSubmission(result.SubmissionID));
            }

            // Closing reports DialogResult false to whoever opened the host window.
            if (CloseAfterGoToLink
                && parent != null)
            {
                parent.DialogResult = false;
                parent.Close();
            }
        }
        #endregion

        #region [ RefreshButton Click]

        /// <summary>
        /// Re-runs validation through the attached model's editor; nothing happens if there is no
        /// model or no editor.
        /// </summary>
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            if (attachedModel != null &&
                attachedModel.Editor != null)
            {
                attachedModel.Editor.TriggerValidation();
            }
        }
        #endregion [ RefreshButton Click ]

        #region [ Toolbar Stuff ]
        /// <summary>
        /// Hides the toolbar's overflow chevron and the margin kept for it. Template parts that
        /// cannot be found by name are skipped.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            var toolBar = sender as ToolBar;

            //Stop overflow using chevron toggle button
            if (toolBar.Template.FindName("OverflowGrid", toolBar) is FrameworkElement overflowGrid)
                overflowGrid.Visibility = Visibility.Collapsed;

            //Stop the extra margin at end of toolbar for overflow button
            if (toolBar.Template.FindName("MainPanelBorder", toolBar) is FrameworkElement mainPanelBorder)
                mainPanelBorder.Margin = new Thickness();
        }

        #endregion [ Toolbar Stuff ]
    }
}
