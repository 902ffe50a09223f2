using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	/// <summary>
	/// A piece of the table of contents read from a help file. Its items go to the top level,
	/// or below the item with the ID given by <see cref="AttachID"/>.
	/// </summary>
	public class TOCFragment
	{
		#region CONST

		private const string TOC_ELEMENT = "TOC";
		private const string ATTACH_ID_ATTRIBUTE = "AttachID";

		#endregion

		public string AttachID { get; set; }

		public List<TOCItem> Children { get; set; }

		public static IEnumerable<TOCFragment> FromXml(XElement xml)
		{
			return (
				// See if we were given a single element of the type we want...
				(xml.Name == TOC_ELEMENT) ? new[] { xml } :
				// Otherwise it might be an enclosing element, so grab our elements
				// out of it...
				xml.Elements(TOC_ELEMENT)
			).Select(x => new TOCFragment(x));
		}

		public TOCFragment(XElement xml)
		{
			AttachID = xml.AttributeTextOrDefault(ATTACH_ID_ATTRIBUTE, null);
			Children = xml.Elements(TOCItem.ITEM_ELEMENT).Select(x => new TOCItem(x, null)).ToList();
		}

		public IEnumerable<TOCItem> Flattened()
		{
			return Children.SelectMany(c => c.Flattened());
		}
	}
}
