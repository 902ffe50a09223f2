/*
 * Turns the converter parameter, a name such as "Warning" or "Stop", into a WPF image source of
 * the matching Windows system icon; the bound value itself is ignored.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    /// <summary>
    /// Gives the system icon named by the parameter (a MessageBoxImage name) as an image source
    /// </summary>
    public class SystemIconConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Icon icon;
            // Names are matched case-sensitively, and synonyms share one icon: Hand, Stop and
            // Error all give the error icon.
            switch (parameter as string)
            {
                case "Hand":
                case "Stop":
                case "Error":
                    icon = SystemIcons.Error;
                    break;
                case "Question":
                    icon = SystemIcons.Question;
                    break;
                case "Exclamation":
                case "Warning":
                    icon = SystemIcons.Warning;
                    break;
                case "Asterisk":
                case "Information":
                    icon = SystemIcons.Information;
                    break;
                default:
                    // An unknown name, or a parameter that is not a string, yields no image.
                    return null;
            }

            // Copies the whole icon into a bitmap source at its own size, with no cropping.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
