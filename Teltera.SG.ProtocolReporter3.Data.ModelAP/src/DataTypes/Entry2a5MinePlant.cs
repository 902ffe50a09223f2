/*
 * Holds one 2.a.(v) mine or concentration plant record: its identifier, operation and operational
 * status, the estimated annual production capacity, the actual production of the current year
 * and its locations. The constructor creates both quantities and the location list. The actual
 * production is cleared (set to null) when an entry is carried into an update.
 */
using System;
using System.Collections.ObjectModel;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Entry2a5MinePlant")]
    public class Entry2a5MinePlant : PR3Entry
    {
        public Entry2a5MinePlant()
        {
            this.Locations = new ObservableCollection<PR3Location>();
            this.EstimatedAnnualCapacity = new PR3Quantity();
            this.ActualCurrentYearProduction = new PR3Quantity();
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string MinePlantIdentifier { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string Operation { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string OperationStatus { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity EstimatedAnnualCapacity { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity ActualCurrentYearProduction { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<PR3Location> Locations { get; set; }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("MinePlantIdentifier", this.MinePlantIdentifier);
            result.IndexField("Operation", this.Operation);
            result.IndexField("OperationStatus", this.OperationStatus);
            result.IndexField("EstimatedAnnualCapacity", this.EstimatedAnnualCapacity);
            result.IndexField("ActualCurrentYearProduction", this.ActualCurrentYearProduction);
            result.IndexSubfield("Locations", this.Locations, true);
            base.IndexForSearch(result);
        }
    }
}
