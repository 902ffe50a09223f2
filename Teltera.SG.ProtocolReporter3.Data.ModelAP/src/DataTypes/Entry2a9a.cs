/*
 * Holds one declared export of an equipment item: its identity, an Annex II grouping, the
 * destination state, organization and address, a quantity, and an export date with an expected
 * flag. The constructor creates the quantity and sets ActualDate to true, but AnnexII and
 * ExportDate start null. For that reason the report property and the indexer both check them
 * before use.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Entry2a9a")]
    public class Entry2a9a:PR3Entry
    {

        public Entry2a9a()
        {
            this.Quantity = new PR3Quantity();
            this.ActualDate = true;
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ItemIdentity{ get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public GroupedLookupValue AnnexII { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ExportDestinationState { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ExportDestinationStateCode { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity Quantity { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PartialDate ExportDate { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public bool ExpectedDate { get; set; }

        /// <summary>
        /// Json.NET skips this property, so it is neither written nor read. Because Json.NET builds
        /// objects through the parameterless constructor, a loaded entry has it set to true again.
        /// </summary>
        [JsonIgnore]
        public bool ActualDate { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ExportDestinationOrganization { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string ExportDestinationAddress { get; set; }

        [JsonIgnore]
        public string REPORT_AnnexII
        {
            // Gives the Annex II value as text for reports, or null when none is set. This
            // property is also kept out of JSON.
            get { return this.AnnexII == null ? null : this.AnnexII.ToString(); }
        }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexSubfield("AnnexII", this.AnnexII, true);
            result.IndexField("ItemIdentity", this.ItemIdentity);
            result.IndexField("Quantity", this.Quantity);
            // Several search keys differ from the property names: the address, organization, date
            // and state are indexed as ExportAddress, ExportOrganization, ExportDate and
            // ExportState, so queries must use these keys. ExportDate is indexed as a full
            // DateTime through ToDateTime, or as null when no date is set.
            result.IndexField("ExportAddress", this.ExportDestinationAddress);
            result.IndexField("ExportOrganization", this.ExportDestinationOrganization);
            result.IndexField("ExportDate", this.ExportDate == null ? (DateTime?)null : this.ExportDate.ToDateTime());
            result.IndexField("ExportState", this.ExportDestinationState);
            base.IndexForSearch(result);
        }
    }
}
