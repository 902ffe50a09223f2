/*
 * Holds one 2.a.(vii) record of exempted nuclear material: where it is, the exemption, the
 * material, the uranium percentage (used only for uranium materials, otherwise 0), the element
 * weight and the intended use as a code and as text. The constructor creates the location list
 * and the weight. PercentUranium raises a change notification, because the editor zeroes and
 * restores it when the material changes. LocationName gives the grid one line with the location
 * names.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Entry2a7")]
    public class Entry2a7 : PR3Entry
    {
        [JsonIgnore]
        private double _percentUranium;

        public Entry2a7()
        {
            this.Locations = new ObservableCollection<PR3Location>();
            this.Weight = new PR3Quantity();
        }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<PR3Location> Locations { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string Exemption { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string Material { get; set; }

        /// <summary>
        /// Uranium content as a percent value (3.5 means 3.5 %).
        /// </summary>
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public double PercentUranium
        {
            get { return _percentUranium; }
            set { _percentUranium = value; OnPropertyChanged("PercentUranium"); }
        }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity Weight { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string IntendedUseCode { get; set; }

        [PR3ExportableField(XmlExportStructure.ElementCData, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string IntendedUse { get; set; }

        /// <summary>
        /// The location names joined with "; " for the entry grid, or null without a location list.
        /// </summary>
        [JsonIgnore]
        public string LocationName
        {
            get { return this.Locations == null ? null : string.Join("; ", this.Locations.Where(l => l != null).Select(l => l.Name)); }
        }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("Exemption", this.Exemption);
            result.IndexField("Material", this.Material);
            result.IndexField("IntendedUseCode", this.IntendedUseCode);
            result.IndexField("IntendedUse", this.IntendedUse);
            result.IndexField("Weight", this.Weight);
            result.IndexSubfield("Locations", this.Locations, true);
            base.IndexForSearch(result);
        }
    }
}
