/*
 * Models a lookup file as a header and a list of tables. The header holds an author, a release
 * date and an associated template ID. Each table's rows are dictionaries that map column names to
 * string values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
	public class LookupFileHeader
	{
		public DateTime? ReleaseDate { get; set; }

		public string Author { get; set; }

		public string AssociatedTemplateID { get; set; }

		public override string ToString()
		{
			var properties=new List<string>();
			if (!string.IsNullOrWhiteSpace(Author))
				properties.Add(Author);
			if(ReleaseDate.HasValue)
				properties.Add(string.Format("{0:yyyy-MMM-dd}", ReleaseDate.Value));
			return string.Join(", ", properties.ToArray());
		}
	}

	public class LookupFileTable
	{
		public string ID { get; set; }
		
		public IEnumerable<Dictionary<string,string>> LookupData { get; set; }
	}
	
	public class LookupFile
	{
		/// <summary>
		/// Json.NET skips this property, so the filename is never written to JSON and a
		/// deserialized file leaves it unset.
		/// </summary>
		[JsonIgnore]
		public string Filename { get; set; }

		public LookupFileHeader Header { get; set; }
		
		public IEnumerable<LookupFileTable> LookupLists { get; set; }

		public override string ToString()
		{
			var properties = new List<string>();
			properties.Add(Filename);
			// The header is added only when its text is non-blank, so a header with no author and
			// no date adds nothing after the filename.
			if (Header != null && !string.IsNullOrWhiteSpace(Header.ToString()))
				properties.Add(Header.ToString());
			return string.Join(", ", properties.ToArray());
		}

	}
}
