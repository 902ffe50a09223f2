using System.Collections.Generic;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    public static class StringHelpers
    {
        /// <summary>
        /// True when the value equals one of the given values.
        /// </summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }

        public static bool In<T>(this T value, IEnumerable<T> values)
        {
            return values.Contains(value);
        }

        /// <summary>
        /// Combines a list of strings together, using ", " as a separator, and " or " as the conjunction before the last item.
        /// </summary>
        /// <param name="list">The collection of strings to be enumerated... </param>
        /// <returns>The formatted string, i.e. string.Empty if list has no elements, list.First() if list has 1 item, "{0} or {1}" if 2 items, or "{0}, {1}, or {2}" if more.</returns>
        public static string CombineWithOrConjunction(this IEnumerable<string> list)
        {
            return CombineWithOrConjunction_en(list);
        }

        private static string CombineWithOrConjunction_en(IEnumerable<string> list)
        {
            if (!list.Any())
                return string.Empty;
            else if (list.Count() == 1)
                return list.First();
            else if (list.Count() == 2)
                return string.Format("{0} or {1}", list.First(), list.Last());
            else
            {
                var butLast = list.Take(list.Count() - 1);
                return string.Format("{0}, or {1}", string.Join(", ", butLast), list.Last());
            }
        }
    }
}
