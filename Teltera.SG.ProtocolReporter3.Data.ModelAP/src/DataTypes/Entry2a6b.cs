/*
 * Holds one 2.a.(vi)(b) export of source material: the destination state, any interim
 * destinations, the chemical composition (with a free-text description for an "other" one), the
 * quantity and the export date. The constructor creates the interim destination list and the
 * quantity; the export date starts null.
 */
using System;
using System.Collections.ObjectModel;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    /// <summary>
    /// The attribute exports the class as "Entry2a6b". Each field below names its own XML structure
    /// and whether its node is Required or Optional.
    /// </summary>
    [Serializable]
    [PR3ExportableClass("Entry2a6b")]
    public class Entry2a6b : PR3Entry
    {
        /// <summary>
        /// Until a setter replaces them, editors and imports can add interim destinations or fill
        /// quantity parts without meeting null.
        /// </summary>
        public Entry2a6b()
        {
            this.InterimDestinations = new ObservableCollection<LookupValue>();
            this.Quantity = new PR3Quantity();
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string Destination { get; set; }

        /// <summary>
        /// Items are LookupValue objects rather than strings, so each interim destination keeps its
        /// lookup data. The list may still be empty although the field is marked Required.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<LookupValue> InterimDestinations { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ChemicalComposition { get; set; }

        /// <summary>
        /// Optional, unlike ChemicalComposition. Unlike Entry2a6c, this plain auto-property raises
        /// no change notification when it is set.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string OtherChemicalComposition { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity Quantity { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public DateTime? ExportDate { get; set; }

        /// <summary>
        /// Scalar values are indexed as fields first, Quantity passed whole. InterimDestinations is
        /// indexed as a subfield with the true flag, as the other entries do for their collections.
        /// The base entry data comes last.
        /// </summary>
        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("Destination", this.Destination);
            result.IndexField("ChemicalComposition", this.ChemicalComposition);
            result.IndexField("OtherChemicalComposition", this.OtherChemicalComposition);
            result.IndexField("Quantity", this.Quantity);
            result.IndexField("ExportDate", this.ExportDate);
            result.IndexSubfield("InterimDestinations", this.InterimDestinations, true);
            base.IndexForSearch(result);
        }
    }
}
