/*
 * One node of a help table of contents, built recursively from an Item element and its nested Item
 * elements. Each child gets a reference to its parent, and Flattened walks the subtree
 * depth-first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	public class TOCItem
	{
		#region CONST

		internal const string ITEM_ELEMENT = "Item";
		private const string ID_ATTRIBUTE = "ID";
		private const string TOPIC_ATTRIBUTE = "Topic";
		private const string TEMPLATE_ATTRIBUTE = "Template";
		private const string HEADER_ATTRIBUTE = "Header";
		private const string URL_ATTRIBUTE = "Url";

		#endregion

		public string ID { get; set; }

		public string TopicID { get; set; }

		public string TemplateCode { get; set; }

		public string Header { get; set; }

		public string Url { get; set; }

		public TOCItem Parent { get; set; }

		public List<TOCItem> Children { get; set; }

		public TOCItem(XElement xml, TOCItem parent)
		{
			ID = xml.AttributeTextOrDefault(ID_ATTRIBUTE, null);
			TopicID = xml.AttributeTextOrDefault(TOPIC_ATTRIBUTE, null);
			TemplateCode = xml.AttributeTextOrDefault(TEMPLATE_ATTRIBUTE, null);
			// Header defaults to the empty string, while the other attributes default to null.
			Header = xml.AttributeTextOrDefault(HEADER_ATTRIBUTE, string.Empty);
			Url = xml.AttributeTextOrDefault(URL_ATTRIBUTE, null);
			Parent = parent;
			// Passes this so that each child links back to its parent. It runs last, so the
			// parent's own fields are already set.
			Children = xml.Elements(ITEM_ELEMENT).Select(x => new TOCItem(x, this)).ToList();
		}

		public IEnumerable<TOCItem> Flattened()
		{
			// Returns the node first, then each child's subtree in document order: A with children
			// B(C) and D gives A, B, C, D.
			return new[] { this }.Concat(Children.SelectMany(c => c.Flattened()));
		}
	}
}
