/*
 * Holds one 2.a.(v) state-wide total: an operation and the actual production of the current
 * year. The constructor creates the quantity; it is cleared (set to null) when an entry is carried
 * into an update.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Entry2a5StateTotal")]
    public class Entry2a5StateTotal : PR3Entry
    {
        public Entry2a5StateTotal()
        {
            this.ActualCurrentYearProduction = new PR3Quantity();
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string Operation { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3Quantity ActualCurrentYearProduction { get; set; }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("Operation", this.Operation);
            result.IndexField("ActualCurrentYearProduction", this.ActualCurrentYearProduction);
            base.IndexForSearch(result);
        }
    }
}
