/*
 * Passes article names to the injected help factory and returns the help identifier it creates for
 * the entry or submission editor, which may be null.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	public class HelpService
	{
		private readonly IComponentHelpFactory _helpFactory;

		public HelpService(IComponentHelpFactory helpFactory)
		{
			_helpFactory = helpFactory;
		}

		public HelpIdentifier? GetEntryEditorHelpTopic(string apArticle)
		{
			return _helpFactory.CreateEntryEditorHelpTopic(apArticle);
		}

		public HelpIdentifier? GetSubmissionEditorHelpTopic(string apArticle)
		{
			return _helpFactory.CreateSubmissionEditorHelpTopic(apArticle);
		}
	}
}
