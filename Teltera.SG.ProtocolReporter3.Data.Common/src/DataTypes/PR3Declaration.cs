/*
 * Holds one declaration of a submission: header fields that raise change notifications, its
 * entries and its document references, with export and search-indexing metadata given by
 * attributes. Header setters notify only when the value actually changes, and DeclarationNumber
 * also notifies DisplayName, which is built from it. RefreshChildObjectData pushes the header and,
 * when given, submission data down into every entry. The two RenumberEntries overloads assign
 * sequential entry numbers and leave legacy-imported entries and their numbers untouched. The
 * constructor wires DocumentReferences so that the documents tab header text tracks how many
 * documents are attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    [PR3ExportableClass("Declaration")]
    public class PR3Declaration : PropertyChangeBase, IDeclarationData, IIndexable
    {
        [JsonIgnore]
        private int? _declarationNumber;
        [JsonIgnore]
        private DateTime? _reportingPeriodStart;
        [JsonIgnore]
        private DateTime? _reportingPeriodEnd;
        [JsonIgnore]
        private string _infcirc;
        [JsonIgnore]
        private PR3DeclarationType _declarationType;

        /// <summary>
        /// When true, ShouldSerializeEntries returns false, so Json.NET leaves Entries out of the
        /// serialized declaration; it defaults to false, so normal serialization includes the
        /// entries.
        /// </summary>
        [JsonIgnore]
        internal bool beingSavedToDatabase = false;

        [IgnoredInChecksum]
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "InternalID", ExportLevel.Declarable, XmlNodeRequired.Required)]
        public string InternalID { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        [IgnoredInSubmissionUpdate]
        public int? DeclarationNumber
        {
            get { return _declarationNumber; }
            set
            {
                if (_declarationNumber != value)
                {
                    _declarationNumber = value;
                    OnPropertyChanged("DeclarationNumber");
                    // DisplayName is computed from DeclarationNumber and has no setter of its own,
                    // so listeners must be told here that it changed too.
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "DataTemplateCode", ExportLevel.Declarable, XmlNodeRequired.Required)]
        public string DataTemplateCode { get; set; }

        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "APArticle", ExportLevel.Declarable, XmlNodeRequired.Required)]
        public string APArticle { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        [IgnoredInSubmissionUpdate]
        public DateTime? ReportingPeriodStart
        {
            get { return _reportingPeriodStart; }
            set
            {
                if (_reportingPeriodStart != value)
                {
                    _reportingPeriodStart = value;
                    OnPropertyChanged("ReportingPeriodStart");
                }
            }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        [IgnoredInSubmissionUpdate]
        public DateTime? ReportingPeriodEnd
        {
            get { return _reportingPeriodEnd; }
            set
            {
                if (_reportingPeriodEnd != value)
                {
                    _reportingPeriodEnd = value;
                    OnPropertyChanged("ReportingPeriodEnd");
                }
            }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string INFCIRC
        {
            get { return _infcirc; }
            set
            {
                if (_infcirc != value)
                {
                    _infcirc = value;
                    OnPropertyChanged("INFCIRC");
                }
            }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        [IgnoredInSubmissionUpdate]
        public PR3DeclarationType DeclarationType
        {
            get { return _declarationType; }
            set
            {
                if (_declarationType != value)
                {
                    _declarationType = value;
                    OnPropertyChanged("DeclarationType");
                }
            }
        }

        [PR3ExportableField(XmlExportStructure.ElementCData, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string DeclarableComments { get; set; }

        [PR3ExportableField(XmlExportStructure.ElementCData, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional)]
        public string InternalComments { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, "Entries", ExportLevel.Declarable, XmlNodeRequired.Required)]
        [IgnoredInSubmissionUpdate]
        public ObservableCollection<PR3Entry> Entries { get; set; }

        /// <summary>
        /// Read-only count that treats a null Entries collection as empty, so it yields 0 instead
        /// of throwing.
        /// </summary>
        [JsonIgnore]
        public int REPORT_EntryCount
        {
            get { return Entries == null ? 0 : Entries.Count; }
        }

        /// <summary>
        /// Json.NET calls ShouldSerialize methods by naming convention to decide whether to write
        /// the matching property; this one skips Entries while beingSavedToDatabase is set.
        /// </summary>
        public bool ShouldSerializeEntries()
        {
            return !beingSavedToDatabase;
        }

        [JsonIgnore]
        public virtual string DisplayName
        {
            // Example: number 5 and article "A" give "5 - A"; with no number only APArticle is
            // shown, which may itself be null.
            get { return DeclarationNumber != null ? string.Format("{0} - {1}", DeclarationNumber, APArticle) : APArticle; }
        }
        [JsonIgnore]
        public virtual string MatchKey
        {
            // Always null in this class; the property is virtual so a derived type can supply its
            // own key.
            get { return null; }
        }

        [PR3ExportableField(XmlExportStructure.StructuredElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public ObservableCollection<PR3Document> DocumentReferences { get; set; }
        
        /// <summary>
        /// Copies the declaration's ID, number, INFCIRC and reporting period into each entry, and
        /// when submission is non-null also the submission's ID, trimmed title and state. Entries
        /// keep whatever was copied at the last call, so header changes reach them only when this
        /// runs again. Returns at once if Entries is null.
        /// </summary>
        public virtual void RefreshChildObjectData(PR3Submission submission)
        {
            if (Entries == null)
            {
                return;
            }

            foreach (var entry in Entries)
            {
                entry.DeclarationID = InternalID;
                entry.DeclarationNumber = DeclarationNumber;
                entry.INFCIRC = INFCIRC;
                entry.ReportingPeriodEnd = ReportingPeriodEnd;
                entry.ReportingPeriodStart = ReportingPeriodStart;
                if (submission != null)
                {
                    entry.SubmissionID = submission.InternalID;
                    entry.SubmissionTitle = submission.ObjectTitle?.Trim();
                    entry.State = submission.State;
                    entry.StateCode = submission.StateCode;
                    entry.SubmissionID = submission.InternalID;
                }
            }
        }

        /// <summary>
        /// Assigns 1, 2, 3 and so on to non-legacy entries, skipping any number already held by a
        /// legacy-imported entry. Entries must be non-null, since the first LINQ call dereferences
        /// it. Example: legacy entries hold 2 and 3, so three other entries get 1, 4 and 5.
        /// </summary>
        public void RenumberEntries()
        {
            int entryNo = 0;
            // A declaration counts as validated once any entry has a number; the existing numeric
            // order is then kept, otherwise the current collection order is used.
            bool isValidated = Entries.Any(e => e.EntryNumber != null);
            // Deferred query, re-run by every Contains call below; its result stays stable because
            // the loops skip legacy entries and so never change the numbers it reads.
            IEnumerable<int> legacyNumbers = Entries.Where(e => e.LegacyImport && e.EntryNumber != null).Select(e => e.EntryNumber.Value);
            if (isValidated)
            {
                // Numbered entries come first in ascending number, then unnumbered ones in
                // collection order, so new entries land after the existing numbering.
                foreach (var entry in
                    Entries.Where(e => e.EntryNumber != null).OrderBy(e => e.EntryNumber.Value).Union(Entries.Where(e => e.EntryNumber == null)))
                {
                    if (entry.LegacyImport)
                    {
                        // Do not change entry numbers on legacy entries for a validated declaration.
                        continue;
                    }

                    entryNo += 1;
                    // Steps past every number a legacy entry already holds, so no two entries
                    // share a number.
                    while (legacyNumbers.Contains(entryNo))
                    {
                        entryNo += 1;
                    }

                    entry.EntryNumber = entryNo;
                }
                // sync global list
                var sorted = Entries.OrderBy(e => e.EntryNumber);
                // A new collection instance sorted by number replaces the old one; the
                // auto-property setter raises nothing, hence the explicit notification.
                Entries = new ObservableCollection<PR3Entry>(sorted);
                OnPropertyChanged("Entries");
            }
            else
            {
                // Not yet validated: numbers follow the order entries already have in the
                // collection, and the collection is not re-sorted.
                foreach (var entry in Entries)
                {
                    if (entry.LegacyImport)
                    {
                        // Do not change entry numbers on legacy entries
                        continue;
                    }

                    entryNo += 1;
                    while (legacyNumbers.Contains(entryNo)) // pass legacy numbers if any
                    {
                        entryNo += 1;
                    }

                    entry.EntryNumber = entryNo;
                }
            }
        }

        /// <summary>
        /// Renumbers the entries.
        /// </summary>
        /// <param name="articleOrder">List with the preferred oder of the articles of an addendum, to be used instead of the alphabetical order when renumbering</param>
        public void RenumberEntries(IEnumerable<string> articleOrder)
        {
            int entryNo = 0;
            // Builds the article sequence: the caller's articleOrder first, then every other
            // article found in the entries, alphabetically and once each. Example: order ["B"]
            // with entries for A, B and C gives B, A, C. articleOrder and Entries must be
            // non-null.
            List<string> articles = new List<string>();
            articles.AddRange(articleOrder);
            articles.AddRange(
                Entries.Where(e => !articles.Contains(e.APArticle))
                    .OrderBy(e => e.APArticle)
                    .Select(e => e.APArticle)
                    .Distinct());

            // Deferred as in the other overload; re-evaluating it is stable because legacy entries
            // are never renumbered.
            IEnumerable<int> legacyNumbers = Entries
                .Where(e => e.LegacyImport && e.EntryNumber != null)
                .Select(e => e.EntryNumber.Value);

            foreach (var apArticle in articles)
            {
                // Within one article, numbered entries keep their ascending order and unnumbered
                // ones follow. The counter carries over between articles, so numbering runs across
                // the whole declaration. Unlike the other overload, the collection is neither
                // re-sorted nor renotified.
                foreach (var entry in
                    Entries.Where(e => (e.APArticle == apArticle && e.EntryNumber != null))
                    .OrderBy(e => e.EntryNumber.Value)
                    .Union(Entries.Where(e => (e.APArticle == apArticle && e.EntryNumber == null))))
                {
                    if (entry.LegacyImport)
                    {
                        // Do not change entry numbers on legacy entries for a validated declaration.
                        continue;
                    }

                    entryNo += 1;
                    while (legacyNumbers.Contains(entryNo))
                    {
                        entryNo += 1;
                    }

                    entry.EntryNumber = entryNo;
                }
            }
        }

        public PR3Declaration()
        {
            Entries = new ObservableCollection<PR3Entry>();
            DocumentReferences = new ObservableCollection<PR3Document>();
            // The handler keeps DocumentsTabHeaderText in step with the count on every add or
            // removal; it is attached only to this instance, so a collection assigned later
            // through the setter is not watched.
            DocumentReferences.CollectionChanged += OnDocumentReferencesCollectionChanged;
            InitializeDocumentsTabHeaderText();
        }

        private void OnDocumentReferencesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            InitializeDocumentsTabHeaderText();
        }

        private void InitializeDocumentsTabHeaderText()
        {
            // Example: two document references give "Documents and Attachments (2)".
            DocumentsTabHeaderText = string.Format("Documents and Attachments ({0})", DocumentReferences.Count);
        }

        private string _documentsTabHeaderText;
        [JsonIgnore]
        public string DocumentsTabHeaderText
        {
            get { return _documentsTabHeaderText; }
            set
            {
                _documentsTabHeaderText = value;
                OnPropertyChanged("DocumentsTabHeaderText");
            }
        }

        /// <summary>
        /// Adds the declaration's searchable fields to result, then its documents and entries as
        /// subfields. DeclarationNumber is indexed only when present, and DeclarationType is
        /// indexed by its enum name.
        /// </summary>
        public virtual void IndexForSearch(IndexingResult result)
        {
            result.IndexField("APArticle", APArticle);
            result.IndexField("DeclarationType", DeclarationType.ToString());
            if (DeclarationNumber != null)
            {
                result.IndexField("DeclarationNumber", DeclarationNumber.Value.ToString());
            }
            result.IndexField("DeclarableComments", DeclarableComments);
            result.IndexField("InternalComments", InternalComments);
            result.IndexField("ReportingPeriodStart", ReportingPeriodStart);
            result.IndexField("ReportingPeriodEnd", ReportingPeriodEnd);
            result.IndexSubfield("Documents", DocumentReferences, true);
            result.IndexSubfield("Entries", Entries, true);
        }
    }
}
