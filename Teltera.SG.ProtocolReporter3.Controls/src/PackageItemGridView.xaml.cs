/*
 * Wraps each package item in a selectable row, feeds those rows to the grid, and keeps a shared
 * selection collection and the header tick box in step with the row tick boxes. Assigning
 * ItemsSource rebuilds all rows as ticked. Toggling a row tick box rebuilds SelectedItems from
 * every row and recomputes the header state. Toggling the header ticks or unticks every row, with
 * a flag that stops the row handler from recomputing the header during that loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Логика взаимодействия для PackageItemGridView.xaml
    /// </summary>
    public partial class PackageItemGridView : UserControl
    {
        /// <summary>
        /// Элемент пакета, учитывающий состояние галочки выбора
        /// </summary>
        public class SelectablePackageItem : INotifyPropertyChanged
        {
            /// <summary>
            /// The wrapped item is read by every proxy property, so a null item makes those getters
            /// throw.
            /// </summary>
            public SelectablePackageItem(PackageItem item)
            {
                PackageItem = item;
            }

            public PackageItem PackageItem;

            private bool _IsSelected;
            /// <summary>
            /// Выбран ли данный элемент (в галочку удобнее забиндиться, а не в базовый)
            /// </summary>
            public bool IsSelected
            {
                get { return _IsSelected; }
                set
                {
                    // Notification is raised only on a real change, so re-ticking an already
                    // ticked row raises nothing and triggers no extra rebuild.
                    var changed = (_IsSelected != value);
                    _IsSelected = value;
                    if (changed && PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }

            #region Proxy properties for binding

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// These read-only proxies raise no change notification, so the grid shows the wrapped
            /// values as they were when the row was read.
            /// </summary>
            public string DataType { get { return PackageItem.DataType; } }
            public string InternalID { get { return PackageItem.InternalID; } }
            public string Title { get { return PackageItem.Title; } }
            public string DataTemplateCode { get { return PackageItem.DataTemplateCode; } }
            public string APArticle { get { return PackageItem.APArticle; } }
            public string LocalID { get { return PackageItem.LocalID; } }
            public DateTime? ReportPeriodStart { get { return PackageItem.ReportPeriodStart; } }
            public DateTime? ReportPeriodEnd { get { return PackageItem.ReportPeriodEnd; } }
            public DateTime? LastModified { get { return PackageItem.LastModified; } }
            public DateTime? Created { get { return PackageItem.Created; } }

            #endregion
        }

        #region View model

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<PackageItem>), typeof(PackageItemGridView), new PropertyMetadata(null, PackageItemsChanged));
        public IEnumerable<PackageItem> ItemsSource
        {
            get { return (IEnumerable<PackageItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        /// <summary>
        /// Runs on each assignment of ItemsSource; a null value returns early and leaves the
        /// previous rows in the grid.
        /// </summary>
        static void PackageItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as PackageItemGridView;
            if (view == null || view.ItemsSource == null)
                return;
            // Builds a new list of wrappers, all ticked, so earlier ticks are discarded whenever
            // the source is reassigned.
            view.PackageItemGrid.ItemsSource = view.ItemsSource.Select(item => new SelectablePackageItem(item) { IsSelected = true }).ToList();
        }

        /// <summary>
        /// Starts null and is created on the first row tick box event, then reused.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(ObservableCollection<PackageItem>), typeof(PackageItemGridView), new PropertyMetadata(null));
        public ObservableCollection<PackageItem> SelectedItems
        {
            get
            {
                return (ObservableCollection<PackageItem>)GetValue(SelectedItemsProperty);
            }
            set
            {
                SetValue(SelectedItemsProperty, value);
            }
        }

        #endregion

        public PackageItemGridView()
        {
            this.InitializeComponent();
        }

        #region View logic

        /// <summary>
        /// True only while a header handler is looping over the rows.
        /// </summary>
        private bool checkingWithHeader = false;
        /// <summary>
        /// Wired to both Checked and Unchecked, so every toggle rebuilds the whole selection rather
        /// than adding or removing one item.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (SelectedItems == null)
                SelectedItems = new ObservableCollection<PackageItem>();
            // Clearing and refilling keeps the same collection instance, so anything bound to
            // SelectedItems sees the changes.
            SelectedItems.Clear();
            SelectedItems.AddRange(PackageItemGrid.ItemsSource.Cast<SelectablePackageItem>().Where(spi => spi.IsSelected).Select(spi => spi.PackageItem));

            if (checkingWithHeader)
                return;
            var header = PackageItemGrid.Columns[0].Header as CheckBox;
            if (header == null)
                return;
            // With 3 rows and 2 ticked, All fails and Count is 2, so the header becomes null
            // (mixed); 0 ticked gives false.
            if (PackageItemGrid.ItemsSource.Cast<SelectablePackageItem>().All(i => i.IsSelected))
                header.IsChecked = true;
            else if (PackageItemGrid.ItemsSource.Cast<SelectablePackageItem>().Count(i => i.IsSelected) > 0)
                header.IsChecked = null;
            else
                header.IsChecked = false;
        }

        private void HeaderCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // Setting the flag first means row events raised by this loop only rebuild
            // SelectedItems and leave the header ticked.
            checkingWithHeader = true;
            foreach (var item in PackageItemGrid.Items.Cast<SelectablePackageItem>())
                item.IsSelected = true;
            checkingWithHeader = false;
        }

        private void HeaderCheckbox_UnChecked(object sender, RoutedEventArgs e)
        {
            // Same guarded loop as the checked handler, setting every row to unticked.
            checkingWithHeader = true;
            foreach (var item in PackageItemGrid.ItemsSource.Cast<SelectablePackageItem>())
                item.IsSelected = false;
            checkingWithHeader = false;
        }

        #endregion
    }
}
