/*
 * Extension methods that read an XML child element or attribute, returning a default when it is
 * missing or blank.
 */
using System;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	public static class XmlHelpers
	{
		public static string ElementTextOrDefault(this XElement xml, string elementName, string defaultValue)
		{
			var el = xml.Element(elementName);
			return (el != null && !string.IsNullOrWhiteSpace(el.Value)) ? el.Value : defaultValue;
		}

		public static string AttributeTextOrDefault(this XElement xml, string attributeName, string defaultValue)
		{
			var a = xml.Attribute(attributeName);
			return (a != null && !string.IsNullOrWhiteSpace(a.Value)) ? a.Value : defaultValue;
		}

		/// <summary>
		/// If the attribute is present but not "true" or "false" in any letter case, TryParse sets
		/// the result to false. For example, "yes" gives false even when the default is true.
		/// </summary>
		public static bool AttributeBoolOrDefault(this XElement xml, string attributeName, bool defaultValue = false)
		{
			var val = defaultValue;
			var a = xml.Attribute(attributeName);
			if (a != null && a.Value != null)
			{
				bool.TryParse(a.Value, out val);
			}
			return val;
		}
	}

}
