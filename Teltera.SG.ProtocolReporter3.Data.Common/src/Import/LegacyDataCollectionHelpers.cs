using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public static class LegacyDataCollectionHelpers
    {
        /// <summary>
        /// Appends the item to the collection unless it is null.
        /// </summary>
        public static void AddIfNotNull<T>(this ICollection<T> collection, T item) where T : class
        {
            if (item != null)
            {
                collection.Add(item);
            }
        }
    }
}
