namespace Teltera.SG.ProtocolReporter3.Data.Common.Search
{
	/// <summary>
	/// Defines a field that can be indexed.
	/// </summary>
	public interface IIndexField
	{
		/// <summary>
		/// Do this object's indexing.
		/// </summary>
		/// <param name="result"></param>
		/// <param name="name"></param>
		void IndexAsFieldForSearch(IndexingResult result, string name);
	}
}
