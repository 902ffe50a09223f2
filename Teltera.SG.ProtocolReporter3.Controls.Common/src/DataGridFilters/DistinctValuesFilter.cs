/*
 * Matches a grid cell when its text equals one of a fixed set of strings, and lets every value
 * through while that set is null or empty.
 */
using System.Linq;
using DataGridExtensions;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.DataGridFilters
{
    public class DistinctValuesFilter : IContentFilter
    {
        public string[] FilterValues;

        public DistinctValuesFilter()
        {
        }

        public DistinctValuesFilter(string[] filters)
        {
            FilterValues = filters;
        }

        public bool IsMatch(object value)
        {

            if (FilterValues == null || FilterValues.Length == 0) return true;

            // A null cell value becomes a null string, so it matches only if the array itself
            // holds null.
            return FilterValues.Contains(value?.ToString());
        }
    }
}
