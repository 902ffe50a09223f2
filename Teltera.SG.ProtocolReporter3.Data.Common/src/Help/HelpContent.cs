/*
 * Holds the title, summary, detail and source lines that help topics and their translations share,
 * and converts them to and from XML. The XML constructor reads the child elements, and PopulateXml
 * writes them back into a caller-supplied element. Summary and Detail are written as CDATA so
 * markup inside them survives. Summaries read from XML have runs of whitespace collapsed.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	public class HelpContent
	{
		#region CONST

		private const string TITLE_ELEMENT = "Title";
		private const string SUMMARY_ELEMENT = "Summary";
		private const string DETAIL_ELEMENT = "Detail";
		private const string SOURCE_ELEMENT = "Source";

		#endregion

		/// <summary>
		/// Replaces each run of two or more whitespace characters with its first character: "a \t
		/// b" becomes "a b" and "a\n  b" becomes "a\nb"; a single whitespace character is left
		/// alone.
		/// </summary>
		private readonly static Regex STRIP_EXTRA_SPACES = new Regex(@"(\s)[\s]+", RegexOptions.Compiled | RegexOptions.Singleline);

		public string Title { get; set; }

		public string Summary { get; set; }

		public string Detail { get; set; }

		public ObservableCollection<string> Source { get; set; }

		/// <summary>
		/// Null properties are skipped. Each Source entry becomes its own Source element, in
		/// collection order.
		/// </summary>
		public void PopulateXml(XElement xml)
		{
			if (Title != null)
			{
				xml.Add(new XElement(TITLE_ELEMENT, Title));
			}
			if (Summary != null)
			{
				xml.Add(new XElement(SUMMARY_ELEMENT, new XCData(Summary)));
			}
			if (Detail != null)
			{
				xml.Add(new XElement(DETAIL_ELEMENT, new XCData(Detail)));
			}
			if (Source != null)
			{
				foreach (var src in Source)
				{
					xml.Add(new XElement(SOURCE_ELEMENT, src));
				}
			}
		}

		public HelpContent()
		{
			Source = new ObservableCollection<string>();
		}

		/// <summary>
		/// Missing or whitespace-only elements become empty strings rather than null, so a later
		/// PopulateXml writes them back as empty elements.
		/// </summary>
		public HelpContent(XElement xml)
		{
			Source = new ObservableCollection<string>();
			Title = xml.ElementTextOrDefault(TITLE_ELEMENT, string.Empty);
			Summary = FixSummary(xml.ElementTextOrDefault(SUMMARY_ELEMENT, string.Empty));
			Detail = xml.ElementTextOrDefault(DETAIL_ELEMENT, string.Empty);
			foreach(var src in xml.Elements(SOURCE_ELEMENT))
			{
				Source.Add(src.Value);
			}
		}

		/// <summary>
		/// A null summary becomes empty. Otherwise whitespace runs are collapsed by
		/// STRIP_EXTRA_SPACES.
		/// </summary>
		private static string FixSummary(string text)
		{
			if (text == null)
			{
				return string.Empty;
			}

			// This bit implements some magic we accidentally add summaries that
			// have extra spacing inside. We strip all such white space inside...
			return STRIP_EXTRA_SPACES.Replace(text, "$1");
		}
	}
}
