/*
 * Abstract base for the value converters: each subclass must override both IValueConverter
 * methods, Convert and ConvertBack, which a binding calls when moving values to and from the
 * source.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    /// <summary>
    /// Base class of the value converters
    /// </summary>
    public abstract class BaseConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
