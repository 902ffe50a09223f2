/*
 * Supplies data for the entry contributor subreport: the constructor registers the contributor
 * layout with PR3Entry as parent type, and GetSubreportData exposes the entry's Contributor value
 * as one data set.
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
    /// Entry contributor subreport file
    /// </summary>
    public class EntryContributorSubreportFiles: SubfieldListSubreportFile
    {
      /// <summary>
      /// Shares PR3Entry as parent type with the entry attachments subreport but uses its own key
      /// and contributor layout.
      /// </summary>
      public EntryContributorSubreportFiles()
         :base(
         "EntryContributor", Assembly.GetAssembly(typeof(EntryContributorSubreportFiles)),
         "Teltera.SG.ProtocolReporter3.Controls.Reports.ContributorSubreport.rdlc",
         typeof(PR3Entry), typeof(ReportResources))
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
        PR3Entry entry = parent as PR3Entry;
        // A null or non-entry parent yields null rather than an empty set.
        if (entry == null)
          return null;
        // The entry's Contributor value is passed under the plural name "Contributors".
        return new ReportData[] {
           new ReportData("Contributors", entry.Contributor)
           };
      }
   }
}
