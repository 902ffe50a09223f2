/*
 * Supplies the organisation-involvement subreport for 2b2 entries. The base is given
 * typeof(Entry2b2) as the subfield type, and GetSubreportData turns a parent entry into the rows
 * the subreport prints.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Reports
{
    public class Entry2b2OrgInvolveReport : SubfieldListSubreportFile
    {
        public Entry2b2OrgInvolveReport(string name, Assembly assembly, string embeddedResourcePath, Type resourceFile = null)
            : base(name, assembly, embeddedResourcePath, typeof(Entry2b2), resourceFile)
        { }

        public override IEnumerable<ReportData> GetSubreportData(IEnumerable<ReportData> data, Object parent, Dictionary<string, Object> parameters)
        {
            // Any parent that is not an Entry2b2, including null, yields null rather than an empty
            // array.
            Entry2b2 entry2b2 = parent as Entry2b2;
            if (entry2b2 == null)
            {
                return null;
            }
            else
            {
                // A single data set named OrgInvolvements carries the whole CarriedOutBy
                // collection.
                return new ReportData[]
                { 
                    new ReportData("OrgInvolvements", entry2b2.CarriedOutBy) 
                };
            }
        }
    }
}
