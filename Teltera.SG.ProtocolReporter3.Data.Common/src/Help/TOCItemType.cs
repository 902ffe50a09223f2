namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	/// <summary>
	/// Describes the type of a toc item (either a folder or an item).
	/// </summary>
	public enum TOCItemType
	{
		/// <summary>
		/// This is a folder (has subordinate items).
		/// </summary>
		Folder = 0,
		/// <summary>
		/// This is an item (does not have subordinate items).
		/// </summary>
		Item = 1,
	}
}
