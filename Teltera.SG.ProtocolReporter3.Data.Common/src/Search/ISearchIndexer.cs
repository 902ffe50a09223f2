using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Search
{
	/// <summary>
	/// Defines an object capable of batching updates to the search index.
	/// </summary>
	public interface ISearchIndexer
	{
		/// <summary>
		/// If true, the index is currently being rebuilt and will not keep up with any updates.
		/// </summary>
		bool IsRebuilding { get; }

		/// <summary>
		/// Starts and opens a disposable search index transaction.
		/// </summary>
		/// <returns></returns>
		ISearchTransaction StartTransaction();

		/// <summary>
		/// Indexes an object.  Generally, an implementation of <see cref="ISearchIndexer"/> will accumulate these updates until the transaction is completed.
		/// </summary>
		/// <param name="obj"></param>
		void IndexObject(IDeclarationData obj);

		/// <summary>
		/// Removes the object with the specified internal id from the index.  Generally, an implementation of <see cref="ISearchIndexer"/> will accumulate these updates until the transaction is completed.
		/// </summary>
		/// <param name="internalIds"></param>
		void RemoveObjectFromIndex(params string[] internalIds);

	}
}
