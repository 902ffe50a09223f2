/*
 * Returns the dictionary's value for a key, or the given default when the key is missing or its
 * value is null or whitespace.
 */
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	public static class DictionaryEx
	{
		public static string GetValue(this Dictionary<string, string> attributes, string key, string defaultValue)
		{
			return (!attributes.ContainsKey(key) || string.IsNullOrWhiteSpace(attributes[key])) ? defaultValue : attributes[key];
		}
	}

}
