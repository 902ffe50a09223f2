/*
 * Holds one location's descriptive text fields and its coordinates, and marks all eight properties
 * as optional XML export fields at the declarable level. Only the seven text fields go to the
 * search index, each under its own property name; the coordinates are exported but not indexed.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    /// <summary>
    /// Class to hold information about a single location.
    /// </summary>
    [Serializable]
    [PR3ExportableClass("Location")]
    public class PR3Location : IIndexable
    {
        public PR3Location()
        {
            // Coordinates starts as a new object instead of null, so a freshly built location
            // always has one. The public setter can still replace it with null later.
            this.Coordinates = new GeoCoordinates();
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Name { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Address { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Building { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string BuildingID { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Room { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Subarea { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string FacilityLofCode { get; set; }
        /// <summary>
        /// Unlike the text fields above, which each export as a single value, the coordinates
        /// export as a structured element. They are also left out of IndexForSearch.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.StructuredElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public GeoCoordinates Coordinates { get; set; }

        /// <summary>
        /// Passes every text field as it is, nulls included, in a fixed order. Any handling of
        /// empty or null values is left to IndexingResult.
        /// </summary>
        public void IndexForSearch(IndexingResult result)
        {
            result.IndexField("Name", this.Name);
            result.IndexField("Address", this.Address);
            result.IndexField("Building", this.Building);
            result.IndexField("BuildingID", this.BuildingID);
            result.IndexField("Room", this.Room);
            result.IndexField("Subarea", this.Subarea);
            result.IndexField("FacilityLofCode", this.FacilityLofCode);
        }
    }
}
