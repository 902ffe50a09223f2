/*
 * Holds one submission: header fields, its declarations and its document references. Attributes on
 * each property mark how it is exported to XML and whether it is left out of checksums or
 * submission updates. It subscribes to its declarations' collection and property events and copies
 * the latest complete reporting period into the LastEdited_ fields. It also builds display strings
 * such as the reporting period, INFCIRC list, declaration range and tab header. StampVersion,
 * RenumberDeclarations and RenumberEntries push version and numbering values down to declarations
 * and entries.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
    using Teltera.SG.ProtocolReporter3.Data.Common.Search;
    using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
    using Newtonsoft.Json;
    using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

    /// <summary>
    /// Class containing a summary for an Additional Protocol submission.
    /// </summary>
    [PR3ExportableClass("Submission")]
    public class PR3Submission : PropertyChangeBase, IDeclarationData, IIndexable
    {
        /// <summary>
        /// Backing field for Status, so the setter can raise a change notification only when the
        /// value differs.
        /// </summary>
        [JsonIgnore]
        private PR3SubmissionStatus _status;

        [JsonIgnore]
        private DateTime? _submissionDate;

        /// <summary>
        /// Indicates that this submission's data conforms to those expected by the named legacy declaration type.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "LegacyFilename", ExportLevel.Internal, XmlNodeRequired.Required,
            ExportLevel = ExportLevel.Internal, FieldType = XmlNodeRequired.Optional)]
        public string LegacyFilename { get; set; }

        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "PR3Version", ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        [IgnoredInChecksum]
        public string PR3Version { get; set; }

        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "TemplateVersion", ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        [IgnoredInChecksum]
        public string TemplateVersion { get; set; }

        /// <summary>
        /// Stamps the current version onto the submission and its entries
        /// </summary>
        public void StampVersion()
        {
            // The version comes from the assembly that defines this class, not from any plugin.
            this.PR3Version = typeof(PR3Submission).Assembly.GetName().Version.ToString();

            // Reset first so that the old value is not kept when the plugin manager is not
            // initialized or no plugin matches DataTemplateCode.
            TemplateVersion = null;
            if (PluginManager.IsInitialized)
            {
                var plugin = PluginManager.Current.GetPlugin(this.DataTemplateCode);
                if (plugin != null)
                {
#pragma warning disable UseMethodsThatThrowInternal
                    TemplateVersion = plugin.GetType().Assembly.GetName().Version.ToString();
#pragma warning restore UseMethodsThatThrowInternal
                }
            }


            // Copies both stamped versions onto every entry of every declaration. Null declaration
            // or entry collections are skipped.
            if (this.Declarations != null)
            {
                foreach (var declaration in this.Declarations)
                {
                    if (declaration.Entries != null)
                    {
                        foreach (var entry in declaration.Entries)
                        {
                            entry.PR3Version = this.PR3Version;
                            entry.TemplateVersion = this.TemplateVersion;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Article identifier, unique within a state, of the submission.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "APArticle", ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string APArticle { get; set; }

        /// <summary>
        /// Internal GUID used to identify the submission after it is transfered to the central repository.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "InternalID", ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        [IgnoredInChecksum]
        public string InternalID { get; set; }

        /// <summary>
        /// Data template used to gather this data.  This is exported, but not displayed.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "DataTemplateCode", ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string DataTemplateCode { get; set; }

        /// <summary>
        /// Optional field that contains the name of the state expected to produce this submission.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string State { get; set; }

        /// <summary>
        /// Optionsl field that contains the ISO32 State Code of the state expected to produce this submission.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string StateCode { get; set; }

        /// <summary>
        /// Not derived from Declarations here. DeclarationNumbersText reads whatever value was
        /// assigned.
        /// </summary>
        [JsonIgnore]
        public int DeclarationCount { get; set; }

        [JsonIgnore]
        public virtual string DeclarationNumbersText
        {
            // Builds the range from InitialDeclarationNumber and DeclarationCount. Start 5 with
            // count 3 gives "5 - 7", and count 1 gives "5". With no start number, or a count of
            // zero or less, the result is empty.
            get
            {
                if (this.InitialDeclarationNumber.HasValue && this.DeclarationCount > 0)
                {
                    if (this.DeclarationCount == 1)
                    {
                        return string.Format("{0}", this.InitialDeclarationNumber.Value);
                    }
                    else
                    {
                        return string.Format("{0} - {1}", this.InitialDeclarationNumber.Value, this.InitialDeclarationNumber.Value + this.DeclarationCount - 1);
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Like DeclarationCount, this is a plain value that is not counted from the declarations.
        /// </summary>
        [JsonIgnore]
        public int EntryCount { get; set; }

        /// <summary>
        /// The status of the declaration
        /// </summary>
        [IgnoredInChecksum]
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public PR3SubmissionStatus Status
        {
            get { return _status; }
            // Passes null as the property name. Under the INotifyPropertyChanged convention, that
            // tells listeners any property may have changed, so text that includes the status can
            // refresh.
            set
            {
                bool changed = _status != value;
                _status = value;

                if (changed)
                {
                    OnPropertyChanged(null);
                }
            }
        }

        /// <summary>
        /// Just a non-adjustable copy of the state's title
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional)]
        public string ObjectTitle { get; set; }

        /// <summary>
        /// Optional field for date when this submission was made.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public DateTime? SubmissionDate
        {
            get
            {
                return this._submissionDate;
            }
            set
            {
                // Nullable equality treats two nulls as equal and null against a date as
                // different, so clearing the date still raises the notification.
                bool changed = !(this._submissionDate == value);

                this._submissionDate = value;

                if (changed)
                {
                    OnPropertyChanged("SubmissionDate");
                }
            }
        }

        /// <summary>
        /// Reporting period start date that was last edited by the user.
        /// </summary>
        public DateTime? LastEdited_ReportingPeriodStart { get; set; }

        /// <summary>
        /// Reporting period end date that was last edited by the user.
        /// </summary>
        public DateTime? LastEdited_ReportingPeriodEnd { get; set; }

        /// <summary>
        /// List of declarations that belong to this submission.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.StructuredElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<PR3Declaration> Declarations
        {
            // Assigning a new collection moves all event wiring to it. Handlers leave the old
            // collection and its items and are added to the new collection and its current items.
            // Reassigning the same instance rewires nothing, which avoids double subscriptions.
            get { return this._declarations; }
            set
            {
                if (this._declarations != value)
                {
                    if (this._declarations != null)
                    {
                        this._declarations.CollectionChanged -= this.Declarations_ItemsChanged;
                        this.Declarations_RemoveEvents(this._declarations);
                    }
                    if (value != null)
                    {
                        value.CollectionChanged += this.Declarations_ItemsChanged;
                    }
                    this.Declarations_AddEvents(value);
                }

                // The items already in an assigned collection get handlers, but they do not update
                // the LastEdited_ fields. Only later additions through Declarations_ItemsChanged
                // do.
                this._declarations = value;
            }
        }

        /// <summary>
        /// A null sequence is accepted because the Declarations setter passes its value through
        /// even when it is null.
        /// </summary>
        private void Declarations_AddEvents(IEnumerable<PR3Declaration> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (PR3Declaration declaration in items)
            {
                declaration.PropertyChanged += this.Declaration_Changed;
            }
        }

        private void Declarations_RemoveEvents(IEnumerable<PR3Declaration> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (PR3Declaration declaration in items)
            {
                declaration.PropertyChanged -= this.Declaration_Changed;
            }
        }

        /// <summary>
        /// For added declarations it subscribes to their changes and copies their period into the
        /// LastEdited_ fields when both start and end are set. If several are added at once, the
        /// last complete one wins. Removed declarations lose their handler.
        /// </summary>
        private void Declarations_ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // OfType is lazy, so the two loops below each read e.NewItems again.
                var newDeclarations = e.NewItems.OfType<PR3Declaration>();

                this.Declarations_AddEvents(newDeclarations);
                foreach (var declaration in newDeclarations)
                {
                    if (declaration.ReportingPeriodStart.HasValue)
                    {
                        if (declaration.ReportingPeriodEnd.HasValue)
                        {
                            this.LastEdited_ReportingPeriodStart = declaration.ReportingPeriodStart;
                            this.LastEdited_ReportingPeriodEnd = declaration.ReportingPeriodEnd;
                        }
                    }
                }



            }

            // A Reset, such as from Clear, carries no OldItems, so declarations removed that way
            // keep their handler. Declaration_Changed detaches it later.
            if (e.OldItems != null)
            {
                this.Declarations_RemoveEvents(e.OldItems.OfType<PR3Declaration>());
            }
        }

        /// <summary>
        /// Tracks edits to a declaration's reporting period and records the pair in the LastEdited_
        /// fields once both dates are set.
        /// </summary>
        private void Declaration_Changed(object sender, PropertyChangedEventArgs e)
        {
            var decl = sender as PR3Declaration;
            if (decl == null)
            {
                return;
            }

            // A sender that is no longer in the current collection, for example after a Clear or a
            // replaced collection, is unsubscribed here and ignored.
            if (this._declarations == null || !this._declarations.Contains(decl))
            {
                decl.PropertyChanged -= this.Declaration_Changed;
                return;
            }

            // Only changes named exactly like the declaration's period properties are handled, as
            // stored in the constants near the end of the class.
            if (e.PropertyName == DECLARATION_REPORTING_PERIOD_START
            || e.PropertyName == DECLARATION_REPORTING_PERIOD_END)
            {
                if (decl.ReportingPeriodStart.HasValue && decl.ReportingPeriodEnd.HasValue)
                {
                    this.LastEdited_ReportingPeriodStart = decl.ReportingPeriodStart;
                    this.LastEdited_ReportingPeriodEnd = decl.ReportingPeriodEnd;
                }
            }
        }


        /// <summary>
        /// Optional list of document references that are associated with this submission.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.StructuredElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public ObservableCollection<PR3Document> DocumentReferences { get; set; }

        /// <summary>
        /// Date the declaration was last validated and edited.  Consumers cannot edit this field.
        /// </summary>
        [IgnoredInChecksum]
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional,
                           ExportLevel = ExportLevel.Declarable)]
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Date the declaration was created.  Consumers cannot edit this field.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional,
                           ExportLevel = ExportLevel.Declarable)]
        public DateTime? Created { get; set; }

        /// <summary>
        /// These comments are sent to the state.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.ElementCData, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string DeclarableComments { get; set; }

        /// <summary>
        /// These comments are not sent to the state.  They are only used internally.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.ElementCData, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional)]
        public string InternalComments { get; set; }

        /// <summary>
        /// Not computed in this class. It is a plain value that is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public string REPORT_ChecksumValue { get; set; }

        /// <summary>
        /// Joins the distinct non-blank INFCIRC values with ", ". Declarations with A, blank, A and
        /// B give "A, B".
        /// </summary>
        [JsonIgnore]
        public string REPORT_INFCIRCs
        {
            get
            {
                if (this.Declarations == null)
                {
                    return string.Empty;
                }

                return string.Join(", ", this.Declarations.Where(d => !string.IsNullOrWhiteSpace(d.INFCIRC)).Select(d => d.INFCIRC).Distinct());
            }
        }

        [JsonIgnore]
        public string REPORT_ReportingPeriod
        {
            get
            {
                // Empty when there are no declarations or none has either date. Passing this guard
                // means each of the two sequences below has at least one element, so Min and Max
                // cannot throw on an empty sequence.
                if (this.Declarations == null || this.Declarations.Any(d => d.ReportingPeriodStart.HasValue || d.ReportingPeriodEnd.HasValue) == false)
                {
                    return string.Empty;
                }


                // The earliest start. A declaration with only an end date takes part through that
                // end.
                DateTime? start = this
                    .Declarations
                        .Where(d => d.ReportingPeriodStart.HasValue).Select(d => d.ReportingPeriodStart.Value)
                        .Union(
                            this.Declarations.Where(d => d.ReportingPeriodStart.HasValue == false && d.ReportingPeriodEnd.HasValue).Select(d => d.ReportingPeriodEnd.Value)).Min();

                // The latest end. A declaration with only a start date takes part through that
                // start. Periods A to B plus one with only a later start C give "A - C".
                DateTime? end =
                        this
                        .Declarations
                            .Where(d => d.ReportingPeriodEnd.HasValue).Select(d => d.ReportingPeriodEnd.Value)
                            .Union(
                            this
                            .Declarations.Where(d => d.ReportingPeriodEnd.HasValue == false && d.ReportingPeriodStart.HasValue)
                            .Select(d => d.ReportingPeriodStart.Value)).Max();

                // Formatting uses the current culture, so the month abbreviation follows it.
                const string FORMAT = "yyyy-MMM-dd";
                if (start.HasValue && end.HasValue)
                {
                    return string.Format("{0} - {1}", start.Value.ToString(FORMAT), end.Value.ToString(FORMAT));
                }
                else if (start.HasValue)
                {
                    return start.Value.ToString(FORMAT);
                }
                else if (end.HasValue)
                {
                    return end.Value.ToString(FORMAT);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Assigning through the Declarations property wires its events. The document handler is
        /// attached only to the collection created here.
        /// </summary>
        public PR3Submission()
        {
            this.Declarations = new ObservableCollection<PR3Declaration>();
            this.DocumentReferences = new ObservableCollection<PR3Document>();
            this.DocumentReferences.CollectionChanged += this.OnDocumentReferencesCollectionChanged;
            // Sets the header text for an empty list, "Documents and Attachments (0)".
            this.InitializeDocumentsTabHeaderText();
        }

        private void OnDocumentReferencesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.InitializeDocumentsTabHeaderText();
        }

        /// <summary>
        /// Recalculated on every change to the list. Three documents give "Documents and
        /// Attachments (3)".
        /// </summary>
        private void InitializeDocumentsTabHeaderText()
        {
            this.DocumentsTabHeaderText = string.Format("Documents and Attachments ({0})", DocumentReferences.Count);
        }

        /// <summary>
        /// Passes this submission to each declaration so it can refresh data that depends on its
        /// parent. A null Declarations list is skipped.
        /// </summary>
        public virtual void RefreshChildObjectData()
        {
            if (this.Declarations != null)
            {
                foreach (var decl in this.Declarations)
                {
                    decl.RefreshChildObjectData(this);
                }
            }
        }

        [JsonIgnore]
        public string DocumentsTabHeaderText
        {
            get
            {
                return this._documentsTabHeaderText;
            }
            // Raises a notification on every assignment, even when the text is unchanged.
            set
            {
                this._documentsTabHeaderText = value;
                OnPropertyChanged("DocumentsTabHeaderText");
            }
        }
        private string _documentsTabHeaderText;

        [JsonIgnore]
        private ObservableCollection<PR3Declaration> _declarations;
        /// <summary>
        /// These names are compared against PropertyChangedEventArgs.PropertyName in
        /// Declaration_Changed.
        /// </summary>
        private const string DECLARATION_REPORTING_PERIOD_START = "ReportingPeriodStart";
        private const string DECLARATION_REPORTING_PERIOD_END = "ReportingPeriodEnd";



        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public int? InitialDeclarationNumber { get; set; }

        public virtual void RenumberDeclarations()
        {
            // Numbers run consecutively in collection order from InitialDeclarationNumber, or from
            // 1 when that is unset. A start of 10 with three declarations gives 10, 11 and 12.
            // Declarations must not be null.
            int start = this.InitialDeclarationNumber.HasValue ? this.InitialDeclarationNumber.Value : 1;

            foreach (var decl in this.Declarations)
            {
                decl.DeclarationNumber = start;

                start++;
            }
        }

        /// <summary>
        /// Similar to RenumberDeclarations, but RenumberEntries will call
        /// renumber on each Declaration
        /// </summary>
        public void RenumberEntries()
        {
            // Only delegates: each declaration numbers its own entries. Declarations must not be
            // null.
            foreach (var declaration in this.Declarations)
            {
                declaration.RenumberEntries();
            }
        }

        /// <summary>
        /// Retrieves the fields to be indexed from this submission for the Search Service.
        /// </summary>
        public virtual void IndexForSearch(IndexingResult result)
        {
            // InternalID and the fixed "Submission" type tag are stored as string fields.
            // Declarations are indexed as a subfield of this submission.
            result.IndexField("APArticle", this.APArticle);
            result.IndexField("SubmissionTitle", this.ObjectTitle);
            result.IndexField("InternalID", this.InternalID, IndexingResult.Storage.Yes, IndexingResult.FieldType.String);
            result.IndexField("DeclarationDataType", "Submission", IndexingResult.Storage.Yes, IndexingResult.FieldType.String);
            result.IndexSubfield("Declarations", this.Declarations, true);
            result.IndexField("SubmissionDate", this.SubmissionDate);
        }

        /// <summary>
        /// Picks one of four formats depending on whether a title and a submission date exist. With
        /// title T, code C, article A and a date D it gives "T (C A, D, Status)". The date
        /// placeholder comes before the status in the first format.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(this.ObjectTitle))
            {
                if (this.SubmissionDate != null)
                {
                    return string.Format("{0} ({1} {2}, {4}, {3})", this.ObjectTitle, this.DataTemplateCode, this.APArticle, this.Status.ToString(),
                                         this.SubmissionDate.Value.ToString("yyyy-MMM-dd"));
                }
                else
                {
                    return string.Format("{0} ({1} {2}, {3})", this.ObjectTitle, this.DataTemplateCode, this.APArticle, this.Status.ToString());
                }
            }
            else
            {
                if (this.SubmissionDate != null)
                {
                    return string.Format("{0} {1} {3} ({2})", this.DataTemplateCode, this.APArticle, this.Status.ToString(), this.SubmissionDate.Value.ToString("yyyy-MMM-dd"));
                }
                else
                {
                    return string.Format("{0} {1} ({2})", this.DataTemplateCode, this.APArticle, this.Status.ToString());
                }
            }
        }

        public string ShortSummary
        {
            get
            {
                // A null date adds neither the date nor its trailing space. State S, code C and
                // article A give "S (C A)" without a date and "S D (C A)" with date D.
                return string.Format("{4} {0}{1}({2} {3})", this.SubmissionDate != null ? this.SubmissionDate.Value.ToString("yyyy-MMM-dd") : null,
                                      this.SubmissionDate != null ? " " : null,
                                     this.DataTemplateCode, this.APArticle, this.State);
            }
        }

        /// <summary>
        /// Copies only identity, title, status and timestamps. Declarations and documents come back
        /// as the empty lists created by the constructor.
        /// </summary>
        public PR3Submission ToSubmissionHeader()
        {
            return new PR3Submission
            {
                InternalID = this.InternalID,
                ObjectTitle = this.ObjectTitle,
                APArticle = this.APArticle,
                DataTemplateCode = this.DataTemplateCode,
                Status = this.Status,
                LastModified = this.LastModified,
                Created = this.Created
            };
        }
    }
}
