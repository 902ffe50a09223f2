namespace Teltera.SG.ProtocolReporter3.Data.Common.Search
{
	/// <summary>
	/// A types of text indexing
	/// </summary>
	public enum IndexingMode
	{
		/// <summary>
		/// Full-text search mode.
		/// </summary>
		Default,
		/// <summary>
		/// Single-term keyword search mode.  Keyword mode should not be tokenised.
		/// </summary>
		Keyword
	}
}
