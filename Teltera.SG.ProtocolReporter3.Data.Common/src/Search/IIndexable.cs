namespace Teltera.SG.ProtocolReporter3.Data.Common.Search
{
	/// <summary>
	/// Defines an object that can be indexed.
	/// </summary>
	public interface IIndexable
	{
		/// <summary>
		/// Do this object's indexing.
		/// </summary>
		/// <param name="result"></param>
		void IndexForSearch(IndexingResult result);
	}
}
