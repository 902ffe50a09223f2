using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Combo box listing the rows of a lookup table (LookupManager.Current.Data[LookupTable]),
    /// sorted by SortMember and narrowed by FilterFunction. The items are DataRowViews, so
    /// SelectedValue is the LookupSelectedValuePath column of the chosen row.
    /// </summary>
    public class LookupComboBox : ComboBox
    {
        private string _lookupTable;

        public LookupComboBox()
        {
            Loaded += (sender, e) => LoadItems();
            AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnEditTextChanged));
        }

        /// <summary>
        /// Raised when the text of the editable box changes.
        /// </summary>
        public event TextChangedEventHandler TextChanged;

        public string LookupTable
        {
            get { return _lookupTable; }
            set
            {
                _lookupTable = value;
                if (IsLoaded)
                    LoadItems();
            }
        }

        public string LookupDisplayMemberPath { get; set; }

        public string LookupSelectedValuePath { get; set; }

        public string SortMember { get; set; }

        /// <summary>
        /// Rows for which this returns false are not listed.
        /// </summary>
        public Func<DataRow, bool> FilterFunction { get; set; }

        /// <summary>
        /// Lists the rows again after the values the filter looks at have changed.
        /// </summary>
        public void FilterFunctionChanged()
        {
            LoadItems();
        }

        private void LoadItems()
        {
            if (string.IsNullOrEmpty(LookupTable) || !LookupManager.IsInitialized || !LookupManager.Current.Data.Contains(LookupTable))
                return;

            var view = new DataView(LookupManager.Current.Data[LookupTable].Data);
            if (!string.IsNullOrEmpty(SortMember))
                view.Sort = SortMember;

            // Keep the text: replacing the items clears the selection of an editable box.
            string text = Text;
            DisplayMemberPath = LookupDisplayMemberPath ?? LookupSelectedValuePath;
            SelectedValuePath = LookupSelectedValuePath;
            var rows = view.Cast<DataRowView>().Where(r => FilterFunction == null || FilterFunction(r.Row)).ToList();
            ItemsSource = rows;
            SetCurrentValue(TextProperty, text);
            // A text bound before the rows were listed selected no row, and a box that is not
            // editable shows only its selected row.
            if (SelectedIndex < 0 && !string.IsNullOrEmpty(text) && DisplayMemberPath != null && view.Table.Columns.Contains(DisplayMemberPath))
                SetCurrentValue(SelectedIndexProperty, rows.FindIndex(r => Convert.ToString(r[DisplayMemberPath]) == text));
        }

        private void OnEditTextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextChanged != null)
                TextChanged(this, e);
        }
    }
}
