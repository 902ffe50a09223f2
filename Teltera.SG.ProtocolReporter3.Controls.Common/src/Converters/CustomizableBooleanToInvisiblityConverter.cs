namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// Converts a bool into the Visibility given for true and for false (anything else counts as false).
    /// </summary>
    public class CustomizableBooleanToInvisiblityConverter : IValueConverter
    {
        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? TrueValue : FalseValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("ConvertBack() of CustomizableBooleanToInvisiblityConverter is not implemented");
        }
    }
}
