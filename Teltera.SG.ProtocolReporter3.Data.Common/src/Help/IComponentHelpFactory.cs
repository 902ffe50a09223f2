using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	/// <summary>
	/// Defines a set of methods that return <see cref="Teltera.SG.ProtocolReporter3.Data.Common.Help.HelpIdentifier">HelpIdentifiers</see> corresponding to component templates.
	/// </summary>
	public interface IComponentHelpFactory
	{
		/// <summary>
		/// Returns the 'entry editor' help topic identifier for the specified <paramref name="apArticle"/>.
		/// If <c>null</c> is returned, no help topic is available.
		/// </summary>
		/// <param name="apArticle">The article of the entry editor to return help for.</param>
		/// <returns>A <see cref="Nullable{HelpIdentifier}"/>.</returns>
		HelpIdentifier? CreateEntryEditorHelpTopic(string apArticle);

		/// <summary>
		/// Returns the 'submission editor' help topic identifier for the specified <paramref name="apArticle"/>.
		/// If <c>null</c> is returned, no help topic is available.
		/// </summary>
		/// <param name="apArticle">The article of the submission editor to return help for.</param>
		/// <returns>A <see cref="Nullable{HelpIdentifier}"/>.</returns>
		HelpIdentifier? CreateSubmissionEditorHelpTopic(string apArticle);
	}

}
