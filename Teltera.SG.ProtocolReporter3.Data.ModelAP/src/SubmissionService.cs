/*
 * Answers submission-level questions. It reports which submission types are updates from a fixed
 * list, and gets the editor and default-date configurations from the two injected factories.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class SubmissionService
    {
        private SubmissionEditorConfigurationFactory _submissionEditorConfigurationFactory;
        private DefaultDateConfigurationFactory _defaultDateConfigurationFactory;

        public SubmissionService(
                    SubmissionEditorConfigurationFactory submissionEditorConfigurationFactory,
                    DefaultDateConfigurationFactory defaultDateConfigurationFactory
                )
        {
            _submissionEditorConfigurationFactory = submissionEditorConfigurationFactory;
            _defaultDateConfigurationFactory = defaultDateConfigurationFactory;
        }

        /// <summary>
        /// A new array is built on each call.
        /// </summary>
        public string[] GetSubmissionsThatAreUpdates()
        {
            return new string[] { "3.b", "General"};
        }

        public SubmissionEditorConfiguration? GetSubmissionEditorConfiguration(string submissionType)
        {
            return _submissionEditorConfigurationFactory.CreateConfiguration(submissionType);
        }

        /// <summary>
        /// Passes the submission type to DefaultDateConfigurationFactory as an article code. Only
        /// "3.a" to "3.e" yield a configuration, and any other type, including "General", yields
        /// null.
        /// </summary>
        public DefaultDateConfiguration? GetSubmissionDefaultDateConfiguration(string submissionType)
        {
            return _defaultDateConfigurationFactory.CreateConfiguration(submissionType);
        }
    }
}
