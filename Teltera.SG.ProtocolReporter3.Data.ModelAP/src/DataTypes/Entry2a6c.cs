/*
 * Holds one 2.a.(vi)(c) import of source material: the exporting state (name and code), the
 * chemical composition (with a free-text description for an "other" one), the quantity, the
 * intended use, the import date and the locations of intended use. The constructor creates the
 * location list and the quantity. OtherChemicalComposition raises a change notification, because
 * the editor clears and restores it while the composition changes.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Entry2a6c")]
    public class Entry2a6c : PR3Entry
    {
        [JsonIgnore]
        private string _otherChemicalComposition;

        public Entry2a6c()
        {
            this.Locations = new ObservableCollection<PR3Location>();
            this.Quantity = new PR3Quantity();
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ExportingState { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ExportingStateCode { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ChemicalComposition { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string OtherChemicalComposition
        {
            get { return _otherChemicalComposition; }
            set { _otherChemicalComposition = value; OnPropertyChanged("OtherChemicalComposition"); }
        }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity Quantity { get; set; }

        [PR3ExportableField(XmlExportStructure.ElementCData, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string IntendedUse { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public DateTime? ImportDate { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<PR3Location> Locations { get; set; }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("ExportingState", this.ExportingState);
            result.IndexField("ChemicalComposition", this.ChemicalComposition);
            result.IndexField("OtherChemicalComposition", this.OtherChemicalComposition);
            result.IndexField("Quantity", this.Quantity);
            result.IndexField("IntendedUse", this.IntendedUse);
            result.IndexField("ImportDate", this.ImportDate);
            result.IndexSubfield("Locations", this.Locations, true);
            base.IndexForSearch(result);
        }
    }
}
