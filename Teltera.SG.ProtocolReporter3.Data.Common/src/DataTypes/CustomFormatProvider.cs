/*
 * Formats PR3Quantity values and nullable doubles as text with three decimal places, using the
 * current culture's number format. CustomFormatProvider returns a new PR3QuantityCustomFormatter
 * only when asked for the PR3Quantity type, and null for any other type. Both formatters return
 * null for a null argument and fall back to ToString for arguments of other types.
 */
using System;
using System.Globalization;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    public class CustomFormatProvider : IFormatProvider
    {
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(PR3Quantity))
            {
                return new PR3QuantityCustomFormatter();
            }
            return null;
        }
    }

    public class PR3QuantityCustomFormatter : ICustomFormatter
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if(arg == null)
                return null;

            var val = arg as PR3Quantity;
            if (val == null)
            {
                return arg.ToString();
            }

            if (val.Value.HasValue)
            {
                NumberFormatInfo currentCulture = CultureInfo.CurrentCulture.NumberFormat;

                int decimals = 3;
                string decimalFormat = string.Format("N{0}", decimals);

                // The "value" format gives only the number. Any other format, null included,
                // appends a space and UnitOfQuantity, so 1234.5 under an en-US culture becomes
                // "1,234.500" followed by the unit.
                switch (format)
                {
                    case "value":
                        return val.Value.Value.ToString(decimalFormat, currentCulture);
                    case "G":
                    default:
                        return val.Value.Value.ToString(decimalFormat, currentCulture) + " " + val.UnitOfQuantity;
                }
            }
            else
            {
                return null;
            }
        }
    }

    public class DoubleCustomFormatter : ICustomFormatter
    {
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if(arg == null)
                return null;

            // A boxed double unboxes to a double? here, while any other type gives null and is
            // returned as its ToString text.
            var val = arg as double?;
            if (val == null)
            {
                return arg.ToString();
            }

            if (val.HasValue)
            {
                NumberFormatInfo currentCulture = CultureInfo.CurrentCulture.NumberFormat;

                int decimals = 3;
                string decimalFormat = string.Format("N{0}", decimals);

                // Every format string yields the same N3 text, so 2.0 prints as "2.000" under an
                // en-US culture.
                switch (format)
                {
                    case "G":
                    default:
                        return val.Value.ToString(decimalFormat, currentCulture);
                }
            }
            else
            {
                return null;
            }
        }
    }
}
