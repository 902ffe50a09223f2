using System;
using System.Globalization;
using System.Windows;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    /// <summary>
    /// Represents the item indenter converter
    /// </summary>
    public class ItemIndenterConverter : BaseConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return new Thickness((((int)value) * float.Parse(parameter.ToString())), 0,0,0);
            }
            catch
            {
                try
                {
                    return new Thickness(((int)value), 0,0,0);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
