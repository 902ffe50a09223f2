/*
 * Holds one 2.a.(ii) record: the text of the information agreed with the agency. The text is
 * exported, shown in the entry grid and indexed for search.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Entry2a2")]
    public class Entry2a2 : PR3Entry
    {
        [PR3ExportableField(XmlExportStructure.ElementCData, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string AgreedInformation { get; set; }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("AgreedInformation", this.AgreedInformation);
            base.IndexForSearch(result);
        }
    }
}
