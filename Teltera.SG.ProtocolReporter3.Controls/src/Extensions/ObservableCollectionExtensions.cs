using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Controls.Extensions
{
    /// <summary>Extensions for working with observable collections.</summary>
    internal static class ObservableCollectionExtensions
    {
        #region Methods

        /// <summary>Appends a range of items to a collection.</summary>
        /// <param name="instance">The collection to append items to.</param>
        /// <param name="items">The collection of items to append.</param>
        public static void AddRange<T>(this ObservableCollection<T> instance, IEnumerable<T> items)
        {
            foreach (T item in items) instance.Add(item);
        }

        #endregion
    }
}
