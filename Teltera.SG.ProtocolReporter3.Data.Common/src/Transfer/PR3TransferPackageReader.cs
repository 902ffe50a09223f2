/*
 * Plain holders for XML files in a zip archive, each with name, message and entry, grouped into
 * loaded and failed lists.
 */
using System.Collections.Generic;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Ionic.Zip;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    public class XmlFile
    {
        public string Filename;
        public string Message;
        public ZipEntry Entry;
    }

    public class RetrieveResult
    {
        public IEnumerable<XmlFile> Loaded;
        public IEnumerable<XmlFile> Errors;
    }
}
