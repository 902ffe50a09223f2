/*
 * Models one foreign collaboration as five optional strings marked for XML export. It feeds four
 * of them to a search index, builds a short display label, and can create an instance from a
 * legacy free-text block. The legacy parser fills only Organization and Involvement, while
 * ToString and the indexer read whichever fields are set.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using System.Text.RegularExpressions;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    /// <summary>
    /// Class to hold information about a single ForeignCollaboration
    /// </summary>
    [Serializable()]
    [PR3ExportableClass("Collaboration")]
    public class ForeignCollaboration : IIndexable
    {
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string State { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string StateCode { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Organization { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Address { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Involvement { get; set; }

        /// <summary>
        /// Provides the organization and/or the state, or null if neither is set.
        /// </summary>
        public override string ToString()
        {
            // Whitespace-only values count as unset. For example, Organization "Lab" with State
            // "Chile" gives "Lab (Chile)".
            if (!String.IsNullOrWhiteSpace(this.State) && !String.IsNullOrWhiteSpace(this.Organization))
            {
                return String.Format("{0} ({1})", this.Organization, this.State);
            }
            else if (!String.IsNullOrWhiteSpace(this.State))
            {
                return this.State;
            }
            else if (!String.IsNullOrWhiteSpace(this.Organization))
            {
                return this.Organization;
            }
            else
            {
                return null;
            }
        }

        public static bool TryParseLegacy(string s, out ForeignCollaboration foreignCollab)
        {
            foreignCollab = null;
            if (s == null) return false;

            // Leading line breaks are skipped and the first non-empty line becomes group 1.
            // Singleline lets group 2 take all the rest across lines, so "\nLab\n\nJoint
            // study\nphase 2" gives Organization "Lab" and Involvement "Joint study\nphase 2".
            // Matching fails only when the string is empty or made only of \r and \n characters.
            // Spaces alone still succeed and yield an empty Organization.
            var rx = new Regex(@"^[\r\n]*([^\r\n]+)[\r\n]*(.*?)$", RegexOptions.Singleline);
            Match m = rx.Match(s);
            if (m.Success)
            {
                foreignCollab = new ForeignCollaboration()
                                    {
                                        Organization = m.Groups[1].Value != null ? m.Groups[1].Value.Trim() : string.Empty,
                                        Involvement = m.Groups[2].Value != null ? m.Groups[2].Value.Trim() : string.Empty,
                                    };
                return true;
            }

            return false;
        }

        public void IndexForSearch(IndexingResult result)
        {
            // StateCode is the one property not indexed.
            result.IndexField("State", this.State);
            result.IndexField("Organization", this.Organization);
            result.IndexField("Address", this.Address);
            result.IndexField("Involvement", this.Involvement);
        }
    }
}
