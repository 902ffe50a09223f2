namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    ///     The tree view item extensions.
    /// </summary>
    public static class TreeViewItemExtensions
    {
        #region Members

        /// <summary>
        ///     Calculates the depth that the specified item is in the tree.
        /// </summary>
        /// <param name="item">The item whose depth to calculate.</param>
        /// <returns>Returns the depth of the item.</returns>
        public static int GetDepth(this TreeViewItem item)
        {
            TreeViewItem parent;
            while ((parent = GetParent(item)) != null)
            {
                return GetDepth(parent) + 1;
            }

            return 0;
        }

        /// <summary>
        ///     Gets the parent <see cref="TreeViewItem" /> of the specified item via the visual tree.
        /// </summary>
        /// <param name="item">The item whose parent to retrieve.</param>
        /// <returns>Returns the parent <see cref="TreeViewItem" />.</returns>
        private static TreeViewItem GetParent(TreeViewItem item)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(item);

            while (parent != null && !(parent is TreeViewItem || parent is TreeView))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as TreeViewItem;
        }

        #endregion
    }
}
