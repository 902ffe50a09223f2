/*
 * Builds a word index over help pages and writes it as a JavaScript file for client-side search.
 * Index records each page's URL and title at the next position and maps every distinct upper-cased
 * word of its HTML-stripped content to that position. WriteFile emits the URL and title arrays,
 * plus an object mapping each word to page positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	class HelpSearchIndexer
	{
		private List<SearchTopic> topics = new List<SearchTopic>();
		/// <summary>
		/// Upper-cased word to the positions of the topics containing it. Each position appears
		/// once per word per Index call.
		/// </summary>
		private Dictionary<string, List<int>> wordsToTopics = new Dictionary<string, List<int>>();

		private struct SearchTopic
		{
			public int Index;
			public string Url;
			public string Title;
		}

		private static readonly char[] TOKENS = new[] { ',', ' ', '[', ']', '(', ')', '<', '>', '"', '\'', '\n', '\r', '\t', '?' };
		private static readonly char[] SECONDARY_TOKENS = new[] { '-', '.', '/', '\\' };
		/// <summary>
		/// Compared against upper-cased tokens, so stop words are dropped in any letter case.
		/// </summary>
		private static readonly string[] STOPWORDS = new[] { "AND", "THE", "AN", "OR", "BUT", "A" };

		/// <summary>
		/// Escapes only backslashes and double quotes. Other characters, such as control
		/// characters, are written as they are.
		/// </summary>
		private static string EscapeTextForJSON(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		/// <summary>
		/// Writes searchdata.js into the given directory, overwriting any existing file. SearchURLs
		/// and SearchTitles share the position order used in SearchMapping.
		/// </summary>
		public void WriteFile(string path)
		{
			var fname = Path.Combine(path, "searchdata.js");

			// We'll build the SearchURLs variable...
			var urls = string.Join(",", topics.Select(t => string.Format("\"{0}\"", EscapeTextForJSON(t.Url))));

			// We'll build the SearchTitles variable...
			var titles = string.Join(",", topics.Select(t => string.Format("\"{0}\"", EscapeTextForJSON(t.Title))));

			// We'll build the SearchMapping variable...
			var associations = string.Join(",", wordsToTopics.Keys.Select(k => string.Format(
				"\"{0}\": [ {1} ]\r\n",
				EscapeTextForJSON(k),
				string.Join(",", wordsToTopics[k].ToArray())
				)));

			File.WriteAllText(fname,
				string.Format("SearchURLs = [{0}];\r\nSearchTitles = [{1}];\r\nSearchMapping = {{ {2} }};",
				urls, titles, associations));
		}

		public void Index(string url, string title, string content)
		{
			// Index equals the list count before adding, so it matches the topic's position in
			// SearchURLs and SearchTitles.
			var indexer = new SearchTopic()
						  	{
						  		Index = topics.Count,
						  		Url = url,
						  		Title = title
						  	};
			topics.Add(indexer);

			foreach (var t in GetTokens(content))
			{
				if (!wordsToTopics.ContainsKey(t))
				{
					wordsToTopics[t] = new List<int>();
				}
				wordsToTopics[t].Add(indexer.Index);
			}
		}

		/// <summary>
		/// For "Set-up the e.g. value" the primary tokens are SET-UP, E.G. and VALUE, with THE
		/// dropped. The secondary split adds SET, UP, E and G, but not VALUE again, because it is
		/// already a token.
		/// </summary>
		private IEnumerable<string> GetTokens(string html)
		{
			var txt = StripHtml(html);
			txt = txt.ToUpper();

			var tokens = new List<string>();

			// Grab the primary (space-delimited) tokens...
			var primTokens = txt.Split(TOKENS, StringSplitOptions.RemoveEmptyEntries).Distinct().Where(t => !STOPWORDS.Contains(t));
			tokens.AddRange(primTokens);

			// And also split on secondary tokens...
			var secondaryTokens = primTokens.Select(t => t.Split(SECONDARY_TOKENS, StringSplitOptions.RemoveEmptyEntries)).SelectMany(r => r).Distinct().Where(t => !STOPWORDS.Contains(t) && !tokens.Contains(t));
			tokens.AddRange(secondaryTokens);

			return tokens;
		}

		/// <summary>
		/// Null or empty input gives an empty string. Line breaks become spaces and repeated spaces
		/// collapse to one. Tags are then removed, except br tags, which come back as "&lt;br
		/// /&gt;".
		/// </summary>
		private static string StripHtml(string txt)
		{
			if (string.IsNullOrEmpty(txt))
			{
				return "";
			}

			// Macros...
			txt = txt.Replace("&nbsp;", " ");
			txt = txt.Replace("\n", " ");
			txt = txt.Replace("\r", " ");
			// Repeats the replacement until no double space remains, since one pass turns four
			// spaces into two.
			for (var prev = ""; txt != prev && txt.Contains("  "); prev = txt, txt = txt.Replace("  ", " "));

			// This one is to keep the <brs>, will be handled later with <br/>...
			txt = Regex.Replace(txt, @"<br\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			// Strip all the rest...
			txt = Regex.Replace(txt, @"<.*?>", "");

			// Now put the <brs> back in, as <br />'s...
			txt = txt.Replace("\n", "<br />");
			return txt;
		}
	}
}
