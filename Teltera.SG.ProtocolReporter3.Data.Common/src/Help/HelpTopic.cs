/*
 * Represents one help topic, keyed by ID and optional template code, with tags, a snippet-only
 * flag and per-language translations. Topics are read from a Topic element, or from the Topic
 * children of an enclosing element, and written back to the same layout by ToXml. The shared
 * title, summary, detail and source content is handled by the base class. Translations are
 * serialized through HelpTopicTranslation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	public class HelpTopic : HelpContent
	{
		#region CONST

		private const string TOPIC_ELEMENT = "Topic";
		private const string ID_ATTRIBUTE = "ID";
		private const string TEMPLATE_ATTRIBUTE = "Template";
		private const string TAGS_ELEMENT = "Tags";
		private const string TAG_ELEMENT = "Tag";
		private const string TRANSLATIONS_ELEMENT = "Translations";
		private const string TRANSLATION_ELEMENT = "Translation";
		private const string SNIPPET_ONLY_ATTRIBUTE = "SnippetOnly";

		#endregion

		public string ID { get; set; }

		public string DataTemplateCode { get; set; }

		public string[] Tags { get; set; }

		public bool SnippetOnly { get; set; }

		public Dictionary<string, HelpTopicTranslation> Translations { get; set; }

		/// <summary>
		/// Adds SnippetOnly only when true, then the shared content, then the ID and Template
		/// attributes and the Tags and Translations elements when they are not null.
		/// </summary>
		public XElement ToXml()
		{
			var x = new XElement(TOPIC_ELEMENT);
			if (SnippetOnly)
			{
				x.Add(new XAttribute(SNIPPET_ONLY_ATTRIBUTE, SnippetOnly.ToString()));
			}
			PopulateXml(x);

			if (ID != null)
			{
				x.Add(new XAttribute(ID_ATTRIBUTE, ID));
			}

			if (DataTemplateCode != null)
			{
				x.Add(new XAttribute(TEMPLATE_ATTRIBUTE, DataTemplateCode));
			}

			if (Tags != null)
			{
				var tags = new XElement(TAGS_ELEMENT);
				tags.Add(Tags.Select(t => new XElement(TAG_ELEMENT, t)));
				x.Add(tags);
			}

			if (Translations != null)
			{
				var trans = new XElement(TRANSLATIONS_ELEMENT);
				trans.Add(Translations.Values.Select(t => t.ToXml()));
				x.Add(trans);
			}

			return x;
		}

		/// <summary>
		/// Accepts either a single Topic element or any element containing Topic children. The
		/// result is a lazy sequence, so topics are built each time it is enumerated.
		/// </summary>
		public static IEnumerable<HelpTopic> FromXml(XElement xml)
		{
			return (
				// See if we were given a single element of the type we want...
				(xml.Name == TOPIC_ELEMENT) ? new[] { xml } :
				// Otherwise it might be an enclosing element, so grab our elements
				// out of it...
				xml.Elements(TOPIC_ELEMENT)
			).Select(x => new HelpTopic(x));
		}

		public HelpTopic()
		{
			Tags = new string[] { };
			Translations = new Dictionary<string, HelpTopicTranslation>();
		}

		/// <summary>
		/// A missing Tags or Translations element leaves the property null, not empty. Duplicate
		/// LanguageCode values make ToDictionary throw.
		/// </summary>
		public HelpTopic(XElement xml) : base(xml)
		{
			ID = xml.AttributeTextOrDefault(ID_ATTRIBUTE, string.Empty);
			DataTemplateCode = xml.AttributeTextOrDefault(TEMPLATE_ATTRIBUTE, string.Empty);
			SnippetOnly = xml.AttributeBoolOrDefault(SNIPPET_ONLY_ATTRIBUTE, false);

			var tags = xml.Element(TAGS_ELEMENT);
			Tags = (tags != null) ? tags.Elements(TAG_ELEMENT).Select(x => x.Value).ToArray() : null;

			var trans = xml.Element(TRANSLATIONS_ELEMENT);
			Translations = (trans != null) ? trans.Elements(TRANSLATION_ELEMENT).Select(x => new HelpTopicTranslation(x)).ToDictionary(htt => htt.LanguageCode, htt => htt) : null;
		}
	}
}
