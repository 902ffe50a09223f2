using System;
using System.Linq;
using System.Text;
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
            byte[] bytes;
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                bytes = buffer.ToArray();
            }
            Encoding declared = GetDeclaredEncoding(bytes);
            string content;
            if (declared == null)
            {
                content = StreamHelpers.SafeReadToEnd(new MemoryStream(bytes));
            }
            else
            {
                using (var reader = new StreamReader(new MemoryStream(bytes), declared, true))
                {
                    content = reader.ReadToEnd();
                }
            }
            return FIX_XML_DECLARATION.Replace(content, "$1standalone=\"yes\"");
        }

        /// <summary>
        /// Regex to find the encoding attribute in the XML declaration.
        /// </summary>
        private static readonly Regex XML_DECLARED_ENCODING = new Regex(@"\<\?\s*xml[^>]*?encoding\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns the encoding named in the XML declaration, or null if none is found or it is unknown.
        /// </summary>
        private static Encoding GetDeclaredEncoding(byte[] bytes)
        {
            string head = Encoding.Latin1.GetString(bytes, 0, Math.Min(bytes.Length, 1024));
            Match match = XML_DECLARED_ENCODING.Match(head);
            if (!match.Success)
                return null;
            try
            {
                string name = match.Groups[1].Value;
                Encoding declared = CodePagesEncodingProvider.Instance.GetEncoding(name) ?? Encoding.GetEncoding(name);
                // The declaration was readable byte by byte, so a UTF-16/32 label is wrong: read as before.
                return declared is UnicodeEncoding || declared is UTF32Encoding ? null : declared;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
