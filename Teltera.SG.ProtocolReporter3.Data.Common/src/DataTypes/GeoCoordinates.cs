using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    /// <summary>
    /// Class to hold a latitude and longitude, each as entered text with its hemisphere.
    /// </summary>
    [Serializable]
    [PR3ExportableClass("Coordinates")]
    public class GeoCoordinates
    {
        /// <summary>
        /// Degrees, then optional minutes and seconds (° ' ′ " ″ or spaces between them), then an optional hemisphere letter.
        /// A comma may stand for the decimal point.
        /// </summary>
        private static readonly Regex CoordinateFormat = new Regex(
            @"^\s*(?<deg>[-+]?\d+(?:[.,]\d+)?)\s*°?\s*(?:(?<min>\d+(?:[.,]\d+)?)\s*['′]?\s*(?:(?<sec>\d+(?:[.,]\d+)?)\s*(?:""|″|'')?\s*)?)?[NSEW]?\s*$");

        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Latitude { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public LatitudeType? LatitudeHemisphere { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Longitude { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public LongitudeType? LongitudeHemisphere { get; set; }

        /// <summary>
        /// Parses a latitude or longitude text such as "45", "45.5", "45°30'" or "45°30'15""".
        /// </summary>
        /// <returns>The coordinate, or null if the text is blank or not a coordinate.</returns>
        public static CoordinateParseResult? ParseCoordinate(string coordinate)
        {
            if (string.IsNullOrWhiteSpace(coordinate))
            {
                return null;
            }

            Match m = CoordinateFormat.Match(coordinate);
            if (!m.Success)
            {
                return null;
            }

            decimal degrees = ParsePart(m.Groups["deg"]);
            decimal fraction = ParsePart(m.Groups["min"]) / 60M + ParsePart(m.Groups["sec"]) / 3600M;

            return new CoordinateParseResult { Degrees = degrees < 0M ? degrees - fraction : degrees + fraction };
        }

        private static decimal ParsePart(Group part)
        {
            return part.Success ? decimal.Parse(part.Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture) : 0M;
        }

        /// <summary>
        /// A parsed coordinate.
        /// </summary>
        public struct CoordinateParseResult
        {
            /// <summary>
            /// The coordinate in decimal degrees, minutes and seconds included.
            /// </summary>
            public decimal Degrees;
        }
    }
}
