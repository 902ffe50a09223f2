using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Asks whether an overriding lookup row may be removed, showing the row of the lookup file that
    /// comes back in its place. ClearData is OK only when the user confirms.
    /// </summary>
    public partial class RemoveLookupDataDialog : Window
    {
        public enum ClearDataResult
        {
            Cancel,
            OK
        }

        public ClearDataResult ClearData { get; private set; }

        /// <param name="columns">Columns to show; null lets the grid make its own.</param>
        public RemoveLookupDataDialog(string message, IEnumerable data, IEnumerable<DataGridColumn> columns, Style rowStyle)
        {
            InitializeComponent();
            ClearData = ClearDataResult.Cancel;
            MessageBlock.Text = message;
            LookupDialogHelpers.FillGrid(RowDataGrid, data, columns, rowStyle);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            ClearData = ClearDataResult.OK;
            Close();
        }
    }

    /// <summary>
    /// Fills the read-only row grid of the lookup data dialogs.
    /// </summary>
    internal static class LookupDialogHelpers
    {
        public static void FillGrid(DataGrid grid, IEnumerable data, IEnumerable<DataGridColumn> columns, Style rowStyle)
        {
            if (columns != null)
            {
                foreach (var column in columns)
                    grid.Columns.Add(column);
            }
            else
            {
                grid.AutoGenerateColumns = true;
            }
            if (rowStyle != null)
                grid.RowStyle = rowStyle;
            grid.ItemsSource = data;
        }
    }
}
