// Stand-in for DataGridExtensions (not served by any registry): only the members Protocol Reporter 3 uses, built on WPF's own DataGrid.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DataGridExtensions
{
    /// <summary>A column filter that decides on the value of the column's cell.</summary>
    public interface IContentFilter
    {
        bool IsMatch(object value);
    }

    /// <summary>The filter of a column: an IContentFilter, or any other object whose text the cell text must contain.</summary>
    public static class DataGridFilterColumn
    {
        public static readonly DependencyProperty FilterProperty = DependencyProperty.RegisterAttached("Filter", typeof(object), typeof(DataGridFilterColumn));

        public static object GetFilter(DataGridColumn column)
        {
            return column.GetValue(FilterProperty);
        }

        public static void SetFilter(DataGridColumn column, object value)
        {
            column.SetValue(FilterProperty, value);
        }
    }

    public static class DataGridFilter
    {
        private static readonly DependencyProperty FilterProperty = DependencyProperty.RegisterAttached("Filter", typeof(DataGridFilterHost), typeof(DataGridFilter));

        /// <summary>The grid's filter host, made on first use.</summary>
        public static DataGridFilterHost GetFilter(DataGrid dataGrid)
        {
            var host = (DataGridFilterHost)dataGrid.GetValue(FilterProperty);
            if (host == null)
            {
                dataGrid.SetValue(FilterProperty, host = new DataGridFilterHost(dataGrid));
            }
            return host;
        }
    }

    /// <summary>Applies the column filters of a grid to its items.</summary>
    public class DataGridFilterHost
    {
        private readonly DataGrid _dataGrid;

        internal DataGridFilterHost(DataGrid dataGrid)
        {
            _dataGrid = dataGrid;
        }

        /// <summary>Shows only the items whose cells match every column filter.</summary>
        internal void EvaluateFilter()
        {
            var filters = _dataGrid.Columns.Select(c => (Column: c, Filter: DataGridFilterColumn.GetFilter(c))).Where(f => f.Filter != null).ToList();
            if (_dataGrid.Items.CanFilter)
            {
                _dataGrid.Items.Filter = filters.Count == 0 ? null : item => filters.All(f => IsMatch(f.Filter, CellValue(f.Column, item)));
            }
        }

        private static bool IsMatch(object filter, object value)
        {
            return filter is IContentFilter contentFilter
                ? contentFilter.IsMatch(value)
                : (value?.ToString() ?? string.Empty).IndexOf(filter.ToString(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The value at the column's binding path (else its SortMemberPath) on the item.</summary>
        private static object CellValue(DataGridColumn column, object item)
        {
            string path = ((column as DataGridBoundColumn)?.Binding as Binding)?.Path?.Path ?? column.SortMemberPath;
            foreach (string name in (path ?? string.Empty).Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            }
            return item;
        }
    }
}
