/*
 * One-way WPF value converter that shows a numeric value divided by 100, or nothing when the value
 * is null or cannot be read as a number.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(double), typeof(double))]
    public class DivideDoubleBy100Converter : IValueConverter
    {
        /// <summary>
        /// Formats the value with the "G" format through DoubleCustomFormatter, then parses it back
        /// in the binding's culture with NumberStyles.Any. A parsed 250 is returned as 2.5.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            var formatter = new DoubleCustomFormatter();
            string obj = formatter.Format("G", value, null);
            double d;
            if (Double.TryParse(obj, System.Globalization.NumberStyles.Any, culture, out d))
                return d / 100;

            return null;
        }
        /// <summary>
        /// Only display is supported, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
