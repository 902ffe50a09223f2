using System;
using System.Globalization;
using System.Windows;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    /// <summary>
    /// Shows a number in the current culture and reads the text back in the current culture with
    /// group separators allowed, as the program's number format (CustomFormatProvider,
    /// DoubleCustomFormatter) writes it. Blank text gives null for a nullable number; text that is
    /// not a number is a conversion error, as with the default conversion.
    /// </summary>
    public class CurrentCultureNumberConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Type numberType = Nullable.GetUnderlyingType(targetType) ?? targetType;
            decimal number;
            if (string.IsNullOrWhiteSpace(value as string) && numberType != targetType)
                return null;
            if (!decimal.TryParse(value as string, NumberStyles.Number, CultureInfo.CurrentCulture, out number))
                return DependencyProperty.UnsetValue;
            return System.Convert.ChangeType(number, numberType, CultureInfo.CurrentCulture);
        }
    }
}
