namespace Teltera.SG.ProtocolReporter3.Data.Common.Help {
	/// <summary>
	/// A service required by the ToolTip factory to fetch the tooltip content
	/// </summary>
	public interface ITooltipDataSource {
		/// <summary>
		/// Called only once when the tooltip content is first loaded.
		/// </summary>
		void Initialize();

		/// <summary>
		/// Called when the tooltip is closed.
		/// </summary>
		void Finalize();

		/// <summary>
		/// Gets the summary of the specified row to display in the tooltip content
		/// </summary>
		/// <param name="templateCode">The unique code of the template.</param>
		/// <param name="topicId">The topic number</param>
		/// <returns>The <see cref="HelpSummaryItem"/> to display</returns>
		HelpSummaryItem GetHelpSummaryItem( string templateCode, string topicId );

		/// <summary>
		/// Stored the partial help content for further reference
		/// </summary>
		void StoreHelpSummaryItem( string templateCode, string topicId, HelpSummaryItem item );
	}
}
