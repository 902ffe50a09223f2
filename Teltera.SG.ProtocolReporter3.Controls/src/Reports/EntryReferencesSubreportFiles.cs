using System;
using System.Collections.Generic;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    /// <summary>
    /// Implement ReportSubreportFile for the entry report
    /// </summary>
    public class EntryReferencesSubreportFiles : SubfieldListSubreportFile
    {
        /// <summary>
        /// Constructor method.
        /// </summary>
        public EntryReferencesSubreportFiles()
            : base("EntryReferencesSubreport",
                    Assembly.GetAssembly(typeof(EntryReferencesSubreportFiles)),
                    "Teltera.SG.ProtocolReporter3.Controls.Reports.ReferencesSubreport.rdlc", typeof(PR3Entry), typeof(ReportResources)) { }

        /// <summary>
        /// Provides data to the ReferencesSubreportFiles object for the specified entry subfields.
        /// </summary>
        /// <param name="data">Collection of data sources.</param>
        /// <param name="parent">The parent records for subreports.</param>
        /// <param name="parameters">The report parameters.</param>
        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, object parent, Dictionary<string, Object> parameters)
        {
            // Cast our parent to the appropriate type.
            PR3Entry entry = parent as PR3Entry;
            if (entry == null) { return null; }

            return new ReportData[] { 
                new ReportData("References", entry.References), 
             };
        }
    }
}
