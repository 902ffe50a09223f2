/*
 * Reads the list of third-party licences from an XML file embedded in the assembly. Each License
 * element under the root becomes one object, and the list is sorted by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.SoftwareLicenses
{
    public class SoftwareLicenseInfo
    {
        public SoftwareLicenseInfo()
        {
        }

        public string Name { get; set; }

        public string Url { get; set; }

        public string LicenseType { get; set; }

        public string LicenseText { get; set; }

        public bool WrapLicenseText { get; set; }

        private static string GetElementValue(XElement parent, string name)
        {
            // A missing child element yields an empty string, so the text properties set from XML
            // are never null.
            if (parent.Element(name) == null)
            {
                return string.Empty;
            }
            return parent.Element(name).Value;
        }

        public static SoftwareLicenseInfo ToSoftwareLicenseInfo(XElement xml)
        {
            var ret = new SoftwareLicenseInfo();
            ret.Name = GetElementValue(xml, "Name");
            ret.Url = GetElementValue(xml, "Url");
            ret.LicenseType = GetElementValue(xml, "Type");
            ret.LicenseText = GetElementValue(xml, "Text");
            // Wrapping defaults to true and changes only when the Text element has a Wrap
            // attribute that bool.TryParse accepts. For example, Wrap="False" gives false, while
            // Wrap="no" keeps true.
            ret.WrapLicenseText = true;
            XElement textElement = xml.Element("Text");
            if (textElement != null)
            {
                XAttribute attr = textElement.Attribute("Wrap");
                if (attr != null)
                {
                    string value = attr.Value.ToString();
                    bool v = true;
                    if (bool.TryParse(value, out v))
                    {
                        ret.WrapLicenseText = v;
                    }
                }
            }
            return ret;
        }

        public static IEnumerable<SoftwareLicenseInfo> ToSoftwareLicenseList(XDocument xml)
        {
            // The query is deferred, but it reads only the already loaded XDocument, so it still
            // works after the resource stream is disposed.
            return xml.Root.Elements("License")
                .Select(x =>
                    ToSoftwareLicenseInfo(x))
                .OrderBy(sli =>
                    sli.Name);
        }

        public static IEnumerable<SoftwareLicenseInfo> LoadSoftwareLicenseList()
        {
            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Teltera.SG.ProtocolReporter3.SoftwareLicenses.SoftwareLicenses.xml"))
                {
                    return ToSoftwareLicenseList(XDocument.Load(stream));
                }
            }
            catch
            {
                // Any failure, including a missing resource whose null stream makes XDocument.Load
                // throw, returns null rather than an empty list, so callers must check for null.
                return null;
            }
        }
    }
}
