using System;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Drawing;
using System.IO;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    /// <summary>
    /// Represents the bitmap to WPF image source converter
    /// </summary>
    public class BitmapToWPFImageSourceConverter : BaseConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public override object Convert(object value, Type targetType, object parameter,CultureInfo culture)
        {
            if (value is Bitmap)
            {
                Bitmap b = ((Bitmap)value);
                MemoryStream ms = new MemoryStream();
                b.Save(ms, b.RawFormat);
                ms.Seek(0, SeekOrigin.Begin);

                BitmapImage bmap = new BitmapImage();
                bmap.BeginInit();
                bmap.StreamSource = ms;
                bmap.EndInit();
                return bmap;
            }
            return value;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
