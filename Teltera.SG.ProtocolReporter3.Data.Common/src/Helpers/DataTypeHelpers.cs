/*
 * Static readers that fetch a value by key from an object dictionary. A value that already has the
 * target type is returned as is; any other value is parsed from its text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    /// <summary>
    /// Reads typed values out of a loosely typed settings dictionary (e.g. one read from a JSON file).
    /// A missing key, a null or an unconvertible value gives back the default.
    /// </summary>
    public static class DataTypeHelpers
    {
        public static bool GetBoolValue(IDictionary<string, object> data, string key, bool defaultValue)
        {
            object value;
            bool result;
            // A null dictionary, a missing key and a null value all give the default.
            if (data == null || !data.TryGetValue(key, out value) || value == null)
                return defaultValue;
            if (value is bool)
                return (bool)value;
            // bool.TryParse accepts "True" or "false" in any case, but not "1", which gives the
            // default.
            return bool.TryParse(value.ToString(), out result) ? result : defaultValue;
        }

        public static string GetStringValue(IDictionary<string, object> data, string key, string defaultValue)
        {
            object value;
            if (data == null || !data.TryGetValue(key, out value))
                return defaultValue;
            // Unlike the bool reader, a key with a null value gives null, not the default. Other
            // values convert with the invariant culture, so 1.5 gives "1.5".
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static DateTime? GetDateTimeValue(IDictionary<string, object> data, string key, DateTime? defaultValue)
        {
            object value;
            DateTime result;
            if (data == null || !data.TryGetValue(key, out value))
                return defaultValue;
            // A present null gives null, while unparseable text such as "abc" gives the default.
            if (value == null)
                return null;
            if (value is DateTime)
                return (DateTime)value;
            return DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : defaultValue;
        }
    }
}
