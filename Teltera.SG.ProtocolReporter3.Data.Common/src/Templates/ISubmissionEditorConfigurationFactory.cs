using Teltera.SG.ProtocolReporter3.Data.Common.Help;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
	/// <summary>
	/// Defines a factory that returns <see cref="Teltera.SG.ProtocolReporter3.Data.Common.Templates.SubmissionEditorConfiguration">SubmissionEditorConfigurations</see> that correspond to component templates.
	/// </summary>
	public interface ISubmissionEditorConfigurationFactory
	{
		/// <summary>
		/// Creates the submission editor configuration corresponding to the specified <paramref name="apArticle"/>.
		/// If <c>null</c> is returned, no configuration is available.
		/// </summary>
		/// <param name="apArticle">The article of the submission editor to return help for.</param>
		/// <returns>A <see cref="Teltera.SG.ProtocolReporter3.Data.Common.Templates.SubmissionEditorConfiguration"/> that configures the editor to display columns from the specified template declaration type.</returns>
		SubmissionEditorConfiguration? CreateConfiguration(string apArticle);
	}
}
