/*
 * Provides a popup picker that shows lookup rows from LookupManager.Current, one tab per group
 * plus a final free-text tab, and exposes the choice through the two-way Value property. The first
 * successful opening of SelectionPopup builds the tabs once: PrimaryGroup comes first, then the
 * other groups in name order. Each tab holds a depth-first list of rows, nested by Level when
 * LookupParentPath names a parent column. Picking a list entry stores its group, value and
 * description in Value and closes the popup. Closing while the free-text tab is selected stores
 * the typed text instead, or clears Value when the text is blank.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public partial class GroupedLookupComboBox : UserControl
    {
        /// <summary>
        /// BranchAndLeaf lets every row be picked. LeafOnly matters only in parent/child mode,
        /// where rows that have children become unselectable.
        /// </summary>
        public enum SelectionModes
        {
            BranchAndLeaf,
            LeafOnly,
        }
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionModes), typeof(GroupedLookupComboBox)
            , new PropertyMetadata(SelectionModes.BranchAndLeaf));

        /// <summary>
        /// Two-way by default. The control changes it through SetCurrentValue, so an existing
        /// binding stays in place.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(GroupedLookupValue), typeof(GroupedLookupComboBox)
            , new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public SelectionModes SelectionMode
        {
            get { return (SelectionModes)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public GroupedLookupValue Value
        {
            get
            {
                return (GroupedLookupValue)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public string LookupTable { get; set; }
        public string PrimaryGroup { get; set; }

        /// <summary>
        /// When set, rows are read from DataByTemplate under this key instead of from the plain
        /// Data collection.
        /// </summary>
        public string DataTemplate { get; set; }
		
		public string LookupDisplayMemberPath { get; set; }

        public string LookupSelectedValuePath { get; set; }

        public string LookupGroupPath { get; set; }

        /// <summary>
        /// When empty, each group is a flat list at level 0. Otherwise a row is nested under the
        /// row whose selected value equals this column, and null marks a root.
        /// </summary>
        public string LookupParentPath { get; set; }

        /// <summary>
        /// Optional per-row filter. In parent/child mode it can only turn off rows that
        /// SelectionMode left selectable; in flat mode it alone decides.
        /// </summary>
        public Func<DataRow, bool> IsSelectableFunction { get; set; }
		
		/// <summary>
		/// Distinct non-null group names from the last load, empty until the first load. A Value
		/// whose GroupID is not among them is treated as free text.
		/// </summary>
		private string[] _lookupGroupNames = new string[0];

        /// <summary>
        /// Set after the first successful load, so later openings keep the existing tabs.
        /// </summary>
        bool _isLoaded;
        /// <summary>
        /// True while code sets tab or list selections, so ListBox_SelectionChanged ignores those
        /// changes.
        /// </summary>
        bool _isOpening;

        public GroupedLookupComboBox()
        {
            InitializeComponent();
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            this.SelectionPopup.SetCurrentValue(Popup.IsOpenProperty, false);
        }

        /// <summary>
        /// The close button, Escape, Enter, OK and list picks all close the popup, so free-text
        /// input is saved in this one place.
        /// </summary>
        void SelectionPopup_Closed(object sender, EventArgs e)
        {
           SaveTextboxOnClose();
        }

        void Control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                e.Handled = true;
                this.SelectionPopup.SetCurrentValue(Popup.IsOpenProperty, false);
            }
        }

        /// <summary>
        /// Prefills the free-text box only when Value's GroupID is not a loaded group name, such as
        /// the null GroupID that SaveTextboxOnClose writes.
        /// </summary>
        void VoluntaryExtensionTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;

            if (tb == null)
            {
                return;
            }

            if(this.Value != null
                && tb.DataContext is VoluntaryExtensionItem
                && !this._lookupGroupNames.Contains(this.Value.GroupID))
            {
                tb.Text = this.Value.Description;
            }
        }

        private void VoluntaryExtensionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(!(sender is TextBox))
            {
                return;
            }

            if(e.Key == Key.Return || e.Key == Key.Enter)
            {
                this.SelectionPopup.IsOpen = false;
                e.Handled = true;
            }
        }

        void VoluntaryOKButton_Click(object sender, RoutedEventArgs e)
        {
            this.SelectionPopup.IsOpen = false;
        }

        /// <summary>
        /// Acts only when the free-text tab is selected, so closing after a list pick leaves that
        /// pick untouched. Whitespace-only text clears Value; any other text becomes a value with
        /// null GroupID and Value.
        /// </summary>
        void SaveTextboxOnClose()
        {
            if(this.LookupTabs.SelectedItem is VoluntaryExtensionItem)
            {
                var tb = this.LookupTabs.FindChild<TextBox>("VoluntaryExtensionTextBox");

                if(tb != null)
                {
                    if(string.IsNullOrWhiteSpace(tb.Text))
                    {
                        //-----
                        //clear
                        //-----
                        this.SetCurrentValue(ValueProperty, null);
                    }
                    else
                    {
                        var gim = new GroupedLookupValue();
                        gim.GroupID = null;
                        gim.Value = null;
                        gim.Description = tb.Text;

                        this.SetCurrentValue(ValueProperty, gim);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only this group's rows and starts the tree walk at the roots (parent null, level
        /// 0).
        /// </summary>
        private LookupGroupItem CreateLookupGroupItem(string groupName, DataTable data)
        {
            var groupData = data.AsEnumerable().Where(dr => (dr[this.LookupGroupPath] as string) == groupName).ToList();
            var dataList = new List<GroupedLookupData>();

            GetLookupGroupData(groupData, null, 0, dataList);

            return new LookupGroupItem()
            {
                Name = groupName,
                Data = dataList.ToArray()
            };
        }

        /// <summary>
        /// Appends rows depth-first and returns whether any row has the given parent; the caller
        /// uses that result to learn whether a row has children. Example with LeafOnly: rows A
        /// (parent null) and A1 (parent A) yield A at level 0, unselectable, then A1 at level 1,
        /// selectable.
        /// </summary>
        private bool GetLookupGroupData(IEnumerable<DataRow> data, string parent, int level, List<GroupedLookupData> list)
        {
            if (!string.IsNullOrEmpty(this.LookupParentPath))
            {
                var parentData = data.Where(dr => (dr[this.LookupParentPath] as string) == parent).ToList();

                foreach(var child in parentData)
                {
                    var gld = new GroupedLookupData()
                    {
                        Level = level,
                        Value = child[this.LookupSelectedValuePath] as string,
                        Description = child[this.LookupDisplayMemberPath] as string
                    };

                    // Added before recursing so each parent comes before its children.
                    // IsSelectable is set afterwards because hasChild is known only then.
                    list.Add(gld);

                    var hasChild = GetLookupGroupData(data, child[this.LookupSelectedValuePath] as string, level + 1, list);

                    gld.IsSelectable = this.SelectionMode == SelectionModes.BranchAndLeaf
                        || this.SelectionMode == SelectionModes.LeafOnly && !hasChild;

                    if(gld.IsSelectable && this.IsSelectableFunction != null)
                    {
                        gld.IsSelectable = this.IsSelectableFunction.Invoke(child);
                    }
                }

                return parentData.Any();
            }
            else
            {
                // Without a parent column, every row sits at the given level and SelectionMode is
                // not consulted.
                list.AddRange(data.Select(dr =>
                {
                    return new GroupedLookupData
                    {
                        IsSelectable = this.IsSelectableFunction != null ? this.IsSelectableFunction.Invoke(dr) : true,
                        Level = level,
                        Value = dr[this.LookupSelectedValuePath] as string,
                        Description = dr[this.LookupDisplayMemberPath] as string
                    };
                }));
                return data.Any();
            }
        }

        /// <summary>
        /// Leaves the tabs unbuilt when the table, the template entry, or the value, display or
        /// group column is missing. Also returns when the tabs were already built.
        /// </summary>
        void SelectionPopup_Opened(object sender, EventArgs e)
        {
            if(string.IsNullOrEmpty(this.LookupTable)
                || !LookupManager.Current.Data.Contains(this.LookupTable)
                || (!string.IsNullOrEmpty(this.DataTemplate) 
                    && !LookupManager.Current.DataByTemplate.ContainsKey(this.DataTemplate))
                || !LookupManager.Current.Data[this.LookupTable].Data.Columns.Contains(this.LookupSelectedValuePath)
                || !LookupManager.Current.Data[this.LookupTable].Data.Columns.Contains(this.LookupDisplayMemberPath)
                || !LookupManager.Current.Data[this.LookupTable].Data.Columns.Contains(this.LookupGroupPath)
                || this._isLoaded)
            {
                return;
            }

            var lookupEntries = string.IsNullOrEmpty(this.DataTemplate) 
                ? LookupManager.Current.Data[this.LookupTable].Data
                : LookupManager.Current.DataByTemplate[this.DataTemplate][this.LookupTable].Data;

            this._isOpening = true;

            // Holds the LookupGroupItem tabs and then one VoluntaryExtensionItem, so the free-text
            // tab is always last.
            var groups = new List<object>();

            // PrimaryGroup gets the first tab only if some row carries it. The loop below excludes
            // it so it is not added twice.
            if (lookupEntries.AsEnumerable().Any(dr => (dr[this.LookupGroupPath] as string) == this.PrimaryGroup))
            {
                groups.Add(CreateLookupGroupItem(this.PrimaryGroup, lookupEntries));
            }

            foreach (var groupName in lookupEntries.AsEnumerable().Select(dr => dr[this.LookupGroupPath] as string).Where(x => x != null && x != this.PrimaryGroup).Distinct().OrderBy(x => x))
            {
                groups.Add(CreateLookupGroupItem(groupName, lookupEntries));
            }

            this._lookupGroupNames = lookupEntries.AsEnumerable().Select(dr => dr[this.LookupGroupPath] as string).Where(x => x != null).Distinct().ToArray();

            groups.Add(new VoluntaryExtensionItem() { Name = FormLabels.VoluntaryExtension });

            this.LookupTabs.ItemsSource = groups;

            // Tab choice: the tab named by Value.GroupID; otherwise the last (free-text) tab when
            // Value has a description; otherwise the first tab, which is the free-text tab when no
            // group exists.
            var containtedTab = this.Value != null ? groups.Where(t => t is LookupGroupItem && (t as LookupGroupItem).Name == this.Value.GroupID).FirstOrDefault() : null;

            if(containtedTab != null)
            {
                this.LookupTabs.SelectedItem = containtedTab;
            }
            else if(this.Value != null && !string.IsNullOrWhiteSpace(this.Value.Description))
            {
                this.LookupTabs.SelectedIndex = this.LookupTabs.Items.Count - 1;
            }
            else
            {
                this.LookupTabs.SelectedIndex = 0;
            }

            // Set only here, so an early return above leaves _isLoaded false and a later opening
            // tries again.
            this._isLoaded = true;
            this._isOpening = false;
        }

        /// <summary>
        /// Builds a new value from the picked row and the tab's Name, which is null when the list's
        /// DataContext is not a group tab.
        /// </summary>
        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lb = sender as ListBox;

            if(lb == null || this._isOpening)
            {
                return;
            }

            if(lb.SelectedItem != null)
            {
                var glm = lb.SelectedItem as GroupedLookupData;
                if (glm == null)
                {
                    return;
                }

                string group = null;
                var groupIm = lb.DataContext as LookupGroupItem;
                if(groupIm != null)
                {
                    group = groupIm.Name;
                }

                var value = new GroupedLookupValue();
                value.GroupID = group;
                value.Value = glm.Value;
                value.Description = glm.Description;

                this.SetCurrentValue(ValueProperty, value);

                this.SelectionPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Preselects the first entry, in list order, whose Value equals Value.Value. _isOpening is
        /// raised around the assignment so the preselection is not taken as a new pick.
        /// </summary>
        void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            var lb = sender as ListBox;
            if(lb == null || this.Value == null)
            {
                return;
            }

            this._isOpening = true;

            var groupIm = lb.DataContext as LookupGroupItem;
            if (groupIm == null)
            {
                return;
            }

            int index = 0;
            foreach(var gd in groupIm.Data)
            {
                if(gd.Value == this.Value.Value)
                {
                    lb.SelectedIndex = index;

                    this._isOpening = false;

                    return;
                }

                index++;
            }

            this._isOpening = false;
        }
    }

    /// <summary>
    /// One group tab: its name and its rows in display order.
    /// </summary>
    public class LookupGroupItem
    {
        public string Name { get; set; }
        public GroupedLookupData[] Data { get; set; }
    }

    /// <summary>
    /// One row of a group tab. Level is the nesting depth from the tree walk, with 0 for roots.
    /// </summary>
    public class GroupedLookupData
    {
        public string Value { get; set; }
        public string Description { get; set; }
        public int Level { get; set; }

        public bool IsSelectable { get; set; }
    }

    /// <summary>
    /// Marks the free-text tab, which SaveTextboxOnClose and VoluntaryExtensionTextBox_Loaded
    /// recognise by its type.
    /// </summary>
    public class VoluntaryExtensionItem
    {
        public string Name { get; set; }
    }
}
