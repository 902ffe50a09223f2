/*
 * One-way WPF value converter that shortens strings longer than a fixed length and adds an
 * ellipsis.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class TruncateConverter : IValueConverter
    {
        private int _maxCharacters;

        public TruncateConverter(int maxCharacters)
        {
            this._maxCharacters = maxCharacters;
        }

        /// <summary>
        /// Keeps the first maxCharacters characters and appends "...", so with 5, "Protocol"
        /// becomes "Proto...". Shorter strings and non-string values pass through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as string;
            if (val != null &&
                val.Length > this._maxCharacters)
            {
                return string.Format("{0}...", val.Substring(0, this._maxCharacters));
            }

            return value;
        }

        /// <summary>
        /// Truncated text cannot be restored, so only display is supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
