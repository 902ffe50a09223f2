/*
 * Marks a property for PR3 export processing with its element name, structure, export level and
 * requirement. PR3Checksum hashes marked properties according to Structure and leaves out Internal
 * ones, while PR3InternalDataMerge copies Internal ones back into the target.
 */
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
        /// <summary>
        /// XmlStructure is an alias that reads and writes the same Structure value.
        /// </summary>
        public XmlExportStructure XmlStructure { get { return Structure; } set { Structure = value; } }

        /// <summary>
        /// The parameterless constructor uses the default XmlExportStructure with the Declarable
        /// level and Required.
        /// </summary>
        public PR3ExportableFieldAttribute() : this(default(XmlExportStructure)) { }

        public PR3ExportableFieldAttribute(
            XmlExportStructure structure, 
            string nodeName = null, 
            ExportLevel level = ExportLevel.Declarable, 
            XmlNodeRequired required = XmlNodeRequired.Required)
        {
            this.ElementName = nodeName;
            this.Structure = structure;
            this.ExportLevel = level;
            this.FieldType = required;
        }
    }
}
