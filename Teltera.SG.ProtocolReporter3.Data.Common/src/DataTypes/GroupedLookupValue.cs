/*
 * Lookup entry tagged with a group identifier. It formats as "Value - Description" and is indexed
 * under the field names Group, Value and Description.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    [Serializable]
    [PR3ExportableClass("GroupedLookupValue")]
    public class GroupedLookupValue : IIndexable
    {
        [PR3ExportableField(XmlExportStructure.SingleValueElement, level: ExportLevel.Internal, required: XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string GroupID { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, level: ExportLevel.Internal, required: XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string Value { get; set; }
        [PR3ExportableField(XmlExportStructure.ElementCData, level: ExportLevel.Internal, required: XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string Description { get; set; }

        public override string ToString()
        {
            // With a blank Value only the Description is returned, which may be null.
            return !String.IsNullOrWhiteSpace(Value) ? 
                String.Format("{0} - {1}", Value, Description) :
                Description;
        }

        public void IndexForSearch(IndexingResult result)
        {
            // The group is indexed under the name "Group", not "GroupID".
            result.IndexField("Group", GroupID);
            result.IndexField("Value", Value);
            result.IndexField("Description", Description);
        }
    }
}
