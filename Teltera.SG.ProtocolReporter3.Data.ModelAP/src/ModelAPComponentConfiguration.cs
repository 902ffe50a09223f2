/*
 * Adapts the model's submission and entry services to the ComponentConfigurationBase contract.
 * Each override passes its argument unchanged to one of the two services and returns that
 * service's result as-is. Submission-level questions go to SubmissionService, and entry-level
 * questions go to EntryService.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class ModelAPComponentConfiguration : ComponentConfigurationBase
    {
        private SubmissionService _submissionService;
        private EntryService _entryService;
        /// <summary>
        /// Stores both services without checking them. A null service only surfaces as a
        /// NullReferenceException when the first override that uses it is called.
        /// </summary>
        public ModelAPComponentConfiguration(SubmissionService submissionService, EntryService entryService)
        {
            _submissionService = submissionService;
            _entryService = entryService;
        }

        /// <summary>
        /// A null result from the service, such as for an unknown type, passes straight through to
        /// the caller.
        /// </summary>
        public override SubmissionEditorConfiguration? GetSubmissionEditorConfiguration(System.String submissionType)
        {
            return _submissionService.GetSubmissionEditorConfiguration(submissionType);
        }

        public override System.String[] GetEntriesThatAllowFinalReport()
        {
            return _entryService.GetEntriesThatAllowFinalReport();
        }

        public override System.String[] GetEntriesThatCanBeUpdated()
        {
            return _entryService.GetEntriesThatCanBeUpdated();
        }

        public override System.String[] GetEntriesThatAllowAsOfDate()
        {
            return _entryService.GetEntriesThatAllowAsOfDate();
        }

        public override EntryColumn[] GetEntryEditorColumns(System.String entryArticle)
        {
            return _entryService.GetEntryEditorColumns(entryArticle);
        }

        public override System.String[] GetSubmissionsThatAreUpdates()
        {
            return _submissionService.GetSubmissionsThatAreUpdates();
        }

        public override DefaultDateConfiguration? GetSubmissionDefaultDateConfiguration(System.String submissionType)
        {
            return _submissionService.GetSubmissionDefaultDateConfiguration(submissionType);
        }
    }
}
