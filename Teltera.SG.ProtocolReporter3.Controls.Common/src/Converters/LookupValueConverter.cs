/*
 * Turns a stored key into display text by looking it up in a table named in the converter
 * parameter. The parameter is read as a URL-style query string. The original value is returned
 * when the value or the parameter is blank, or when the lookup yields blank text.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;


namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    public class LookupValueConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string _value = value as string;
            string _parameter = parameter as string;
            if (!string.IsNullOrWhiteSpace(_value) && !string.IsNullOrWhiteSpace(_parameter))
            {
                // Example: a parameter of
                // "LookupTable=States&LookupSelectedValuePath=Code&LookupDisplayMemberPath=Name"
                // and a value of "NY" ask for Name from States where Code equals "NY".
                var _queryString = HttpUtility.ParseQueryString(_parameter);
                var _table = GetParameterValue(_queryString, "LookupTable");
                var _keyMember = GetParameterValue(_queryString, "LookupSelectedValuePath");
                var _valueMember = GetParameterValue(_queryString, "LookupDisplayMemberPath");
                // The filter has a single entry, which pairs the key column with the bound value.
                var _where = new System.Collections.Generic.Dictionary<string, object>() { { _keyMember, _value } };

                var _lookupValue = LookupHelpers.GetStringValueForQuery(_table, _valueMember, _where);
                if (!string.IsNullOrWhiteSpace(_lookupValue))
                {
                    return _lookupValue;
                }
            }
            return value;
        }

        private static string GetParameterValue(NameValueCollection nvc, string key)
        {
            // GetValues returns every value given for a repeated key, and only the first is used;
            // a key that is absent gives null.
            string[] _values = nvc.GetValues(key);
            if (_values == null) return null;
            return _values.First();
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
