/*
 * Holds a reply to an agency request: the request number and date and a free-text response, each
 * marked for XML export. UpdateEntryFromSubmission runs the base copy and then takes the request
 * number and date from a submitted Entry2c. IndexForSearch adds this entry's values ahead of the
 * base values.
 */
using System;
using Newtonsoft.Json;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [PR3ExportableClass("Entry2c")]
    public class Entry2c : PR3Entry
    {
        /// <summary>
        /// These fields are kept out of JSON, so the values are serialized through the public
        /// properties, whose setters raise change notifications.
        /// </summary>
        [JsonIgnore]
        string _agencyRequestNumber;
        [JsonIgnore]
        DateTime? _agencyRequestDate;

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string AgencyRequestNumber { get { return _agencyRequestNumber; } set { _agencyRequestNumber = value; OnPropertyChanged("AgencyRequestNumber"); } }


        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public DateTime? AgencyRequestDate { get { return _agencyRequestDate; } set { _agencyRequestDate = value; OnPropertyChanged("AgencyRequestDate"); } }

        public override void UpdateEntryFromSubmission(PR3Entry submissionCopy)
        {
            base.UpdateEntryFromSubmission(submissionCopy);

            // Any other entry type casts to null, so only the base copy applies.
            Entry2c typed = submissionCopy as Entry2c;

            if (typed != null)
            {
                AgencyRequestNumber = typed.AgencyRequestNumber;
                AgencyRequestDate = typed.AgencyRequestDate;
            }
        }

        /// <summary>
        /// An auto-property, so unlike the request values, setting it raises no change
        /// notification.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.Attribute, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string Response { get; set; }

        public override void IndexForSearch(IndexingResult result)
        {
            // Indexed under the key AgencyRequest rather than under the property name.
            result.IndexField("AgencyRequest", AgencyRequestNumber);
            result.IndexField("Response", Response);
            result.IndexField("AgencyRequestDate", AgencyRequestDate);

            base.IndexForSearch(result);
        }
    }
}
