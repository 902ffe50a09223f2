using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    /// <summary>
    /// Class to hold an amount with its unit of quantity.
    /// </summary>
    [Serializable]
    [PR3ExportableClass("Quantity")]
    public class PR3Quantity : IIndexField, IFormattable
    {
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public decimal? Value { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string UnitOfQuantity { get; set; }

        /// <summary>
        /// Formats the quantity with the formatter that the provider supplies for <see cref="PR3Quantity"/>
        /// (see <see cref="CustomFormatProvider"/>: "value" gives the number only, "G" the number and unit).
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            ICustomFormatter formatter = formatProvider != null ? formatProvider.GetFormat(typeof(PR3Quantity)) as ICustomFormatter : null;
            if (formatter == null)
            {
                formatter = new PR3QuantityCustomFormatter();
            }

            return formatter.Format(format, this, formatProvider);
        }

        /// <summary>
        /// The number and unit, e.g. "1,234.500 kg", or null when there is no value.
        /// </summary>
        public override string ToString()
        {
            return ToString("G", new CustomFormatProvider());
        }

        public void IndexAsFieldForSearch(IndexingResult result, string name)
        {
            result.IndexField(name, ToString());
        }
    }

    public static class PR3QuantityParser
    {
        /// <summary>
        /// A number in the given culture, optionally followed by the unit, e.g. "12.5 kg".
        /// </summary>
        private static readonly Regex QuantityFormat = new Regex(@"^\s*(?<value>[-+]?[\d.,]*\d)\s*(?<unit>.*?)\s*$", RegexOptions.Singleline);

        public static bool TryParse(string s, out PR3Quantity quantity, CultureInfo culture)
        {
            quantity = null;
            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            Match m = QuantityFormat.Match(s);
            decimal value;
            if (!m.Success || !decimal.TryParse(m.Groups["value"].Value, NumberStyles.Number, culture, out value))
            {
                return false;
            }

            quantity = new PR3Quantity
                       {
                           Value = value,
                           UnitOfQuantity = string.IsNullOrWhiteSpace(m.Groups["unit"].Value) ? null : m.Groups["unit"].Value
                       };
            return true;
        }
    }
}
