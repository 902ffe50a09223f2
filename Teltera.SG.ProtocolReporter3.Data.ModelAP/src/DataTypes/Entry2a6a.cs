/*
 * Holds one 2.a.(vi)(a) record of source material held in the state: where it is, its chemical
 * composition (with a free-text description when the composition is an "other" one), the
 * quantity, and the intended use as a code and as text. The constructor creates the location
 * list and the quantity. LocationName gives the grid one line with the location names.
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
    [PR3ExportableClass("Entry2a6a")]
    public class Entry2a6a : PR3Entry
    {
        public Entry2a6a()
        {
            this.Locations = new ObservableCollection<PR3Location>();
            this.Quantity = new PR3Quantity();
        }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<PR3Location> Locations { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ChemicalComposition { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string OtherChemicalComposition { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity Quantity { get; set; }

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
            result.IndexField("ChemicalComposition", this.ChemicalComposition);
            result.IndexField("OtherChemicalComposition", this.OtherChemicalComposition);
            result.IndexField("IntendedUseCode", this.IntendedUseCode);
            result.IndexField("IntendedUse", this.IntendedUse);
            result.IndexField("Quantity", this.Quantity);
            result.IndexSubfield("Locations", this.Locations, true);
            base.IndexForSearch(result);
        }
    }
}
