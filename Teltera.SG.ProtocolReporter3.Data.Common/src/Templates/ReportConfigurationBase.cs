using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using System;
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Represents a class that can build Report Configurations for one or more objects of a given category
    /// (Entry, Declaration, Submission)
    /// </summary>
    public abstract class ReportConfigurationBase
    {
        public virtual ReportConfig GetCompleteEntryDetailsReport(IEnumerable<PR3Entry> entries, bool showWatermark, bool isInternal)
        {
            return null;
        }
        public virtual ReportConfig GetCompleteDeclarationDetailsReport(IEnumerable<PR3Declaration> declarations, bool showWatermark, bool isInternal)
        {
            return null;
        }
        public virtual ReportConfig GetCompleteSubmissionDetailsReport(IEnumerable<PR3Submission> submissions, bool showWatermark, bool isInternal)
        {
            return null;
        }
        public virtual SubreportFile[] GetEntrySubreports(IEnumerable<string> articles)
        {
            return null;
        }
        public virtual SubreportFile[] GetDeclarationSubreports(IEnumerable<string> articles)
        {
            return null;
        }
        public virtual SubreportFile[] GetSubmissionSubreports(IEnumerable<string> articles)
        {
            return null;
        }
        /// <summary>
        /// Generates a collection of entry articles for the specified due date and provides their reporting period(s)
        /// </summary>
        /// <param name="start">the start date</param>
        /// <param name="end">the end date</param>
        /// <param name="asOf">the as of date</param>
        /// <param name="eif">the EIF date</param>
        public virtual IEnumerable<DueDateInfo> GetDueDateInfo(string apArticle, DateTime start, DateTime end, DateTime? asOf, DateTime? eif)
        {
            return null;
        }
    }
}
