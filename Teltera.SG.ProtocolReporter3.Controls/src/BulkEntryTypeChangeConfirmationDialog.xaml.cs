/*
 * Confirmation dialog for a bulk entry type change. The caller supplies message, question,
 * caption, rows and grid columns, shows the dialog and then reads ChangeType. ChangeType stays
 * Cancel unless OK is clicked, so closing the window any other way counts as a cancel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls
{
	// Interaction logic for BulkEntryTypeChangeConfirmationDialog.xaml

	public partial class BulkEntryTypeChangeConfirmationDialog : Window
	{
	    public enum ChangeTypeResult
	    {
	        Cancel,
	        OK
	    }
        /// <summary>
        /// Defaults to Cancel; only OkButton_Click changes it.
        /// </summary>
        public ChangeTypeResult ChangeType = ChangeTypeResult.Cancel;

        public BulkEntryTypeChangeConfirmationDialog(string message, string question, string caption, IEnumerable data, IEnumerable<DataGridColumn> columns)
		{
			this.InitializeComponent();

            this.Title = caption;
            this.MessageTextBlock.Text = message;
            this.QuestionTextBlock.Text = question;
            // Columns are added before ItemsSource is set so the rows render with the caller's
            // columns.
            foreach (var c in columns)
		    {
		        this.ConfirmationDataGrid.Columns.Add(c);
		    }
		    this.ConfirmationDataGrid.ItemsSource = data;
		}

	    private void OkButton_Click(object sender, RoutedEventArgs e)
	    {
	        // Marks the click handled, records OK, then closes the dialog.
	        e.Handled = true;
	        ChangeType = ChangeTypeResult.OK;
	        this.Close();
	    }
	}
}
