using System;
using System.Collections.Generic;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports {
    /// <summary>
    /// A subreport that can be included into a report, basically an embedded report
    /// </summary>
    public class SubreportFile : ReportFile {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubreportFile"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="assembly">The assembly.</param>
        /// <param name="embeddedResourcePath">The embedded resource path.</param>
        /// <param name="resourceFile"></param>
        public SubreportFile(string name, Assembly assembly, string embeddedResourcePath, Type resourceFile = null)
            : base(assembly, embeddedResourcePath, resourceFile) {
            Name = name;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        public override string ToString() {
            return string.Format("{0}, {1}, {2}", Name, EmbeddedAssembly != null ? EmbeddedAssembly.FullName : "[null]", EmbeddedResourcePath);
        }

        protected object GetParameter(Dictionary<string, object> parameter, string key) {
            if(!parameter.ContainsKey(key)) {
                return null;
            }
            return parameter[key];
        }

        public virtual IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, Dictionary<string, object> parameters) {
            return null;
        }
    }
}
