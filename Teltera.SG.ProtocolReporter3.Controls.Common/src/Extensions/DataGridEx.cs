/*
 * Extension and factory helpers for the WPF DataGrid. They copy DataRow contents, apply a single
 * sort with matching column header arrows, and find columns by an attached ColumnID. They also
 * build text, wrapping-text and boolean-mark columns in code, clear the column filters of the
 * DataGridExtensions library, and tell whether a click came from inside a button. Each helper acts
 * only on the objects passed in and keeps no state.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using DataGridExtensions;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Extensions {
    public static class DataGridEx {
        //Copy basic shell of row to newly created row as a starting point.
        public static void CopyRowInto(this DataRow source, DataRow dest) {
            // Walks the destination's columns and reads the source by column name, so the source
            // table must have every non-reserved column of the destination; extra source columns
            // are ignored.
            foreach (DataColumn col in dest.Table.Columns) {
                //Don't copy over 'GUID's
                if (LookupStructure.IsReservedName(col.ColumnName) == false) {
                    dest[col] = source[col.ColumnName];
                }
            }
        }

        public static void Sort(this DataGrid grid, SortDescription sort) {
            //First, remove all the sort order from the grid.
            grid.Items.SortDescriptions.Clear();

            // A SortDescription with no property name, such as default(SortDescription), means no
            // sort. The descriptions are already cleared at this point, so only the header arrows
            // are reset.
            if (sort.PropertyName != null) {
                //Next, install the new sort order
                grid.Items.SortDescriptions.Add(sort);

                //Finally, go update the UI
                foreach (var column in grid.Columns) {
                    // Only the column whose SortMemberPath equals the sorted property shows the
                    // arrow; every other column's arrow is removed.
                    column.SortDirection = column.SortMemberPath == sort.PropertyName
                        ? sort.Direction
                        : (ListSortDirection?)null;
                }

                //And refresh the grid that we've just sorted it.
                grid.Items.Refresh();
            }
            else {
                //Nothing to sort by... clear the sorting status
                foreach (var column in grid.Columns) {
                    column.SortDirection = null;
                }

            }
        }

        #region Primitive utilities
        /// <summary>
        /// Reads the ID stored in the CustomizableDataGridColumn.ColumnIDProperty attached
        /// property, giving null if the stored value is not a string.
        /// </summary>
        public static string GetColumnID(this DataGridColumn column) {
            return column.GetValue(CustomizableDataGridColumn.ColumnIDProperty) as string;
        }

        public static void SetColumnID(this DataGridColumn column, string value) {
            column.SetValue(CustomizableDataGridColumn.ColumnIDProperty, value);
        }

        public static DataGridColumn GetColumnByID(this DataGrid grid, string columnId) {
            // Returns the first column with an equal ID, or null when none matches.
            return grid.Columns.Where(c => c.GetColumnID() == columnId).FirstOrDefault();
        }

        public static void SetColumnVisibility(this DataGrid grid, string columnId, Visibility visibility) {
            var column = grid.GetColumnByID(columnId);
            // An unknown ID is silently ignored.
            if (column != null) {
                column.Visibility = visibility;
            }
        }

        public static DataGridTextColumn CreateTextColumn(string header, string bindingPath) {
            return new DataGridTextColumn() {
                Header = header,
                Binding = new Binding(bindingPath)
            };
        }

        public static DataGridTextColumn CreateTextColumn(string header, string bindingPath, IValueConverter converter) {
            return new DataGridTextColumn() {
                Header = header,
                Binding = new Binding(bindingPath) {
                    Converter = converter
                }
            };
        }

        public static DataGridTemplateColumn CreateBoolCheckboxColumn(this BindingBase binding, DataGridLength width, string header) {
            // The trigger collapses the mark when the bound value equals false, so the mark shows
            // for true and for any other value, including null.
            var trigger = new DataTrigger { Binding = binding, Value = false };
            trigger.Setters.Add(new Setter {
                Property = UIElement.VisibilityProperty,
                Value = Visibility.Collapsed
            });

            var style = new Style();
            style.Triggers.Add(trigger);

            var factory = new FrameworkElementFactory(typeof(TextBlock));
            // A fixed glyph drawn in the Wingdings font, bold and centred in the cell.
            factory.SetValue(TextBlock.TextProperty, "ü");
            factory.SetValue(TextBlock.FontFamilyProperty, new
                FontFamily("Wingdings"));
            factory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            factory.SetValue(TextBlock.HorizontalAlignmentProperty,
                HorizontalAlignment.Center);
            factory.SetValue(TextBlock.VerticalAlignmentProperty,
                VerticalAlignment.Center);

            // Every cell this template creates shares one Style instance.
            factory.SetValue(TextBlock.StyleProperty, style);

            return new DataGridTemplateColumn {
                CellTemplate = new DataTemplate { VisualTree = factory },
                Width = width,
                Header = header
            };
        }

        public static DataGridTemplateColumn CreateWrappingTextColumn(BindingBase binding, DataGridLength width, string header) {
            var factory = new FrameworkElementFactory(typeof(TextBlock));
            // WrapWithOverflow breaks lines at word boundaries and lets a word longer than the
            // column overflow instead of splitting it.
            factory.SetValue(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.WrapWithOverflow);
            factory.SetBinding(TextBlock.TextProperty, binding);


            return new DataGridTemplateColumn {
                CellTemplate = new DataTemplate { VisualTree = factory },
                Width = width,
                Header = header
            };
        }

        public static void ClearDGXFilters(this DataGrid grid)
        {
            foreach (var column in grid.Columns)
            {
                // Columns that already have no filter are left untouched.
                if (DataGridFilterColumn.GetFilter(column) != null)
                {
                    DataGridFilterColumn.SetFilter(column, null);
                }

            }
        }
        
        public static bool IsRowDoubleClickOnButton(DependencyObject originalSource)
        {
            var dependencyObject = originalSource;
            // Walks up the visual tree from the event source. Any Button on the way, including the
            // source itself, makes the result true; reaching the root gives false.
            while (dependencyObject != null && !(dependencyObject is Button))
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            if(dependencyObject is Button)
                {
                    return true;        
                }
            return false;
        }

        #endregion
    }
}
