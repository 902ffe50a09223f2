using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Search
{
	/// <summary>
	/// Defines a kind of data object that can be produced by a search on entries.
	/// </summary>
	public enum SearchResultType
	{
		/// <summary>
		/// Unknown data type
		/// </summary>
		Unknown,
		/// <summary>
		/// Entry Object.
		/// </summary>
		Entry,
		/// <summary>
		/// Submission object
		/// </summary>
		Submission
	}

	/// <summary>
	/// A record that describes a search result.
	/// </summary>
	public struct SearchResult
	{
		/// <summary>
		/// Insternal ID of the result.
		/// </summary>
		public string InternalID;

		/// <summary>
		/// The kind of the result.
		/// </summary>
		public SearchResultType DeclarationDataType;
	}
}
