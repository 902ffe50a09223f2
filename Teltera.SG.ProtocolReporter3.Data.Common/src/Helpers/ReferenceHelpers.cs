using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Data;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    /// <summary>
    /// Represents information necessary for resolving a reference from a reference-like type (i.e. OD.5.VolumetricElement.BuildingReferenceVolume) to its target.
    /// </summary>
    /// <remarks>
    /// In some cases, we might want to single out one or more of these, and just return a summary of things like SubmissionId, DeclarationNo, etc.
    /// </remarks>
    public struct ReferenceInformation
    {
        public string SubmissionID { get; set; }
        public string LocalID { get; set; }
        public string ObjectTitle { get; set; }
        public string State { get; set; }
        public string StateCode { get; set; }
        public int? DeclarationNumber { get; set; }
        public int? EntryNumber { get; set; }
        public string EntryID { get; set; }
        public string EntryToString { get; set; }
    }

    /// <summary>
    /// Helper/utility class for resolving references between items in one or more submission.
    /// </summary>
    public static class ReferenceHelpers
    {
        private const string SUMMARY_ENTRYID = "EntryID";
        private const string SUMMARY_ENTRYTITLE = "EntryTitle";
        private const string SUMMARY_METHOD = "Method";
        private const string SUMMARY_TYPE = "ReferenceType";
        private const string SUMMARY_DESCRIPTION = "Description";
        private const string SUMMARY_TARGETID = "TargetID";
        private const string SUMMARY_MATCHES = "Matches";
        private const string SUMMARY_TARGETID_EXISTS = "TargetIDExists";

        /// <summary>
        /// Constructs a reference summary for all of the entries in the given submission, by performing data lookups through the ReferenceDataCache service.
        /// </summary>
        /// <param name="submission">The submission whose references should be analyzed.</param>
        /// <param name="referenceDataCache">The service to use for resolving reference information.</param>
        /// <returns>A DataTable containing summary information. This table contains 1 row for each reference on each entry on each declaration on the given submission. (I.e. this is a full breakdown of all references within the submission)</returns>
        public static DataTable GetReferenceSummary(PR3Submission submission, ReferenceDataCache referenceDataCache)
        {
            var ret = new DataTable();

            ret.Columns.Add(SUMMARY_TYPE, typeof(PR3ReferenceType));
            ret.Columns.Add(SUMMARY_ENTRYID, typeof(string));
            ret.Columns.Add(SUMMARY_ENTRYTITLE, typeof(string));
            ret.Columns.Add(SUMMARY_METHOD, typeof(string));
            ret.Columns.Add(SUMMARY_DESCRIPTION, typeof(string));
            ret.Columns.Add(SUMMARY_TARGETID, typeof(string));
            ret.Columns.Add(SUMMARY_TARGETID_EXISTS, typeof(bool));
            ret.Columns.Add(SUMMARY_MATCHES, typeof(object));

            if (submission.Declarations == null)
                return ret;

            var allEntries = submission.Declarations
                                        .Where(d => d.Entries != null)
                                        .SelectMany(d => d.Entries)
                                        .Where(e => e.References != null && e.References.Any())
                                        .ToList();

            foreach(var entry in allEntries)
            {
                string entryTitle = entry.ToString();

                foreach(var reference in entry.References)
                {
                    var row = ret.NewRow();

                    row[SUMMARY_ENTRYID] = entry.InternalID;
                    row[SUMMARY_ENTRYTITLE] = entryTitle;
                    row[SUMMARY_TYPE] = reference.ReferenceType;

                    if (!string.IsNullOrWhiteSpace(reference.InternalID))
                    {
                        //Explicit by-id reference
                        row[SUMMARY_METHOD] = "ID";
                        row[SUMMARY_TARGETID] = reference.InternalID;
                        row[SUMMARY_MATCHES] = null;

                        var info = referenceDataCache.GetReferenceInfoForId(reference.InternalID);

                        if (info.HasValue)
                        {
                            row[SUMMARY_DESCRIPTION] = info.Value.EntryToString;
                            row[SUMMARY_TARGETID_EXISTS] = true;
                        }
                        else
                        {
                            row[SUMMARY_DESCRIPTION] = "Could not find target Entry.";
                            row[SUMMARY_TARGETID_EXISTS] = false;
                        }
                    }
                    else if (reference.Entry.HasValue)
                    {
                        row[SUMMARY_METHOD] = "Number";
                        row[SUMMARY_DESCRIPTION] = reference.ToString();
                        row[SUMMARY_TARGETID_EXISTS] = false;

                        //Reference by declaration number and entry number
                        //Need to try to resolve all first
                        string targetState = !string.IsNullOrWhiteSpace(reference.State) ? reference.State : entry.State;
                        string targetStateCode = !string.IsNullOrWhiteSpace(reference.StateCode) ? reference.StateCode : entry.StateCode;

                        int? targetDeclarationNumber = reference.Declaration.HasValue ? reference.Declaration : entry.DeclarationNumber;

                        if (targetDeclarationNumber.HasValue)
                        {
                            var resolvedReferences = referenceDataCache.GetReferenceInfoForExplictNumber(targetState, targetStateCode, targetDeclarationNumber.Value, reference.Entry.Value);

                            if (resolvedReferences != null)
                            {
                                row[SUMMARY_MATCHES] = resolvedReferences.Select(x => new ResolvedReference() { TargetID = x.EntryID, Description = x.EntryToString }).ToArray();
                            }
                        }
                    }

                    ret.Rows.Add(row);
                }
            }

            return ret;
        }

        public class ResolvedReference
        {
            public string TargetID { get; set; }
            public string Description { get; set; }
        }
    }
}
