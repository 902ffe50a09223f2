using System;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Xml.Serialization;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PR3ExportableFieldAttribute : System.Attribute
    {
        public string ElementName { get; set; }
        public XmlNodeRequired FieldType { get; set; }
        public ExportLevel ExportLevel { get; set; }
        public XmlExportStructure Structure { get; set; }

        public PR3ExportableFieldAttribute(
            XmlExportStructure Structure, 
            string NodeName = null, 
            ExportLevel ExportLevel = ExportLevel.Internal, 
            XmlNodeRequired FieldType = XmlNodeRequired.Required)
        {
            this.ElementName = NodeName;
            this.Structure = Structure;
            this.ExportLevel = ExportLevel;
            this.FieldType = FieldType;
        }
    }
}
