using System;
using System.Collections.ObjectModel;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    /// <summary>
    /// Base class of the entries of a declaration. The data templates derive one class per entry article.
    /// </summary>
    /// <remarks>
    /// SubmissionID, SubmissionTitle, DeclarationNumber, EntryNumber and LegacyImport are kept in columns of the entry's
    /// database row (set from the submission), not in the stored object.
    /// </remarks>
    [Serializable]
    [PR3ExportableClass("Entry")]
    public class PR3Entry : PropertyChangeBase, IDeclarationData, IIndexable
    {
        [IgnoredInChecksum]
        [IgnoredInSubmissionUpdate]
        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.Attribute, "InternalID", ExportLevel.Declarable, XmlNodeRequired.Required)]
        public string InternalID { get; set; }

        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "DataTemplateCode", ExportLevel.Declarable, XmlNodeRequired.Required)]
        public string DataTemplateCode { get; set; }

        [IgnoredInSubmissionUpdate]
        [PR3ExportableField(XmlExportStructure.Attribute, "APArticle", ExportLevel.Declarable, XmlNodeRequired.Required)]
        public string APArticle { get; set; }

        [IgnoredInChecksum]
        [IgnoredInSubmissionUpdate]
        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.Attribute, "PR3Version", ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string PR3Version { get; set; }

        [IgnoredInChecksum]
        [IgnoredInSubmissionUpdate]
        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.Attribute, "TemplateVersion", ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string TemplateVersion { get; set; }

        /// <summary>
        /// Identifier the state gives the entry.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string LocalID { get; set; }

        /// <summary>
        /// Title of the entry.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string ObjectTitle { get; set; }

        [IgnoredInChecksum]
        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public PR3EntryStatus Status { get; set; }

        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public PR3EntryType EntryType { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string State { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string StateCode { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string INFCIRC { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public PR3Contributor Contributor { get; set; }

        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public DateTime? ReportingPeriodStart { get; set; }

        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public DateTime? ReportingPeriodEnd { get; set; }

        /// <summary>
        /// Indicates that this is the last report on the item.
        /// </summary>
        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public bool FinalReport { get; set; }

        /// <summary>
        /// Date the entry was created.  Consumers cannot edit this field.
        /// </summary>
        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional,
                           ExportLevel = ExportLevel.Declarable)]
        public DateTime? Created { get; set; }

        /// <summary>
        /// Date the entry was last saved.  Consumers cannot edit this field.
        /// </summary>
        [IgnoredInChecksum]
        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional,
                           ExportLevel = ExportLevel.Declarable)]
        public DateTime? LastModified { get; set; }

        [IgnoredInSubmissionUpdate]
        [DoesNotRevert]
        [JsonIgnore]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public int? DeclarationNumber { get; set; }

        [IgnoredInSubmissionUpdate]
        [DoesNotRevert]
        [JsonIgnore]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public int? EntryNumber { get; set; }

        /// <summary>
        /// Internal ID of the declaration that holds the entry.
        /// </summary>
        public string DeclarationID { get; set; }

        /// <summary>
        /// Internal ID of the submission that holds the entry.
        /// </summary>
        [JsonIgnore]
        public string SubmissionID { get; set; }

        /// <summary>
        /// Title of the submission that holds the entry.
        /// </summary>
        [JsonIgnore]
        public string SubmissionTitle { get; set; }

        /// <summary>
        /// Indicates that the entry was imported from a legacy file; its entry number is then kept when renumbering.
        /// </summary>
        [JsonIgnore]
        public bool LegacyImport { get; set; }

        /// <summary>
        /// Internal ID of the entry that this entry updates.
        /// </summary>
        [IgnoredInChecksum]
        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string PreviousEntryID { get; set; }

        /// <summary>
        /// Copy of the entry that this entry updates, as it was when the update was started.
        /// </summary>
        [IgnoredInSubmissionUpdate]
        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.PreviousEntryContainer, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public PR3Entry PreviousEntry { get; set; }

        [DoesNotRevert]
        [PR3ExportableField(XmlExportStructure.StructuredElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public ObservableCollection<PR3Reference> References { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public ObservableCollection<PR3Document> DocumentReferences { get; set; }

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

        public PR3Entry()
        {
            References = new ObservableCollection<PR3Reference>();
            DocumentReferences = new ObservableCollection<PR3Document>();
        }

        /// <summary>
        /// Stamps the current version of Data.Common and of the entry's data template onto the entry
        /// </summary>
        public void StampVersion()
        {
            PR3Version = typeof(PR3Entry).Assembly.GetName().Version.ToString();

            TemplateVersion = null;
            if (PluginManager.IsInitialized)
            {
                var plugin = PluginManager.Current.GetPlugin(DataTemplateCode);
                if (plugin != null)
                {
                    TemplateVersion = plugin.GetType().Assembly.GetName().Version.ToString();
                }
            }
        }

        /// <summary>
        /// Takes over the values that the containing submission and declaration set on the entry, from the copy of this
        /// entry in a saved submission. Null means that the entry is no longer in a submission.
        /// </summary>
        /// <param name="submissionCopy">Copy of this entry from the submission, or null</param>
        public virtual void UpdateEntryFromSubmission(PR3Entry submissionCopy)
        {
            if (submissionCopy == null)
            {
                SubmissionID = null;
                SubmissionTitle = null;
                DeclarationID = null;
                DeclarationNumber = null;
                EntryNumber = null;
                LegacyImport = false;
            }
            else
            {
                SubmissionID = submissionCopy.SubmissionID;
                SubmissionTitle = submissionCopy.SubmissionTitle;
                DeclarationID = submissionCopy.DeclarationID;
                DeclarationNumber = submissionCopy.DeclarationNumber;
                EntryNumber = submissionCopy.EntryNumber;
                LegacyImport = submissionCopy.LegacyImport;
                State = submissionCopy.State;
                StateCode = submissionCopy.StateCode;
                INFCIRC = submissionCopy.INFCIRC;
                ReportingPeriodStart = submissionCopy.ReportingPeriodStart;
                ReportingPeriodEnd = submissionCopy.ReportingPeriodEnd;
                Status = submissionCopy.Status;
            }

            OnPropertyChanged(null);
        }

        /// <summary>
        /// Retrieves the fields to be indexed from this entry for the Search Service.
        /// </summary>
        public virtual void IndexForSearch(IndexingResult result)
        {
            result.IndexField("InternalID", InternalID, IndexingResult.Storage.Yes, IndexingResult.FieldType.String);
            result.IndexField("DeclarationDataType", "Entry", IndexingResult.Storage.Yes, IndexingResult.FieldType.String);
            result.IndexField("APArticle", APArticle);
            result.IndexField("EntryTitle", ObjectTitle);
            result.IndexField("LocalID", LocalID);
            result.IndexField("EntryType", EntryType.ToString());
            result.IndexField("State", State);
            result.IndexField("INFCIRC", INFCIRC);
            if (DeclarationNumber != null)
            {
                result.IndexField("DeclarationNumber", DeclarationNumber.Value.ToString());
            }
            if (EntryNumber != null)
            {
                result.IndexField("EntryNumber", EntryNumber.Value.ToString());
            }
            result.IndexField("DeclarableComments", DeclarableComments);
            result.IndexField("InternalComments", InternalComments);
            result.IndexField("ReportingPeriodStart", ReportingPeriodStart);
            result.IndexField("ReportingPeriodEnd", ReportingPeriodEnd);
            result.IndexSubfield("Contributor", Contributor, true);
            result.IndexSubfield("References", References, true);
            result.IndexSubfield("Documents", DocumentReferences, true);
        }

        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(ObjectTitle))
            {
                return string.Format("{0} ({1} {2}, {3})", ObjectTitle, DataTemplateCode, APArticle, Status.ToString());
            }

            return string.Format("{0} {1} ({2})", DataTemplateCode, APArticle, Status.ToString());
        }
    }
}
