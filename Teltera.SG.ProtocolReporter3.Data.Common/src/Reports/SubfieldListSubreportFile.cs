using System;
using System.Collections.Generic;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports {
    /// <summary>
    /// A kind of subreport that is generated from other data that needs to be cached, so the report doesn't 
    /// need to do any queries
    /// </summary>
    public abstract class SubfieldListSubreportFile : SubreportFile {

        /// <summary>
        /// Gets or sets the type of the parent object.
        /// </summary>
        /// <value>
        /// The type of the parent object.
        /// </value>
        public Type ParentObjectType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubfieldListSubreportFile"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="assembly">The assembly.</param>
        /// <param name="embeddedResourcePath">The embedded resource path.</param>
        /// <param name="parentObjectType">Type of the parent object.</param>
        /// <param name="resourceFile"></param>
        public SubfieldListSubreportFile(string name, Assembly assembly, string embeddedResourcePath, Type parentObjectType, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, resourceFile) {
            ParentObjectType = parentObjectType;
        }

        /// <summary>
        /// Gets the subreport data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="parameters">only used for external from within the Declaration list currently at this time
        /// it is the IsInspector flag</param>
        /// <returns></returns>
        public abstract IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent, Dictionary<string, object> parameters);
    }
}
