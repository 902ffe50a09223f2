/*
 * Shows a validation result set in a window whose model receives the title, the results and the
 * optional entries, submissions and editor passed in. ResetValidation reuses the same window and
 * model, replacing the title and results and then refreshing the grid so the new rows appear.
 */
using System.Collections.Generic;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class ValidationResultsWindow : Window
    {
        private ValidationResultsModel model;

        /// <summary>
        /// Initializes the validation dialog.
        /// </summary>
        public ValidationResultsWindow(string title, ValidationResultSet results, IEnumerable<PR3Entry> entries = null, IEnumerable<PR3Submission> submissions = null, IValidatableEditor editor = null)
        {
            InitializeComponent();

            model = new ValidationResultsModel();
            model.Title = title;
            model.SetResults(results, entries, submissions);
            // The editor is set only here, in the constructor, and ResetValidation keeps the one
            // given at that point.
            model.Editor = editor;
            DataContext = model;
        }

        /// <summary>
        /// Updates the errors being displayed.
        /// </summary>
        public void ResetValidation(string title, ValidationResultSet results, IEnumerable<PR3Entry> entries = null, IEnumerable<PR3Submission> submissions = null)
        {
            model.Title = title;
            model.SetResults(results, entries, submissions);
            // The grid is refreshed explicitly after the new results are set on the model.
            Grid1.RefreshGrid();
        }
    }
}
