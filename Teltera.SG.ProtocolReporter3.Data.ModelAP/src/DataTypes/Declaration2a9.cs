/*
 * Declaration tied to an agency request, holding the request date and number. The request number
 * appears in the display name and is also the match key. On refresh both values are copied to its
 * Entry2a9b entries, and both are indexed for search.
 */
using System;
using System.ComponentModel;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [PR3ExportableClass("Declaration2a9")]
    public class Declaration2a9 : PR3Declaration
    {
        /// <summary>
        /// Json.NET serializes this value through the public AgencyRequestNumber property, not
        /// through this field.
        /// </summary>
        [JsonIgnore]
        private string _agencyRequestNumber;
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public DateTime? AgencyRequestDate { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public string AgencyRequestNumber
        {
            get { return _agencyRequestNumber; }
            // The null property name refreshes every binding, including DisplayName and MatchKey.
            // AgencyRequestDate raises no notification.
            set
            {
                bool changed = _agencyRequestNumber != value;
                _agencyRequestNumber = value;
                if (changed) OnPropertyChanged((string)null);
            }
        }

        [JsonIgnore]
        public override string MatchKey { get { return AgencyRequestNumber; } }
        /// <summary>
        /// With number 5 and request AR-12 this gives "5 - APArticle (AR-12)", and without a number
        /// "APArticle (AR-12)". A blank or whitespace request number is left out.
        /// </summary>
        [JsonIgnore]
        public override string DisplayName
        {
            get
            {
                if (DeclarationNumber.HasValue)
                {
                    if (!String.IsNullOrWhiteSpace(AgencyRequestNumber)) return string.Format("{0} - {1} ({2})", DeclarationNumber, APArticle, AgencyRequestNumber);
                    else return string.Format("{0} - {1}", DeclarationNumber, APArticle);
                }
                else
                {
                    if (!String.IsNullOrWhiteSpace(AgencyRequestNumber)) return string.Format("{0} ({1})", APArticle, AgencyRequestNumber);
                    else return APArticle;
                }
            }
        }

        public Declaration2a9()
        {
        }

        public override void RefreshChildObjectData(PR3Submission submission)
        {
            base.RefreshChildObjectData(submission);
            // Only Entry2a9b entries receive the request date and number, and their existing
            // values are overwritten; other entry types are skipped.
            foreach(PR3Entry entry in Entries)
            {
                Entry2a9b prEntry = entry as Entry2a9b;
                if(prEntry != null)
                {
                    prEntry.AgencyRequestDate = this.AgencyRequestDate;
                    prEntry.AgencyRequestNumber = this.AgencyRequestNumber;
                }
            }
        }

        public override void IndexForSearch(IndexingResult result)
        {
            // The request number is indexed under the name AgencyRequest, the same name
            // Declaration2b2 uses.
            result.IndexField("AgencyRequest", AgencyRequestNumber);
            result.IndexField("AgencyRequestDate", AgencyRequestDate);
            base.IndexForSearch(result);
        }
    }
}
