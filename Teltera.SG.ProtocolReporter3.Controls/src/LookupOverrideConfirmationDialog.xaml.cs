using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Asks whether a lookup row may override the row of the same key in a lookup file, showing that
    /// row. Confirmation is OK only when the user confirms.
    /// </summary>
    public partial class LookupOverrideConfirmationDialog : Window
    {
        public enum ConfirmationResult
        {
            Cancel,
            OK
        }

        public ConfirmationResult Confirmation { get; private set; }

        /// <param name="columns">Columns to show; null lets the grid make its own.</param>
        public LookupOverrideConfirmationDialog(Window owner, string message, string caption, IEnumerable data,
                                                IEnumerable<DataGridColumn> columns, Style rowStyle, string question)
        {
            InitializeComponent();
            Owner = owner;
            Confirmation = ConfirmationResult.Cancel;
            Title = caption;
            MessageBlock.Text = message;
            QuestionBlock.Text = question;
            LookupDialogHelpers.FillGrid(RowDataGrid, data, columns, rowStyle);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Confirmation = ConfirmationResult.OK;
            Close();
        }
    }
}
