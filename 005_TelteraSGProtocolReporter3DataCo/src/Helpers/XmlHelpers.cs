using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Ionic.Zip;
using System.Text.RegularExpressions;
using System.IO;

using I = Teltera.SG.ProtocolReporter3.Data.Common.Logging.LoggingWrapper;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    /// <summary>
    /// Provides various helpers for XML content.
    /// </summary>
    public static class XmlHelpers
    {
        /// <summary>
        /// Loads an XDocument from a stream, fixing a bug in some files' XML content that specifies standalone as "true" instead of "yes"
        /// </summary>
        public static XDocument LoadWithFixes(Stream stream)
        {
            try
            {
                return XDocument.Load(stream);
            }
            catch (XmlException e)
            {
                //Invalid XML content... try to fix it...
                I.Warn("Failed to import XML from stream; attempting to fix XML declaration", e);
                stream.Seek(0, SeekOrigin.Begin);
                return XDocument.Parse(FixXmlStream(stream));
            }
        }

        /// <summary>
        /// Loads an XDocument from a stream, fixing a bug in some files' XML content that specifies standalone as "true" instead of "yes"
        /// </summary>
        public static XDocument LoadWithFixes(ZipEntry entry)
        {
            try
            {
                using (var stream = entry.OpenReader())
                {
                    return XDocument.Load(stream);
                }
            }
            catch (XmlException)
            {
                using (var stream = entry.OpenReader())
                {
                    return XDocument.Parse(FixXmlStream(stream));
                }
            }
        }

        /// <summary>
        /// Regex to find the standalone flag in the XML declaration rows.
        /// </summary>
        private static readonly Regex FIX_XML_DECLARATION = new Regex(@"^(\s*\<\?\s*xml[^\r\n]+)standalone=""true""", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Reads the file from the stream using StreamReader, and performs fixups, and returning the fixed content as a string.
        /// </summary>
        private static string FixXmlStream(Stream stream)
        {
            string content = StreamHelpers.SafeReadToEnd(stream);
            return FIX_XML_DECLARATION.Replace(content, "$1standalone=\"yes\"");
        }
    }
}
