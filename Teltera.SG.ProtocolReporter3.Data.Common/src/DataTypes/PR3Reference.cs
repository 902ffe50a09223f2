using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    /// <summary>
    /// A reference from an entry to another entry: either to a known entry by its internal ID, or by explicit
    /// state, declaration number and entry number.
    /// </summary>
    [Serializable]
    [PR3ExportableClass("Reference")]
    public class PR3Reference : PropertyChangeBase, IIndexable
    {
        /// <summary>
        /// One legacy reference: an optional state, the declaration number and an optional entry number, e.g. "3/12" or "XYZ 3-12".
        /// </summary>
        private static readonly Regex LegacyReferenceFormat = new Regex(@"^\s*(?:(?<state>[^\d]*?)[\s:/-]+)?(?<declaration>\d+)(?:\s*[/\-.:]\s*(?<entry>\d+))?\s*$");

        /// <summary>
        /// Separators between legacy references.
        /// </summary>
        private static readonly char[] LegacyReferenceSeparators = { ',', ';', '\r', '\n' };

        [JsonIgnore]
        private string _displayState;
        [JsonIgnore]
        private string _displayDeclarationNumber;
        [JsonIgnore]
        private string _displayEntryNumber;

        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public PR3ReferenceType ReferenceType { get; set; }

        /// <summary>
        /// Internal ID of the referenced entry, if the reference points at a known entry.
        /// </summary>
        [IgnoredInChecksum]
        [PR3ExportableField(XmlExportStructure.Attribute, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string InternalID { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string State { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string StateCode { get; set; }

        /// <summary>
        /// Declaration number of the referenced entry.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public int? Declaration { get; set; }

        /// <summary>
        /// Entry number of the referenced entry.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.SingleValueElement, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public int? Entry { get; set; }

        [PR3ExportableField(XmlExportStructure.ElementCData, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Notes { get; set; }

        /// <summary>
        /// Local ID of the referenced entry, as last looked up.
        /// </summary>
        public string LocalID { get; set; }

        /// <summary>
        /// Title of the referenced entry, as last looked up.
        /// </summary>
        public string ObjectTitle { get; set; }

        /// <summary>
        /// State shown for the reference: looked up for a reference to a known entry, otherwise the explicit state.
        /// </summary>
        [JsonIgnore]
        public string DisplayState
        {
            get
            {
                if (_displayState == null && string.IsNullOrWhiteSpace(InternalID))
                {
                    return !string.IsNullOrWhiteSpace(StateCode) ? StateCode : State;
                }
                return _displayState;
            }
            set { _displayState = value; }
        }

        /// <summary>
        /// Declaration number shown for the reference: looked up for a reference to a known entry, otherwise the explicit number.
        /// </summary>
        [JsonIgnore]
        public string DisplayDeclarationNumber
        {
            get
            {
                if (_displayDeclarationNumber == null && string.IsNullOrWhiteSpace(InternalID))
                {
                    return Declaration.HasValue ? Declaration.Value.ToString() : null;
                }
                return _displayDeclarationNumber;
            }
            set { _displayDeclarationNumber = value; }
        }

        /// <summary>
        /// Entry number shown for the reference: looked up for a reference to a known entry, otherwise the explicit number.
        /// </summary>
        [JsonIgnore]
        public string DisplayEntryNumber
        {
            get
            {
                if (_displayEntryNumber == null && string.IsNullOrWhiteSpace(InternalID))
                {
                    return Entry.HasValue ? Entry.Value.ToString() : null;
                }
                return _displayEntryNumber;
            }
            set { _displayEntryNumber = value; }
        }

        /// <summary>
        /// Brings the displayed values in line with the way the reference now points at its target: a reference by explicit
        /// numbers drops any looked-up values of an entry it pointed at before and shows its own state and numbers.
        /// </summary>
        public void UpdateReferenceMethod()
        {
            if (string.IsNullOrWhiteSpace(InternalID))
            {
                _displayState = null;
                _displayDeclarationNumber = null;
                _displayEntryNumber = null;
            }

            OnPropertyChanged(null);
        }

        /// <summary>
        /// Parses the legacy "Reference" text: one or more references separated by commas, semicolons or line breaks,
        /// each an optional state followed by the declaration number and an optional entry number ("3/12", "XYZ 3-12").
        /// </summary>
        /// <returns>True if the text holds at least one reference and all of it could be read.</returns>
        public static bool TryParse(string s, out PR3Reference[] references)
        {
            references = null;
            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }

            var parsed = new List<PR3Reference>();
            foreach (string part in s.Split(LegacyReferenceSeparators, StringSplitOptions.RemoveEmptyEntries).Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                Match m = LegacyReferenceFormat.Match(part);
                if (!m.Success)
                {
                    return false;
                }

                string state = m.Groups["state"].Value.Trim();
                parsed.Add(new PR3Reference
                           {
                               ReferenceType = PR3ReferenceType.Related,
                               State = state.Length > 0 ? state : null,
                               Declaration = int.Parse(m.Groups["declaration"].Value),
                               Entry = m.Groups["entry"].Success ? int.Parse(m.Groups["entry"].Value) : (int?)null
                           });
            }

            references = parsed.ToArray();
            return references.Length > 0;
        }

        public void IndexForSearch(IndexingResult result)
        {
            result.IndexField("ReferenceType", this.ReferenceType.ToString());
            result.IndexField("DisplayState", this.DisplayState);
            result.IndexField("DisplayDeclarationNumber", this.DisplayDeclarationNumber);
            result.IndexField("DisplayEntryNumber", this.DisplayEntryNumber);
            result.IndexField("Notes", this.Notes);
        }

        /// <summary>
        /// The reference type and target, e.g. "Update: XYZ 3/12 Building A".
        /// </summary>
        public override string ToString()
        {
            string numbers = string.Join("/", new[] { DisplayDeclarationNumber, DisplayEntryNumber }.Where(n => !string.IsNullOrWhiteSpace(n)));
            string target = string.Join(" ", new[] { DisplayState, numbers, ObjectTitle }.Where(t => !string.IsNullOrWhiteSpace(t)));

            return string.Format("{0}: {1}", ReferenceType.GetDescription(), target);
        }
    }
}
