/*
 * Declaration answering an agency request, holding the request date and number. The request
 * number appears in the display name and is also the match key. On refresh both values are copied
 * to its Entry2c entries, and both are indexed for search.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [PR3ExportableClass("Declaration2c")]
    public class Declaration2c : PR3Declaration
    {
        [JsonIgnore]
        private string _agencyRequestNumber;
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public DateTime? AgencyRequestDate { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public string AgencyRequestNumber
        {
            get { return _agencyRequestNumber; }
            // A null property name refreshes every binding, including DisplayName and MatchKey.
            set
            {
                bool changed = _agencyRequestNumber != value;
                _agencyRequestNumber = value;
                if (changed) OnPropertyChanged((string)null);
            }
        }

        /// <summary>
        /// Same format as the other request declarations, e.g. "5 - APArticle (AR-12)".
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

        public override void RefreshChildObjectData(PR3Submission submission)
        {
            // Every Entry2c entry takes the declaration's request date and number.
            base.RefreshChildObjectData(submission);
            foreach (PR3Entry entry in Entries)
            {
                Entry2c prEntry = entry as Entry2c;
                if (prEntry != null)
                {
                    prEntry.AgencyRequestDate = this.AgencyRequestDate;
                    prEntry.AgencyRequestNumber = this.AgencyRequestNumber;
                }
            }
        }

        [JsonIgnore]
        public override string MatchKey { get { return AgencyRequestNumber; } }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("AgencyRequest", AgencyRequestNumber);
            result.IndexField("AgencyRequestDate", AgencyRequestDate);
            base.IndexForSearch(result);
        }
    }
}
