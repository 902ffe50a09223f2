using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;

namespace Teltera.SG.ProtocolReporter3.Data.Managers
{
	/// <summary>
	/// Describes any validation class that can be passed a search manager.
	/// </summary>
	public interface IInjectSearchManager
	{
		/// <summary>
		/// Called by the <see cref="PR3EntryManager"/> when a search manager is created.
		/// Generally, this should initialize any recurring search as required.
		/// </summary>
		/// <param name="searchManager">The search manager instance.</param>
		void InjectSearchManager(ISearchIndexer searchManager);
	}
}
