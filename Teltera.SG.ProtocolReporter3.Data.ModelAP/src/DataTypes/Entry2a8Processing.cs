/*
 * Holds one declared processing of waste: the items and their forms, four material quantities, the
 * place where processing happens, a list of further locations, start and end dates and a purpose.
 * The constructor creates the location list, the processing location and every quantity, so none
 * of these starts as null. Export-marked properties feed the XML export. IndexForSearch copies
 * text, quantities, dates and locations into a search result before passing it to the base entry.
 * ItemsDisplay builds its label the same way as Entry2a8Location does, so the two labels only
 * match while both copies are kept alike.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [PR3ExportableClass("Entry2a8Processing")]
    public class Entry2a8Processing : PR3Entry
    {
        public Entry2a8Processing()
        {
            // Locations starts empty rather than null. As an ObservableCollection it raises change
            // notifications on add and remove, and WPF bindings use these to refresh any view of
            // the list.
            this.Locations = new ObservableCollection<PR3Location>();
            this.ProcessingLocation = new PR3Location();
            this.QuantityHEU = new PR3Quantity();
            this.QuantityNpAm = new PR3Quantity();
            this.QuantityPu = new PR3Quantity();
            this.QuantityU233 = new PR3Quantity();
        }

        public string ItemsDisplay
        {
            get
            {
                // Whitespace-only TypeOfItems is treated as absent. For example, 12 with "bags"
                // gives "12 bags", 12 alone gives "12" and "bags" alone gives "bags". When neither
                // is present the result is null.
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
        public ObservableCollection<PR3Location> Locations { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Location ProcessingLocation { get; set; }

        /// <summary>
        /// The dates are nullable, so an entry can exist before its dates are known. Both are
        /// passed to the index as nullable values, even when they are null.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public DateTime? StartDate { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public DateTime? EndDate { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ProcessingPurpose { get; set; }

        /// <summary>
        /// Unlike the location entry, this also indexes the purpose and both dates, and it passes
        /// the whole Locations list as one subfield. NumberOfItems is not indexed. The base entry
        /// adds its own fields last, to the same result.
        /// </summary>
        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("ConditionedForm", this.ConditionedForm);
            result.IndexField("ProcessingPurpose", this.ProcessingPurpose);
            result.IndexField("TypeOfItems", this.TypeOfItems);
            result.IndexField("WasteType", this.WasteType);
            result.IndexField("QuantityHEU", this.QuantityHEU);
            result.IndexField("QuantityNpAm", this.QuantityNpAm);
            result.IndexField("QuantityPu", this.QuantityPu);
            result.IndexField("QuantityU233", this.QuantityU233);
            result.IndexField("StartDate", this.StartDate);
            result.IndexField("EndDate", this.EndDate);
            result.IndexSubfield("Locations", this.Locations, true);
            result.IndexSubfield("ProcessingLocation", this.ProcessingLocation, true);
            base.IndexForSearch(result);
        }
    }
}
