/*
 * Holds help summaries in a two-level map, template code then topic ID, and saves it as JSON in a
 * file in the given folder. Both keys are lowercased, and null becomes the empty string.
 * Initialize replaces the map with the file's content if the file exists. Store and Get work only
 * in memory, and Finalize writes the whole map back. JSON and I/O errors are logged rather than
 * thrown.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	/// <summary>
	/// Keeps the help summaries (template code -> topic ID -> summary) in a JSON file in the application data folder.
	/// </summary>
	public class JsonTooltipDataSource : ITooltipDataSource
	{
		private const string FILENAME = "HelpTooltips.json";

		private string _file;
		private Dictionary<string, Dictionary<string, HelpSummaryItem>> items = new Dictionary<string, Dictionary<string, HelpSummaryItem>>();

		public JsonTooltipDataSource(string appDataFolder)
		{
			_file = Path.Combine(appDataFolder, FILENAME);
		}

		/// <summary>
		/// Makes lookups ignore case, so "Foo" and "FOO" both become "foo". Null becomes the empty
		/// string, which is also the key of the generic template.
		/// </summary>
		private static string Key(string text)
		{
			return (text != null) ? text.ToLower() : string.Empty;
		}

		public void Initialize()
		{
			if (!File.Exists(_file))
			{
				return;
			}
			try
			{
				// A file holding just null deserializes to null, so an empty map is used instead.
				// If reading fails, the previous map stays.
				items = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, HelpSummaryItem>>>(File.ReadAllText(_file))
					?? new Dictionary<string, Dictionary<string, HelpSummaryItem>>();
			}
			catch (JsonException e)
			{
				LoggingWrapper.Error(string.Format("Error deserializing JSON for file {0}", _file), e);
			}
			catch (IOException e)
			{
				LoggingWrapper.Error(string.Format("Error reading file {0}", _file), e);
			}
		}

		public void Finalize()
		{
			try
			{
				// Overwrites the whole file with the current map, including entries loaded by
				// Initialize.
				File.WriteAllText(_file, JsonConvert.SerializeObject(items));
			}
			catch (IOException e)
			{
				LoggingWrapper.Error(string.Format("Error writing file {0}", _file), e);
			}
		}

		/// <summary>
		/// Tries the template's own topics first. For ("ABC","t1") with only ("","t1") stored, the
		/// first check fails and the fallback returns the generic item.
		/// </summary>
		public HelpSummaryItem GetHelpSummaryItem(string templateCode, string topicId)
		{
			Dictionary<string, HelpSummaryItem> byTopic;
			HelpSummaryItem item;
			if (items.TryGetValue(Key(templateCode), out byTopic) && byTopic.TryGetValue(Key(topicId), out item))
			{
				return item;
			}
			// drop back to the generic topic...
			if (Key(templateCode) != string.Empty && items.TryGetValue(string.Empty, out byTopic) && byTopic.TryGetValue(Key(topicId), out item))
			{
				return item;
			}
			return null;
		}

		public void StoreHelpSummaryItem(string templateCode, string topicId, HelpSummaryItem item)
		{
			// Creates the inner map on the first store for a template; storing the same topic
			// again replaces the earlier item.
			if (!items.ContainsKey(Key(templateCode)))
			{
				items[Key(templateCode)] = new Dictionary<string, HelpSummaryItem>();
			}
			items[Key(templateCode)][Key(topicId)] = item;
		}
	}
}
