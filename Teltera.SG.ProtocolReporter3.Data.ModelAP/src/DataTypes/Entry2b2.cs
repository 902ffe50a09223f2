/*
 * Holds one record of a site activity done at the agency's request: the request number and date,
 * the related site, the location, physical features, a description of the activities and the
 * organizations that carried them out. Attributes mark each public value for XML export.
 * UpdateEntryFromSubmission runs the base copy and then takes the request values from a submitted
 * Entry2b2. IndexForSearch feeds this entry's values, then the base values, to the search index.
 */
using System;
using Newtonsoft.Json;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using System.Collections.ObjectModel;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [PR3ExportableClass("Entry2b2")]
    public class Entry2b2 : PR3Entry
    {
        /// <summary>
        /// The backing fields are kept out of JSON, so the values are serialized through the public
        /// properties, whose setters also raise change notifications.
        /// </summary>
        [JsonIgnore]
        string _agencyRequestNumber;
        [JsonIgnore]
        DateTime? _agencyRequestDate;
        [JsonIgnore]
        string _relatedSiteName;

        /// <summary>
        /// Read-only and carries no export attribute. It returns null rather than throwing when
        /// Location has been set to null, which the public setter allows.
        /// </summary>
        public string LocationName { get { if (Location == null) return null; return Location.Name; } }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string AgencyRequestNumber { get { return _agencyRequestNumber; } set { _agencyRequestNumber = value; OnPropertyChanged("AgencyRequestNumber"); } }


        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public DateTime? AgencyRequestDate { get { return _agencyRequestDate; } set { _agencyRequestDate = value; OnPropertyChanged("AgencyRequestDate"); } }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string RelatedSiteName { get { return _relatedSiteName; } set { _relatedSiteName = value; OnPropertyChanged("RelatedSiteName"); } }

        /// <summary>
        /// Runs the base copy first, then copies the three request values through their setters so
        /// that each one raises a change notification.
        /// </summary>
        public override void UpdateEntryFromSubmission(PR3Entry submissionCopy)
        {
            base.UpdateEntryFromSubmission(submissionCopy);

            // A submission of any other entry type casts to null, so only the base copy is
            // applied.
            Entry2b2 typed = submissionCopy as Entry2b2;

            if (typed != null)
            {
                AgencyRequestNumber = typed.AgencyRequestNumber;
                AgencyRequestDate = typed.AgencyRequestDate;
                RelatedSiteName = typed.RelatedSiteName;
            }
        }


        [PR3ExportableField(XmlExportStructure.StructuredElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public PR3Location Location { get; set; }
        [PR3ExportableField(XmlExportStructure.Attribute, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string PhysicalFeatures { get; set; }
        [PR3ExportableField(XmlExportStructure.Attribute, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string DescriptionOfActivities { get; set; }
        [PR3ExportableField(XmlExportStructure.StructuredElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<OrganizationInvolvement> CarriedOutBy { get; set; }

        /// <summary>
        /// Starts Location and CarriedOutBy as empty instances, so a new entry gives export,
        /// LocationName and indexing objects rather than null.
        /// </summary>
        public Entry2b2()
        {
            Location = new PR3Location();
            CarriedOutBy = new ObservableCollection<OrganizationInvolvement>();
        }

        public override void IndexForSearch(IndexingResult result)
        {
            // The request number is indexed under the key AgencyRequest, not under its property
            // name, so searches must use that key.
            result.IndexField("AgencyRequest", AgencyRequestNumber);
            result.IndexField("DescriptionOfActivities", DescriptionOfActivities);
            result.IndexField("PhysicalFeatures", PhysicalFeatures);
            result.IndexField("RelatedSiteName", RelatedSiteName);
            result.IndexField("AgencyRequestDate", AgencyRequestDate);
            result.IndexSubfield("CarriedOutBy", CarriedOutBy, true);
            result.IndexSubfield("Location", Location, true);

            base.IndexForSearch(result);
        }
    }
}
