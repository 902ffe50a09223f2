/*
 * Holds a free-text note whose one value, GeneralDescription, is marked for XML export and indexed
 * for search.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [PR3ExportableClass("EntryNote")]
    public class EntryNote : PR3Entry
    {
        [PR3ExportableField(XmlExportStructure.Attribute, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string GeneralDescription { get; set; }

        public override void IndexForSearch(IndexingResult result)
        {
            // Indexed under the key Description, not the property name, before the base values are
            // added.
            result.IndexField("Description", GeneralDescription);

            base.IndexForSearch(result);
        }
    }
}
