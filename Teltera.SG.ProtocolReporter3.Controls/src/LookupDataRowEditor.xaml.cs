/*
 * Edits one row of a lookup DataTable in a dialog whose fields are generated from the table's
 * columns. Controls bind to EditRow, which is a detached copy of the given row, or a new detached
 * row when adding. Nothing in this dialog writes to the table. On Save, the typed primary key is
 * checked for blanks and clashes, and overrides known to LookupDataSettings may need confirming.
 * Only then are NewPrimaryKey and DialogResult set, and EditRow holds the edited values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using System.Data;

using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Controls.Common;

namespace Teltera.SG.ProtocolReporter3.Controls
{
  /// <summary>
  /// Interaction logic for LookupDataRowEditor.xaml
  /// </summary>
  public partial class LookupDataRowEditor : Window
  {
    /// <summary>
    /// May be null; it is only used to build the columns and row style of the override confirmation
    /// box.
    /// </summary>
    private LookupDataSettings OwnerControl;

    public string   TableID       { get; set; }
    public string   TableName     { get; set; }

    public string   OriginalPrimaryKey { get; set; }
    /// <summary>
    /// Set only after a successful Save; it stays null after Cancel.
    /// </summary>
    public string   NewPrimaryKey      { get; set; }

    public DataTable  LookupData       { get; set; }
    public DataRow    OriginalRow      { get; set; }
    public DataRow    EditRow          { get; set; }

    public LookupDataRowEditor(string tableId, string tableName, DataTable table, DataRow row, LookupDataSettings ownerControl)
    {
      InitializeComponent();

      LookupData = table;
      string dialogMode;
      if (row != null)
      {
        dialogMode = FormLabels.Edit;
        OriginalRow = row;
        // Edits go to a copy, so the original row is untouched if the dialog is cancelled.
        EditRow = CopyRow(row);
        // The key is read as a string from the first primary-key column; a non-string value gives
        // null.
        OriginalPrimaryKey = OriginalRow[LookupData.PrimaryKey[0]] as string;
      }
      else
      {
        dialogMode = FormLabels.Add;
        EditRow = table.NewRow();
        // when mode is 'add', EditRow is not added to the LookupData until we save row edits
      }
      OwnerControl  = ownerControl;
      TableID       = tableId;
      TableName     = tableName;
      Title         = String.Format("{0} - {1}", dialogMode, tableName);

      this.DataContext = EditRow;
      
      InitializeLayoutGrid();
    }

    private DataRow CopyRow(DataRow row)
    {
      // NewRow gives a row with the table's schema that is not in Rows, so Rows.Find never returns
      // this copy.
      var rowCopy = LookupData.NewRow();
      DataGridEx.CopyRowInto(row, rowCopy);
      return rowCopy;
    }

    private void InitializeLayoutGrid()
    {
      int rowIndex = 0;
      // Every column adds an Auto row definition, but only non-reserved columns get controls and
      // advance rowIndex. For example, 5 columns with 2 reserved give 5 definitions with controls
      // in rows 0 to 2.
      foreach (DataColumn column in LookupData.Columns)
      {
        LayoutGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

        if (!LookupStructure.IsReservedName(column.ColumnName))
        {
          if (column.DataType == typeof(bool))
          {
            // create a label/check-box pair
            CheckBox checkControl = new CheckBox();
            // A path like "[Code]" binds through the DataRow indexer of the DataContext, EditRow,
            // to that column.
            checkControl.SetBinding(CheckBox.IsCheckedProperty, new Binding(String.Format("[{0}]", column.ColumnName)));
            checkControl.Content = column.ColumnName;
            checkControl.SetValue(Grid.RowProperty, rowIndex);
            checkControl.SetValue(Grid.ColumnProperty, 1);
            LayoutGrid.Children.Add(checkControl);
            // rowIndex 0 is the first non-reserved column, so only the first generated field takes
            // focus.
            if (rowIndex == 0)
              checkControl.Focus();
          }
          else
          {
            Label label = new Label() { Content = column.ColumnName };
            label.SetValue(Grid.RowProperty, rowIndex);
            label.VerticalContentAlignment = VerticalAlignment.Top;
            LayoutGrid.Children.Add(label);

            TextBox textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding(String.Format("[{0}]", column.ColumnName)));
            
            // The primary-key field gets a warning text, formatted with the table name, beneath
            // its text box.
            if (LookupData.PrimaryKey[0] == column)
            {
              // embed the text-box into a stack-panel with a warning- TextBlock below it
              var stackPanel = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(0, 0, 0, 8) };
              stackPanel.Children.Add(textBox);
              stackPanel.Children.Add(new TextBlock() { FontStyle = FontStyles.Italic, Text = String.Format(FormLabels.KeyWarning, TableName) });

              stackPanel.SetValue(Grid.RowProperty, rowIndex);
              stackPanel.SetValue(Grid.ColumnProperty, 1);
              LayoutGrid.Children.Add(stackPanel);
            }
            else
            {
              textBox.SetValue(Grid.RowProperty, rowIndex);
              textBox.SetValue(Grid.ColumnProperty, 1);
              LayoutGrid.Children.Add(textBox);
            }
            if (rowIndex == 0)
              textBox.Focus();
          }
          rowIndex++;
        }
      }
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
      // Moving focus to the Save button makes a focused text box lose focus, which pushes its
      // typed value into EditRow before the key is read.
      FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), SaveButton);

      var primaryKeyField = LookupData.PrimaryKey[0].ColumnName;
      var primaryKey = (EditRow[primaryKeyField] as string);

      var overriddenValue = LookupDataSettings.GetOverriddenValue(TableID, primaryKey);

      // The blank and duplicate check runs first; the override confirmation is only reached for a
      // usable key.
      if (IsEmptyOrDuplicatePrimaryKey(primaryKeyField, primaryKey, overriddenValue))
        return;

      if (overriddenValue != null && !IsOverridenPrimaryKeyConfirmed(primaryKey, overriddenValue))
        return;

      NewPrimaryKey   = primaryKey;
      DialogResult    = true;
      Close();
    }

    private bool IsEmptyOrDuplicatePrimaryKey(string primaryKeyField, string primaryKey, LookupDataSettings.OverriddenValue overriddenValue)
    {
      var row = LookupData.Rows.Find(primaryKey);
      // A blank key is rejected, as is a key found in another row when that row has no __SOURCE__
      // value or no override exists. For example, editing row "A" to key "B" where row B has an
      // empty __SOURCE__ warns. In add mode OriginalRow is null, so any match counts.
      if (String.IsNullOrWhiteSpace(primaryKey) || ((row != null) && (OriginalRow != row) && (String.IsNullOrEmpty(row["__SOURCE__"] as string) || (overriddenValue == null))))
      {
        MessageBox.Show(this, String.Format(FormLabels.LookupDataUniquePrimaryKeyWarning, primaryKeyField, TableName), FormLabels.EditableLookupData, MessageBoxButton.OK, MessageBoxImage.Warning);
        return true;
      }
      return false;
    }

    private bool IsOverridenPrimaryKeyConfirmed(string primaryKey, LookupDataSettings.OverriddenValue overriddenValue)
    {
      var message = String.Format(FormLabels.LookupDataOverrideWarning, primaryKey, TableName);
      var overriddenRow = overriddenValue.Row;
      // The column and row-style arguments are null when no owner control was given.
      var confirmation = new LookupOverrideConfirmationDialog(this, message, FormLabels.EditableLookupData, LookupDataSettings.CreateTableForConfirmationBox(overriddenRow), (OwnerControl != null) ? OwnerControl.CreateColumnsForConfirmationBox() : null, (OwnerControl != null) ? OwnerControl.CreateRowStyleForConfirmationBox() : null, FormLabels.LookupDataOverrideQuestion);
      confirmation.ShowDialog(Window.GetWindow(this));
      // Only an OK answer lets the save continue; anything else keeps the editor open.
      return (confirmation.Confirmation == LookupOverrideConfirmationDialog.ConfirmationResult.OK);
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      // Closes without setting DialogResult or NewPrimaryKey, so EditRow's changes are not
      // reported.
      Close();
    }
  } // class LookupDataRowEditor
} // namespace Teltera.SG.ProtocolReporter3.Controls
