using Teltera.SG.ProtocolReporter3.Data.Common.Help;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
	/// <summary>
	/// Defines a factory that returns <see cref="EntryColumn">EntryColumns</see> that correspond to component templates.
	/// </summary>
	public interface IEntryEditorColumnsFactory
	{
		/// <summary>
		/// Creates the entry editor columns configuration corresponding to the specified <paramref name="apArticle"/>.
		/// If <c>null</c> is returned, no configuration is available.
		/// </summary>
		/// <param name="apArticle">The article of the entry editor to return help for.</param>
		EntryColumn[] CreateColumns(string apArticle);
	}
}
