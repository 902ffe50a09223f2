namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    ///     A value converter that takes in an instance of <see cref="TreeViewItem" /> and returns an instance of
    ///     <see cref="Thickness" />.
    /// </summary>
    public class LeftMarginMultiplierConverter : IValueConverter
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the length.
        /// </summary>
        public double Length { get; set; }

        #endregion

        #region Members

        /// <summary>
        ///     A method that converts a <see cref="TreeViewItem" /> object into a <see cref="Thickness" /> object.
        /// </summary>
        /// <param name="value">The <see cref="TreeViewItem" /> to convert.</param>
        /// <param name="targetType">The target type in which to convert.</param>
        /// <param name="parameter">The value for the parameter.</param>
        /// <param name="culture">The current culture that the application is use.</param>
        /// <returns>Returns an instance of <see cref="Thickness" /> for the converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as TreeViewItem;
            if (item == null)
            {
                return new Thickness(0);
            }

            return new Thickness(this.Length * item.GetDepth(), 0, 0, 0);
        }

        /// <summary>
        ///     This method cannot be used for converting a <see cref="Thickness" /> value back to a <see cref="TreeViewItem" />.
        /// </summary>
        /// <param name="value">This value does not matter because the method throws a <see cref="NotSupportedException" />.</param>
        /// <param name="targetType">This value does not matter because the method throws a <see cref="NotSupportedException" />.</param>
        /// <param name="parameter">This value does not matter because the method throws a <see cref="NotSupportedException" />.</param>
        /// <param name="culture">This value does not matter because the method throws a <see cref="NotSupportedException" />.</param>
        /// <returns>This method will never return because it throws a <see cref="NotSupportedException" />.</returns>
        /// <exception cref="NotSupportedException">This method always throws the exception.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
