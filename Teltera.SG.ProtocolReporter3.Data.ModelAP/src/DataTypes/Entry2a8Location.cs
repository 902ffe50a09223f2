/*
 * Holds one declared movement of waste items from a previous location to a new one, with the item
 * count and type, the waste type, the conditioned form and four material quantities. The
 * constructor creates every quantity and location object up front, so export, display and indexing
 * reach an object rather than null, unless a caller later assigns null. Export-marked properties
 * feed the XML export, and IndexForSearch copies the same fields into a search result before
 * handing it to the base entry.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [PR3ExportableClass("Entry2a8Location")]
    public class Entry2a8Location : PR3Entry
    {
        /// <summary>
        /// Each nested object gets its own fresh instance, so two entries never share a quantity or
        /// location unless a caller assigns one.
        /// </summary>
        public Entry2a8Location()
        {
            this.NewLocation = new PR3Location();
            this.PreviousLocation = new PR3Location();
            this.QuantityHEU = new PR3Quantity();
            this.QuantityNpAm = new PR3Quantity();
            this.QuantityPu = new PR3Quantity();
            this.QuantityU233 = new PR3Quantity();
        }

        public string ItemsDisplay
        {
            get
            {
                // Builds a short label from whichever parts are present, and whitespace-only
                // TypeOfItems counts as missing. For example, 3 with "drums" gives "3 drums", 3
                // with "  " gives "3", and null with "drums" gives "drums". When both are missing
                // the result is null, not an empty string.
                if (this.NumberOfItems != null && !string.IsNullOrWhiteSpace(this.TypeOfItems))
                    return string.Format("{0} {1}", this.NumberOfItems, this.TypeOfItems);
                else if (this.NumberOfItems != null)
                    return this.NumberOfItems.Value.ToString();
                else if (!string.IsNullOrWhiteSpace(this.TypeOfItems))
                    return this.TypeOfItems;
                else
                    return null;
            }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string WasteType { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public uint? NumberOfItems { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string TypeOfItems { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ConditionedForm { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity QuantityPu { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity QuantityHEU { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity QuantityU233 { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity QuantityNpAm { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Location PreviousLocation{ get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Location NewLocation { get; set; }

        /// <summary>
        /// Text and quantity fields are indexed under their property names, and both locations go
        /// in as subfields with the true flag. NumberOfItems is not passed here. The base call
        /// comes last, so the shared entry fields are added to the same result after these.
        /// </summary>
        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("ConditionedForm", this.ConditionedForm);
            result.IndexField("TypeOfItems", this.TypeOfItems);
            result.IndexField("WasteType", this.WasteType);
            result.IndexField("QuantityHEU", this.QuantityHEU);
            result.IndexField("QuantityNpAm", this.QuantityNpAm);
            result.IndexField("QuantityPu", this.QuantityPu);
            result.IndexField("QuantityU233", this.QuantityU233);
            result.IndexSubfield("NewLocation", this.NewLocation, true);
            result.IndexSubfield("PreviousLocation", this.PreviousLocation, true);
            base.IndexForSearch(result);
        }
    }
}
