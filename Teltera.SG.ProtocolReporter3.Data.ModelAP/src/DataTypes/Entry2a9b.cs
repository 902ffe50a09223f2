/*
 * Holds one import record: the agency request number and date, item identity, an Annex II
 * grouping, origin, sender, quantity, intended locations and import date. Only the two request
 * fields raise change notifications, and only they are copied over from a submission by this
 * class. Each field's export attribute sets its XML shape. IndexForSearch writes most values into
 * the search result, and then the base entry adds its own.
 */
namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    using System;
    using System.Collections.ObjectModel;
    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System.Security.AccessControl;
    using Teltera.SG.ProtocolReporter3.Data.Common.Search;

    /// <summary>
    /// Entry 2.a.9(b)
    /// </summary>
    [Serializable]
    [PR3ExportableClassAttribute("Entry2a9b")]
    public class Entry2a9b : PR3Entry
    {
        #region Private Fields

        /// <summary>
        /// JsonIgnore keeps this backing field out of JSON, and the value travels through the
        /// public property instead.
        /// </summary>
        [JsonIgnore()]
        private string _agencyRequestNumber;

        [JsonIgnore()]
        private DateTime? _agencyRequestDate;
        #endregion

        [PR3ExportableField(FieldType = XmlNodeRequired.Optional)]
        public string AgencyRequestNumber
        {
            get
            {
                return _agencyRequestNumber;
            }
            // Raises the change notification on every assignment, even when the value is
            // unchanged. The auto-properties below raise none.
            set
            {
                _agencyRequestNumber = value;
                OnPropertyChanged("AgencyRequestNumber");
            }
        }
        [PR3ExportableField(FieldType = XmlNodeRequired.Optional)]
        public DateTime? AgencyRequestDate
        {
            get
            {
                return _agencyRequestDate;
            }
            set
            {
                _agencyRequestDate = value;
                OnPropertyChanged("AgencyRequestDate");
            }
        }

        /// <summary>
        /// Runs the base update first. It then copies the two request fields only when the
        /// submission is an Entry2a9b, and for any other type only the base update happens. This
        /// override copies no other field, so it leaves item, origin, quantity, locations and
        /// import date as they were.
        /// </summary>
        public override void UpdateEntryFromSubmission(PR3Entry submissionCopy)
        {
            base.UpdateEntryFromSubmission(submissionCopy);
            Entry2a9b typed = submissionCopy as Entry2a9b;
            if (typed != null)
            {
                this.AgencyRequestNumber = typed.AgencyRequestNumber;
                this.AgencyRequestDate = typed.AgencyRequestDate;
            }
        }

        
        [PR3ExportableField(XmlStructure = XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional)]
        public string ItemIdentity
        { get; set; }

        [PR3ExportableField(XmlStructure = XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional)]
        public GroupedLookupValue AnnexII
        { get; set; }

        [PR3ExportableField(XmlStructure = XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional)]
        public string CountryOfOrigin
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional)]
        public string CountryOfOriginCode
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional)]
        public string ExportedFromAddress
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional)]
        public string ExportedFromOrganization
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional)]
        public PR3Quantity Quantity
        { get; set; }

        [PR3ExportableField(XmlStructure = XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional)]
        public ObservableCollection<PR3Location> LocationsOfIntendedUse
        { get; set; }
        /// <summary>
        /// Exported as a plain flag, unlike ActualDate, which JsonIgnore keeps out of JSON.
        /// </summary>
        [PR3ExportableField(XmlStructure = XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional)]
        public bool ExpectedDate
        { get; set; }
        
        /// <summary>
        /// Not serialized, so an instance read back from JSON keeps the true set by the
        /// constructor.
        /// </summary>
        [JsonIgnore]
        public bool ActualDate
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional)]
        public PartialDate ImportDate
        { get; set; }

        /// <summary>
        /// Gives a new entry an empty location list and a default quantity so that indexing and
        /// callers find them non-null. AnnexII, ImportDate and the text fields start null.
        /// </summary>
        public Entry2a9b()
        {
            this.LocationsOfIntendedUse = new ObservableCollection<PR3Location>();
            this.Quantity = new PR3Quantity();
            this.ActualDate = true;
        }
        [JsonIgnore]
        public string REPORT_AnnexII
        {
            get
            {
                // Null when no Annex II value is set, otherwise its text form.
                return AnnexII?.ToString();
            }
        }
        #region Index Fields

        /// <summary>
        /// Some index keys differ from the property names: the request number goes under
        /// AgencyRequest and the sender fields under ImportAddress and ImportOrganization.
        /// ImportDate becomes a DateTime, or null when unset. CountryOfOriginCode and ExpectedDate
        /// are not indexed, and the base entry's fields are indexed last.
        /// </summary>
        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexSubfield("AnnexII", this.AnnexII);
            result.IndexField("ItemIdentity", this.ItemIdentity);
            result.IndexField("AgencyRequest", this.AgencyRequestNumber);
            result.IndexField("AgencyRequestDate", this.AgencyRequestDate);
            result.IndexField("ImportDate", this.ImportDate?.ToDateTime());
            result.IndexField("CountryOfOrigin", this.CountryOfOrigin);
            result.IndexField("ImportAddress", this.ExportedFromAddress);
            result.IndexField("ImportOrganization", this.ExportedFromOrganization);
            result.IndexField("Quantity", this.Quantity);
            result.IndexSubfield("Locations", this.LocationsOfIntendedUse);
            base.IndexForSearch(result);
        }

        #endregion
    }
}
