/*
 * Declaration carrying an agency request date and number plus a related site name. The request
 * number appears in the display name and is also the match key. On refresh all three values are
 * copied to its Entry2b2 entries. Only the request number and date are indexed for search.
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
    [PR3ExportableClass("Declaration2b2")]
    public class Declaration2b2 : PR3Declaration
    {
        [JsonIgnore]
        private string _agencyRequestNumber;
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public DateTime? AgencyRequestDate { get; set; }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public string AgencyRequestNumber
        {
            get { return _agencyRequestNumber; }
            // Only AgencyRequestNumber raises change notification, with a null property name so
            // DisplayName and MatchKey bindings refresh. Setting the date or the related site name
            // raises nothing.
            set
            {
                bool changed = _agencyRequestNumber != value;
                _agencyRequestNumber = value;
                if (changed) OnPropertyChanged((string)null);
            }
        }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public string RelatedSiteName { get; set; }

        /// <summary>
        /// Same format as the other request declarations. For number 5 and request AR-12 it gives
        /// "5 - APArticle (AR-12)", and without a number "APArticle (AR-12)". A blank request
        /// number leaves just the number and article, or only the article.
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

        public Declaration2b2()
        {
        }

        public override void RefreshChildObjectData(PR3Submission submission)
        {
            // The base refresh runs first. Then every Entry2b2 entry takes the declaration's date,
            // number and related site name, overwriting whatever values it held.
            base.RefreshChildObjectData(submission);
            foreach (PR3Entry entry in Entries)
            {
                Entry2b2 prEntry = entry as Entry2b2;
                if (prEntry != null)
                {
                    prEntry.AgencyRequestDate = this.AgencyRequestDate;
                    prEntry.AgencyRequestNumber = this.AgencyRequestNumber;
                    prEntry.RelatedSiteName = this.RelatedSiteName;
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
