using System;
using System.Reflection;
using System.IO;
using System.Xml.Linq;
using NLog;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using System.Resources;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Reports {
    /// <summary>
    /// Information about a Report file in the form of a .rdlc file
    /// </summary>
    public class ReportFile {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportFile"/> class.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <param name="embeddedResourcePath">The embedded resource path.</param>
        /// <param name="resourceFile"></param>
        public ReportFile(Assembly assembly, string embeddedResourcePath, Type resourceFile = null) {
            EmbeddedAssembly = assembly;
            EmbeddedResourcePath = embeddedResourcePath;
            ResourceFile = resourceFile;
        }

        /// <summary>
        /// Gets the embedded assembly.
        /// </summary>
        /// <value>
        /// The embedded assembly.
        /// </value>
        public Assembly EmbeddedAssembly { get; private set; }
        /// <summary>
        /// Gets the embedded resource path.
        /// </summary>
        /// <value>
        /// The embedded resource path.
        /// </value>
        public string EmbeddedResourcePath { get; private set; }

        public Type ResourceFile { get; private set; }

        /// <summary>
        /// Gets the report RDLC.
        /// </summary>
        /// <returns></returns>
        public virtual Stream GetReportRdlc() {
            var xml = LoadEmbeddedRdlc();
            if(xml == null) {
                return null;
            }
            ModifyReportContents(xml);
            TranslateReport(xml);

            Stream output = new MemoryStream();
            xml.Save(output);
            output.Position = 0;

            return output;
        }

        /// <summary>
        /// Translates the report.
        /// </summary>
        /// <param name="rdlc">The RDLC.</param>
        private void TranslateReport(XDocument rdlc) {
            if(ResourceFile == null) {
                return;
            }

            var rm = new ResourceManager(ResourceFile);
            if(rm == null) {
                return;
            }

            foreach(var el in rdlc.Descendants(GetXName("Value"))) {
                var locid = el.Attribute(GetXName("LocID"));
                if(locid == null) {
                    locid = el.Attribute(GetAlternateXName("LocID"));
                }
                if(locid != null && !string.IsNullOrWhiteSpace(locid.Value)) {
                    try {

                        var trans = rm.GetString(locid.Value);
                        if(!string.IsNullOrWhiteSpace(trans)) {
                            el.Value = trans;
                        }
                    } catch(InvalidOperationException ioe) {
                        LoggingWrapper.Warn(string.Format("Resource {0} not found in resource file for type {1}", locid.Value, ResourceFile.FullName), ioe);
                    } catch(MissingManifestResourceException mmre) {
                        LoggingWrapper.Warn(string.Format("Resource {0} not found in resource file for type {1}", locid.Value, ResourceFile.FullName), mmre);
                    } catch(MissingSatelliteAssemblyException msae) {
                        LoggingWrapper.Warn(string.Format("Resource {0} not found in resource file for type {1}", locid.Value, ResourceFile.FullName), msae);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name of the X.
        /// </summary>
        /// <param name="name">A name.</param>
        /// <returns></returns>
        protected XName GetXName(string name) {
            return XName.Get(name, "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition");
        }

        /// <summary>
        /// Gets the name of the alternate X.
        /// </summary>
        /// <param name="name">A name.</param>
        /// <returns></returns>
        protected XName GetAlternateXName(string name) {
            return XName.Get(name, "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner");
        }

        /// <summary>
        /// Allows for the RDLC content to be modified. 
        /// </summary>
        /// <param name="rdlc">The RDLC.</param>
        protected virtual void ModifyReportContents(XDocument rdlc) { }

        /// <summary>
        /// Loads the embedded RDLC.
        /// </summary>
        /// <returns></returns>
        private XDocument LoadEmbeddedRdlc() {
            try {
                using(var st = EmbeddedAssembly.GetManifestResourceStream(EmbeddedResourcePath)) {
                    if(st == null) {
                        return null;
                    }
                    return XDocument.Load(st);
                }
            } catch(System.Security.SecurityException se) {
                LoggingWrapper.Error(string.Format("Error loading report {0}, {1}", EmbeddedAssembly != null ? EmbeddedAssembly.FullName : "[null]", EmbeddedResourcePath), se);
            } catch(InvalidOperationException ioe) {
                LoggingWrapper.Error(string.Format("Error loading report {0}, {1}", EmbeddedAssembly != null ? EmbeddedAssembly.FullName : "[null]", EmbeddedResourcePath), ioe);
            } catch(System.Xml.XmlException xe) {
                LoggingWrapper.Error(string.Format("Error loading report {0}, {1}", EmbeddedAssembly != null ? EmbeddedAssembly.FullName : "[null]", EmbeddedResourcePath), xe);
            } catch(IOException ioe) {
                LoggingWrapper.Error(string.Format("Error loading report {0}, {1}", EmbeddedAssembly != null ? EmbeddedAssembly.FullName : "[null]", EmbeddedResourcePath), ioe);
            }
            return null;
        }

        public override string ToString() {
            return string.Format("{0}, {1}", EmbeddedAssembly != null ? EmbeddedAssembly.FullName : "[null]", EmbeddedResourcePath);
        }
    }
}
