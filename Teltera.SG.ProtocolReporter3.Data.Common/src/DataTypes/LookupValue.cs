/*
 * Key and description pair used as a lookup value, with change notification for the key, export
 * attributes on both properties and indexing of both under fixed names. A plain string converts
 * implicitly into an instance whose key and description are both that string.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    [Serializable]
    [PR3ExportableClass("LookupValue")]
    public class LookupValue : PropertyChangeBase,IIndexable
    {
        /// <summary>
        /// Backing field for Key; JSON carries the value through the public Key property instead.
        /// </summary>
        [JsonIgnore]
        private string _key;
        [PR3ExportableField(XmlExportStructure.SingleValueElement, level: ExportLevel.Internal, required: XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public String Key
        {
            get { return _key; }
            set
            {
                // Notifies only on a real, case-sensitive change; Description has no setter logic
                // and raises nothing.
                var isChanged = _key != value;
                _key = value;
                if (isChanged) OnPropertyChanged("Key");
            }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, level: ExportLevel.Internal, required: XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public String Description { get; set; }

        public void IndexForSearch(IndexingResult result)
        {
            result.IndexField("Key", Key);
            result.IndexField("Description", Description);
        }

        public static implicit operator LookupValue(string v)
        {
            // A null string still yields a new instance, with both properties null, rather than a
            // null reference.
            return new LookupValue{Key=v,Description=v};
        }
    }
}
