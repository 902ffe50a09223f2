using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using System;
using System.IO;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    /// <summary>
    /// Get indicative text dependent on the previous loaded source.
    /// </summary>
    public class PreviousSourceDisplayNameConverter : BaseConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreviousSourceDisplayNameConverter"/> class.
        /// </summary>
        public PreviousSourceDisplayNameConverter()
            : base()
        {
        }

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value as string))
            {
                return null;
            }

            if (Path.GetFileName(SettingsManager.Current.LookupFileSettings.AgencyFile) == value as string)
            {
                return string.Format(Res.FormLabels.LookupDataOverridesMessage, Res.FormLabels.AgencyLookup);
            }

            if (Path.GetFileName(SettingsManager.Current.LookupFileSettings.StateFile) == value as string)
            {
                return string.Format(Res.FormLabels.LookupDataOverridesMessage, Res.FormLabels.StateLookup);
            }

            if (Path.GetFileName(SettingsManager.Current.LookupFileSettings.ContributorFile) == value as string)
            {
                return string.Format(Res.FormLabels.LookupDataOverridesMessage, Res.FormLabels.ContributorLookup);
            }

            return null;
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
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
