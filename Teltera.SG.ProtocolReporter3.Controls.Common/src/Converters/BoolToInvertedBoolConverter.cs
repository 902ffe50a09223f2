/*
 * Turns a bound bool into its opposite, one way only. A null or non-bool input gives false, and
 * converting back always throws.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    public class BoolToInvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: true gives false and false gives true, but the string "true" is not a bool
            // and so gives false.
            if (value is bool)
                return !((bool)value);
            else    
                return false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack() of BoolToInvertedBoolConverter is not implemented");
        }
    }
}
