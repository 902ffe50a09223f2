/*
 * Holds one language's version of a help topic's content, with its language code carried in a
 * LanguageCode attribute on a Translation element.
 */
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	public class HelpTopicTranslation : HelpContent
	{
		#region CONST

		private const string LANGUAGE_CODE_ATTRIBUTE = "LanguageCode";
		private const string TRANSLATION_ELEMENT = "Translation";

		#endregion

		public string LanguageCode { get; set; }

		public HelpTopicTranslation()
		{
		}

		/// <summary>
		/// A missing or blank LanguageCode attribute becomes an empty string.
		/// </summary>
		public HelpTopicTranslation(XElement xml) : base(xml)
		{
			LanguageCode = xml.AttributeTextOrDefault(LANGUAGE_CODE_ATTRIBUTE, string.Empty);
		}

		public XElement ToXml()
		{
			var x = new XElement(TRANSLATION_ELEMENT);
			PopulateXml(x);

			if (LanguageCode != null)
			{
				x.Add(new XAttribute(LANGUAGE_CODE_ATTRIBUTE, LanguageCode));
			}

			return x;
		}
	}
}
