/*
 * Marks classes whose instances PR3Checksum.HashObject accepts and PR3InternalDataMerge merges;
 * unmarked classes make hashing throw and make merging skip them.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer {
    using System;
    using Teltera.SG.ProtocolReporter3.Data.Common;
    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

    [AttributeUsage(AttributeTargets.Class)]
    public class PR3ExportableClassAttribute : System.Attribute {

        public string DefaultElementName { get; set; }

        public PR3ExportableClassAttribute(string DefaultElementName = null) {
            this.DefaultElementName = DefaultElementName;
        }
    }
}
