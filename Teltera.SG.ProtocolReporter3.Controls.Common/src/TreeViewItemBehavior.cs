/*
 * Attached behavior that gives a TreeViewItem keyboard focus when that item becomes selected. It
 * is turned on for an item by setting IsFocusedWhenSelected to true on it.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    using System.Windows;
    using System.Windows.Controls;
    public static class TreeViewItemBehavior
    {
        /// <summary>
        /// Default is false. The change callback adds or removes the Selected handler on the item.
        /// </summary>
        public static readonly DependencyProperty IsFocusedWhenSelectedProperty =
            DependencyProperty.RegisterAttached(
                "IsFocusedWhenSelected",
                typeof(bool),
                typeof(TreeViewItemBehavior),
                new UIPropertyMetadata(false, OnIsFocusedWhenSelectedChanged));

        public static bool GetIsFocusedWhenSelected(TreeViewItem treeViewItem)
        {
            return (bool) treeViewItem.GetValue(IsFocusedWhenSelectedProperty);
        }

        public static void SetIsFocusedWhenSelected(TreeViewItem treeViewItem, bool value)
        {
            treeViewItem.SetValue(IsFocusedWhenSelectedProperty, value);
        }

        private static void OnIsFocusedWhenSelectedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem item = depObj as TreeViewItem;

            if (item == null)
            {
                return;
            }

            // The callback runs only when the value actually changes, so setting true twice does
            // not subscribe twice.
            if ((bool)e.NewValue)
            {
                item.Selected += OnTreeViewItemSelected;
            }
            else
            {
                item.Selected -= OnTreeViewItemSelected;
            }
        }

        private static void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles up to ancestor items that may also have the behavior. This check
            // makes each selection handled once, by the selected item's own subscription.
            if (sender != e.OriginalSource)
            {
                return;
            }

            TreeViewItem item = e.OriginalSource as TreeViewItem;

            // Skips the Focus call when the item already has focus.
            if (item != null && !item.IsFocused)
            {
                item.Focus();
            }
        }
    }
}
