/*
 * Turns a bound value into display text. An enum gets its localized description, falling back to
 * GetDescription when none is found; any other non-null value uses ToString, and null yields null.
 * The conversion is one-way, so ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using Teltera.SG.ProtocolReporter3.Controls.Common.Converters;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Extensions
{
    public class EnumDescriptionConverter : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string res = null;

            if(value is Enum)
            {
                Enum valEnum = (Enum)value;
                if (!EnumEx.TryGetLocalizedDescription(valEnum, out res))
                {
                    res = valEnum.GetDescription();
                }
            } else if(value != null)
            {
                res = value.ToString();
            }

            return res;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
