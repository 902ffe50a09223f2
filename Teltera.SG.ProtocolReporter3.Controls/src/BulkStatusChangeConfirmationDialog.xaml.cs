/*
 * Confirmation dialog for a bulk status change that lists the affected items in a grid built from
 * caller-supplied columns and rows. After the dialog closes the caller reads ChangeStatus, which
 * is OK only when the OK button was clicked and Cancel otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls
{
	// Interaction logic for BulkStatusChangeConfirmationDialog.xaml

	public partial class BulkStatusChangeConfirmationDialog : Window
	{
	    public enum ChangeStatusResult
	    {
	        Cancel,
	        OK
	    }
        /// <summary>
        /// Stays Cancel when the window is closed any way other than OK.
        /// </summary>
        public ChangeStatusResult ChangeStatus = ChangeStatusResult.Cancel;

        public BulkStatusChangeConfirmationDialog(string question, string caption, IEnumerable data, IEnumerable<DataGridColumn> columns)
		{
			this.InitializeComponent();

		    this.Title = caption;
		    this.QuestionTextBlock.Text = question;
		    foreach (var c in columns)
		    {
		        this.ConfirmationDataGrid.Columns.Add(c);
		    }
		    this.ConfirmationDataGrid.ItemsSource = data;
		}

	    private void OkButton_Click(object sender, RoutedEventArgs e)
	    {
	        e.Handled = true;
	        // The result is recorded before Close, so it is already set when the caller reads it.
	        ChangeStatus = ChangeStatusResult.OK;
	        this.Close();
	    }
	}
}
