/*
 * Converts a LookupFile to and from JSON text with Json.NET. The readable flag chooses indented
 * output over compact single-line output.
 */
using Newtonsoft.Json;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
	public class JsonLookupSerializer : ILookupSerializer
	{
		public string Serialize(LookupFile file, bool readable)
		{
			return JsonConvert.SerializeObject(file, readable ? Formatting.Indented:Formatting.None);
		}

		public LookupFile Deserialize(string json)
		{
			return JsonConvert.DeserializeObject<LookupFile>(json);
		}
	}
}
