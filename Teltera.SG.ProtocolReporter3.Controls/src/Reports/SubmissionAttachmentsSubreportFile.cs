/*
 * Supplies data for the submission attachments subreport: the constructor registers the shared
 * attachments layout with PR3Submission as parent type, and GetSubreportData exposes the
 * submission's document references as a single data set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    /// <summary>
    /// Submission attachments subreport file
    /// </summary>
    public class SubmissionAttachmentsSubreportFile: SubfieldListSubreportFile
    {
      /// <summary>
      /// The assembly passed is the one defining this class, alongside the layout's full
      /// resource-style name.
      /// </summary>
      public SubmissionAttachmentsSubreportFile()
         :base("SubmissionAttachments", Assembly.GetAssembly(typeof(SubmissionAttachmentsSubreportFile)),
         "Teltera.SG.ProtocolReporter3.Controls.Reports.AttachmentsSubreport.rdlc", typeof(PR3Submission), typeof(ReportResources))
      {
      }
      /// <summary>
      /// Gets subreport data
      /// </summary>
      /// <param name="data">data of report</param>
      /// <param name="parent">parent object</param>
      /// <param name="parameters">report parameters</param>
      /// <returns>sub report data</returns>
      public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent, Dictionary<string, object> parameters)
      {
        PR3Submission submission = parent as PR3Submission;
        // A null parent or one of another type, such as a PR3Entry, makes the as cast yield null,
        // and null is returned.
        if (submission == null)
          return null;
        return new ReportData[] {
           new ReportData("Documents", submission.DocumentReferences)
           };
      }
    }
}
