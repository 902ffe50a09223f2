/*
 * Fills a form from a saved reference entry and saves the form's current values back as an entry.
 * Setting LookupTable resolves two tables by key from LookupManager: a display table that lists
 * entries in the load popup, and an internal table that saves write into. Loading finds the chosen
 * row by its primary-key value and raises OnLoadLookupData, and any fields the handler reports as
 * unreadable are shown in a grid. Opening the save popup raises OnSaveLookupData on a scratch row
 * to preview its key and warn about a duplicate. Confirming raises the event again on a fresh row,
 * replaces any row with the same key, then rebuilds the manager and the load list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Interaction logic for LookupDataLoadSave.xaml
    /// </summary>
    public partial class LookupDataLoadSave : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty LookupTableProperty = DependencyProperty.Register("LookupTable", typeof(string), typeof(LookupDataLoadSave),
                                                                                                    new FrameworkPropertyMetadata((string)null, LookupTableChanged));
        /// <summary>
        /// Display copy taken from LookupManager.Current.Data; BuildLookupDataMenu re-reads it by
        /// _internalTable.ID, so after a save it reflects whatever Rebuild left in Data.
        /// </summary>
        private LookupTable _table;
        /// <summary>
        /// Table taken from InternalData; saves add and replace rows here, and its primary key
        /// names the column used for matching and listing.
        /// </summary>
        private LookupTable _internalTable;
        private bool _canLoadAgree = false;
        private bool _canSave = false;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); }
        }

        /// <summary>
        /// Returns without change if the manager is not initialized, the key is blank, or the key
        /// is missing from either Data or InternalData, so the control keeps its previous tables;
        /// WPF only calls this when the value actually changes, so setting the same key again later
        /// will not retry.
        /// </summary>
        private static void LookupTableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
           if (!LookupManager.IsInitialized) { return; }

           var lookupContol = sender as LookupDataLoadSave;
           if (lookupContol == null) { return; }

           var key = e.NewValue as string;
           if (string.IsNullOrWhiteSpace(key)) { return; }
           if (!LookupManager.Current.Data.Contains(key) ||
               !LookupManager.Current.InternalData.Contains(key))
           {
              return;
           }

           lookupContol.SetLookupTable(LookupManager.Current.Data[(string)key],
                                       LookupManager.Current.InternalData[(string)key]);
        }

        /// <summary>
        /// Both fields must be set before the builders run, since each builder reads them.
        /// </summary>
        private void SetLookupTable(LookupTable table, LookupTable internalTable)
        {
            _table = table;
            _internalTable = internalTable;
            BuildSomeUIDetails();
            BuildLookupDataMenu();
        }

        private void BuildSomeUIDetails()
        {
           // The trimmed display name is inserted into the popup prompt and both button captions.
           var name = _table.DisplayName.Trim();

           LoadPopupTextBlock.Text = string.Format(FormLabels.SelectLookupData, name);
           LoadTogglePopupButton.Content = string.Format(FormLabels.UseLookup, name);
           SaveTogglePopupButton.Content = string.Format(FormLabels.SaveToLookup, name);
        }

        private void BuildLookupDataMenu()
        {
           // If Data no longer holds this ID, the existing list is left untouched.
           if (!LookupManager.Current.Data.Contains(_internalTable.ID)) { return; }

           _table = LookupManager.Current.Data[_internalTable.ID];

           // The key column comes from the internal table's primary key and is applied by name to
           // the display table's rows, so both tables need a column with that name.
           var column = _internalTable.Data.PrimaryKey.FirstOrDefault();

           LoadPopupListBox.Items.Clear();
           foreach (var row in _table.Data.AsEnumerable())
           {
              LoadPopupListBox.Items.Add(row[column.ColumnName]);              
           }
           // An empty table still shows one placeholder item so the popup is not blank.
           if (LoadPopupListBox.Items.Count == 0)
           {
              LoadPopupListBox.Items.Add("[no lookup data]");
           }
           LoadPopupListBox.SelectedIndex = 0;
           // With only the placeholder listed this is false, which disables the bound OK button;
           // e.g. zero rows gives one item "[no lookup data]" and CanLoadAgree false.
           CanLoadAgree = (LoadPopupListBox.Items.Count > 0 && LoadPopupListBox.Items[0].ToString() != "[no lookup data]");
        }

        #region Public members

        public string LookupTable
        {
            get { return GetValue(LookupTableProperty) as string; }
            set { SetValue(LookupTableProperty, value); } 
        }


        public class LookupDataEventArgs
        {
           /// <summary>
           /// Protected so the load and save argument types can read or fill the same row.
           /// </summary>
           protected DataRow _row;

           public LookupDataEventArgs(DataRow row)
           {
              _row = row;
           }              
        }

        public delegate void LoadLookupDataEventHandler(object sender, LoadLookupDataEventArgs e);
        public event LoadLookupDataEventHandler OnLoadLookupData;
        public class LoadLookupDataEventArgs : LookupDataEventArgs
        {
           public LoadLookupDataEventArgs(DataRow row)
              : base(row)
           {
              FailedParsing = new Dictionary<string, string>();
           }

           public Dictionary<string, string> FailedParsing { get; private set; }

           /// <summary>
           /// Keyed by display name, so reporting the same field twice keeps only the last value.
           /// </summary>
           public void SetFieldFailedParsing(string fieldDisplayName, string value)
           {
              FailedParsing[fieldDisplayName] = value;
           }

           /// <summary>
           /// Returns null for a blank name, an absent column, or a value that is not a string,
           /// including DBNull.
           /// </summary>
           public string GetColumnValue(string columnName)
           {
              if (string.IsNullOrWhiteSpace(columnName)) { return null; }
              if (!_row.Table.Columns.Contains(columnName)) { return null; }

              return _row[columnName] as string;
           }

           public bool? GetFlagValue(string columnName)
           {
              if (string.IsNullOrWhiteSpace(columnName)) { return null; }
              if (!_row.Table.Columns.Contains(columnName)) { return null; }

              // The "as bool?" cast gives null for DBNull or any non-bool value.
              return _row[columnName] as bool?;
           }
        }

        public delegate void SaveLookupDataEventHandler(object sender, SaveLookupDataEventArgs e);
        public event SaveLookupDataEventHandler OnSaveLookupData;
        /// <summary>
        /// Wraps a new, detached row from the internal table that the handler fills; setting Cancel
        /// stops DoSave before anything is stored.
        /// </summary>
        public class SaveLookupDataEventArgs : LookupDataEventArgs
        {
           public SaveLookupDataEventArgs(DataRow row)
              : base(row)
           { }

           public bool Cancel { get; set; }

           public void SetColumnValue(string columnName, string value)
           {
              if (string.IsNullOrWhiteSpace(columnName)) { return; }

              if (!_row.Table.Columns.Contains(columnName)) { return; }

              // Writes to non-string columns are skipped silently rather than converted.
              if (_row.Table.Columns[columnName].DataType != typeof(string)) { return; }

              _row[columnName] = value;              
           }

           public void SetFlagValue(string columnName, bool value)
           {
              if (string.IsNullOrWhiteSpace(columnName)) { return; }

              if (!_row.Table.Columns.Contains(columnName)) { return; }

              // IsAssignableFrom accepts bool columns and also columns typed as object.
              if (!_row.Table.Columns[columnName].DataType.IsAssignableFrom(typeof(bool))) { return; }

               _row[columnName] = value;
           }
        }

        public delegate void BeforeLoadLookupDataEvenHandler(object sender, BeforeLoadLookupDataEventArgs e);
        public event BeforeLoadLookupDataEvenHandler OnBeforeLoadLookupData;
        public class BeforeLoadLookupDataEventArgs : LookupDataEventArgs
        {
           public BeforeLoadLookupDataEventArgs(DataRow row)
              : base(row)
           { }

           public bool PromptForOverwrite { get; set; }
        }

        #endregion //Public members

        #region Private members

        private void DoLoad(DataRow row)
        {
           // With no subscriber nothing is loaded and no message appears.
           if (OnLoadLookupData == null) { return; }

           var args = new LoadLookupDataEventArgs(row);
           OnLoadLookupData(this, args);
           if (args.FailedParsing.Any())
           {
              ShowFailedParsingMessage(args);
           }
        }        

        private void ShowFailedParsingMessage(LoadLookupDataEventArgs args)
        {
           // Each failure is a KeyValuePair, so the two grid columns bind to Key (field name) and
           // Value (the text that failed).
           var failures = args.FailedParsing.Select(kvp => kvp);
           var columns = new[]
                         {
                            new DataGridTextColumn() {                               
                               Header = FormLabels.LoadFromLookup_FailedParsing_Field, Binding = new Binding("Key") },
                            new DataGridTextColumn() { 
                               Header = FormLabels.LoadFromLookup_FailedParsing_Value, Binding = new Binding("Value") }
                         };
           CustomConfirmationBox.Show(Window.GetWindow(this), FormLabels.LoadFromLookup_FailedParsing, FormLabels.EditableLookupData, 
                                      failures, columns, MessageBoxButton.OK);
        }

        private void DoSave()
        {
           if (OnSaveLookupData == null) { return; }

           // Without a primary key there is no way to find or replace an existing entry, so the
           // save is abandoned.
           var column = _internalTable.Data.PrimaryKey.FirstOrDefault();
           if (column == null) { return; }

           var row = _internalTable.Data.NewRow();

           var args = new SaveLookupDataEventArgs(row);
           OnSaveLookupData(this, args);
           if (args.Cancel) { return; }

           // The key is read back after the handler has filled the row, so it reflects the form's
           // current values.
           var key = row[column] as string;
           var existing = _internalTable.Data.Rows.Find(key);
           // Removing the old row first keeps the primary-key constraint from rejecting the add;
           // net effect is that an entry with the same key is overwritten.
           if(existing != null)
           {
              _internalTable.Data.Rows.Remove(existing);
           }           
           _internalTable.Data.Rows.Add(row);

           // Rebuild runs before the list is rebuilt so the newly saved entry appears in the load
           // popup.
           LookupManager.Current.Rebuild();
           BuildLookupDataMenu();

           Xceed.Wpf.Toolkit.MessageBox.Show(FormLabels.SaveToLookupConfirmationMessage, FormLabels.EditableLookupData,
              MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion //Private members

        public LookupDataLoadSave()
        {
            InitializeComponent();

            // Item containers exist only after generation, so focusing the selected item has to
            // wait for this event.
            LoadPopupListBox.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorStatusChanged;
        }

        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs eventArgs)
        {
            if (LoadPopupListBox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                var index = LoadPopupListBox.SelectedIndex;
                if (index >= 0)
                {
                    // ContainerFromIndex can return null when the item is not realized, hence the
                    // check.
                    var uiListBoxItem = LoadPopupListBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                    if (uiListBoxItem != null)
                        uiListBoxItem.Focus();
                }
            }
        }

        private void LoadAgreeButton_Click(object sender, RoutedEventArgs e)
        {
           // A null selection leaves the popup open and does nothing.
           if (LoadPopupListBox.SelectedValue == null) { return; }

            // Unchecking the toggle closes the popup through its two-way IsOpen binding.
            LoadTogglePopupButton.IsChecked = false;

           var selected = LoadPopupListBox.SelectedValue.ToString();
            var column = _internalTable.Data.PrimaryKey.FirstOrDefault();
           // Matching compares ToString values against the listed key; the first match is loaded.
           foreach (var row in _table.Data.AsEnumerable())
           {
              if (row[column.ColumnName].ToString() == selected)
              {
                 DoLoad(row);
                 break; //should only be one match
              }
           }
        }

        private void LoadDisagreeButton_Click(object sender, RoutedEventArgs e)
        {
            LoadTogglePopupButton.IsChecked = false;
        }

        /// <summary>
        /// Raises PropertyChanged so the OK button's IsEnabled binding follows it.
        /// </summary>
        public bool CanLoadAgree
        {
           get { return _canLoadAgree; }
           set
           {
              _canLoadAgree = value;
              OnPropertyChanged("CanLoadAgree");
           }
        }

        public bool CanSave
        {
           get { return _canSave; }
           set
           {
              _canSave = value;
              OnPropertyChanged("CanSave");
           }
        }

        private void SaveAgreeButton_Click(object sender, RoutedEventArgs e)
        {
           DoSave();
        }

        private void SaveDisagreeButton_Click(object sender, RoutedEventArgs e)
        {
            SaveTogglePopupButton.IsChecked = false;
        }

        /// <summary>
        /// Runs when the save popup opens: the handler fills a throwaway row that is never added,
        /// only to show which key would be written; Cancel is not consulted here.
        /// </summary>
        private void SaveDropDownMenu_Checked(object sender, RoutedEventArgs e)
        {
           var column = _internalTable.Data.PrimaryKey.FirstOrDefault();
           if (column == null) { return; }           
           var row = _internalTable.Data.NewRow();

           var args = new SaveLookupDataEventArgs(row);
           if (OnSaveLookupData == null) { return; }
           OnSaveLookupData(this, args);

           var key = row[column] as string;
           

           SavePopupListBox.Items.Clear();
           SavePopupListBox.Items.Add(key);
           SavePopupListBox.SelectedIndex = 0;

           // A row already stored under that key switches the text to the overwrite warning.
           var existing = _internalTable.Data.Rows.Find(key);
           SavePopupTextBlock.Text = existing != null
                                        ? string.Format(FormLabels.SaveToLookupDuplicateWarning1, key)
                                        : string.Format(FormLabels.SaveToLookupMessage, key);
        }
    }
}
