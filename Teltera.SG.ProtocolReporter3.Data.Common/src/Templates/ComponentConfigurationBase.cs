using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Defines a class which provides various configuration settings which affect editing, reporting, 
    /// validation and submitting behavior
    /// </summary>
    public abstract class ComponentConfigurationBase
    {
        public virtual SubmissionEditorConfiguration? GetSubmissionEditorConfiguration(string submissionArticle)
        {
            return null;
        }
        /// <summary>
        /// Gets the EntryColumn objects for the given Entry article code if any
        /// </summary>
        /// <param name="entryArticle">the article code for which the EntryColumn settings must be returned</param>
        /// <returns>a collection of EntryColumn objects or null if nothing is defined</returns>
        public virtual EntryColumn[] GetEntryEditorColumns(string entryArticle)
        {
            return null;
        }
        /// <summary>
        /// Returns a collection of article codes for the entries that allow defining a final report flag
        /// </summary>
        /// <returns>null if not applicable else an array of article codes which allow defining a final report flag</returns>
        public virtual string[] GetEntriesThatAllowFinalReport()
        {
            return null;
        }
        /// <summary>
        /// Returns a collection of article codes for the entries that allow specifying an As Of date
        /// </summary>
        /// <returns>null if not applicable else an array of article codes which allow specifying an As Of date</returns>
        public virtual string[] GetEntriesThatAllowAsOfDate()
        {
            return null;
        }

        public virtual string[] GetEntriesThatCanBeUpdated()
        {
            return null;
        }

        public virtual string[] GetSubmissionsThatAreUpdates()
        {
            return null;
        }

        public virtual DefaultDateConfiguration? GetSubmissionDefaultDateConfiguration(string articleCode)
        {
            return null;
        }
    }
}
