/*
 * Holds one 2.a.(iv) record: an Annex I activity, where it is carried out, a brief description of
 * the scale of operation, the capacity and the extent used (a percentage). The constructor creates
 * the location list and the capacity so that imports and editors can fill them at once; AnnexI and
 * ExtentUsed start null. ExtentUsed is cleared again when an entry is carried into an update.
 */
using System;
using System.Collections.ObjectModel;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Entry2a4")]
    public class Entry2a4 : PR3Entry
    {
        public Entry2a4()
        {
            this.Locations = new ObservableCollection<PR3Location>();
            this.Capacity = new PR3Quantity();
        }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public GroupedLookupValue AnnexI { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<PR3Location> Locations { get; set; }

        [PR3ExportableField(XmlExportStructure.ElementCData, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string BriefDescription { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity Capacity { get; set; }

        /// <summary>
        /// Percentage of the capacity in use, stored as a percent value (42 means 42 %).
        /// </summary>
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public double? ExtentUsed { get; set; }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexSubfield("AnnexI", this.AnnexI, true);
            result.IndexField("BriefDescription", this.BriefDescription);
            result.IndexField("Capacity", this.Capacity);
            result.IndexSubfield("Locations", this.Locations, true);
            base.IndexForSearch(result);
        }
    }
}
