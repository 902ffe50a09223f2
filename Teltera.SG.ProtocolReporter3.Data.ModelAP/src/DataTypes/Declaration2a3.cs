/*
 * Declaration for article 2.a.(iii) sites, holding the site's code, name, working hours, holidays,
 * coordinates and address. Its display name is built from the declaration number, article and site
 * name, and the site name also serves as the match key. When refreshed it copies the site name to
 * its Entry2a3 entries. Five of its text fields are indexed for search.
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
    [Serializable]
    [PR3ExportableClass("Declaration2a3")]
    public class Declaration2a3 : PR3Declaration
    {
        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public string SiteCode { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public string SiteName { get { return _siteName; }
            // Only this property raises change notification. A null property name tells WPF
            // bindings that every property changed, so DisplayName and MatchKey refresh too.
            // Setting the same value raises nothing.
            set
            {
                bool changed = _siteName != value;
                _siteName = value;
                if (changed) OnPropertyChanged((string)null);
            } }
        private string _siteName;

        [PR3ExportableField(XmlExportStructure.ElementCData, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public string WorkingHours { get; set; }

        [PR3ExportableField(XmlExportStructure.ElementCData, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public string SiteHolidays { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public GeoCoordinates Coordinates { get; set; }

        [PR3ExportableField(XmlExportStructure.ElementCData, FieldType = XmlNodeRequired.Required, ExportLevel = default(ExportLevel))]
        public string SiteAddress { get; set; }

        /// <summary>
        /// For number 3, article 2.a.(iii) and site North this gives "3 - 2.a.(iii) (North)", and
        /// without a number "2.a.(iii) (North)". A blank or whitespace site name is left out,
        /// giving "3 - 2.a.(iii)" or just the article.
        /// </summary>
        [JsonIgnore]
        public override string DisplayName
        {
            get
            {
                if (DeclarationNumber.HasValue)
                {
                    if (!String.IsNullOrWhiteSpace(SiteName)) return string.Format("{0} - {1} ({2})", DeclarationNumber, APArticle, SiteName);
                    else return string.Format("{0} - {1}", DeclarationNumber, APArticle);
                }
                else
                {
                    if (!String.IsNullOrWhiteSpace(SiteName)) return string.Format("{0} ({1})", APArticle, SiteName);
                    else return APArticle;
                }
            }
        }
        [JsonIgnore]
        public override string MatchKey { get { return SiteName; } }

        /// <summary>
        /// Coordinates starts as an empty GeoCoordinates, so a new declaration has an object to
        /// fill instead of null.
        /// </summary>
        public Declaration2a3()
        {
            Coordinates = new GeoCoordinates();
        }

        /// <summary>
        /// Runs the base refresh first, then pushes the current site name to every Entry2a3 entry;
        /// entries of other types are left unchanged.
        /// </summary>
        public override void RefreshChildObjectData(PR3Submission submission)
        {
            base.RefreshChildObjectData(submission);
            foreach (PR3Entry entry in Entries)
            {
                Entry2a3 prEntry = entry as Entry2a3;
                if (prEntry != null)
                {
                    prEntry.SiteName = this.SiteName;
                }
            }
        }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("SiteCode", SiteCode);
            result.IndexField("SiteName", SiteName);
            result.IndexField("WorkingHours", WorkingHours);
            result.IndexField("SiteAddress", SiteAddress);
            result.IndexField("SiteHolidays", SiteHolidays);
            base.IndexForSearch(result);
        }
    }
}
