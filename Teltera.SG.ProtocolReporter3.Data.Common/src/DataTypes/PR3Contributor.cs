/*
 * Defines two exportable, searchable records for organizations. A contributor holds an
 * organization name plus address and point-of-contact details, and raises change notifications
 * from its four contact setters, each also notifying the derived HasPOCInfo flag. A contributor
 * can be built from a lookup-table row matched by organization name. An organization involvement
 * pairs a name with a brief description and can be parsed from legacy multi-line text. Both types
 * push their fields into an IndexingResult for search.
 */
using System;
using System.Data;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

using Newtonsoft.Json;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Contributor")]
    public class PR3Contributor : PropertyChangeBase, IIndexable
    {
        #region ExportedLegacyFields

        [JsonIgnore]
        private string _address;
        [JsonIgnore]
        private string _pocName;
        [JsonIgnore]
        private string _pocEmail;
        [JsonIgnore]
        private string _pocPhone;
        

        #endregion

        /// <summary>
        /// Organization is an auto-property, so unlike the four contact fields it raises no change
        /// notification and plays no part in HasPOCInfo.
        /// </summary>
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional)]
        public string Organization { get; set; }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional)]
        public string Address
        {
            get
            {
                return (_address);
            }
            set
            {
                _address = value;

                // HasPOCInfo has no setter of its own, so each contact setter must announce it
                // too, or bindings on the flag would go stale.
                OnPropertyChanged("Address");
                OnPropertyChanged("HasPOCInfo");
            }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional)]
        public string POCName
        {
            get
            {
                return (_pocName);
            }
            set
            {
                _pocName = value;

                OnPropertyChanged("POCName");
                OnPropertyChanged("HasPOCInfo");
            }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional)]
        public string POCEmail
        {
            get
            {
                return (_pocEmail);
            }
            set
            {
                _pocEmail = value;

                OnPropertyChanged("POCEmail");
                OnPropertyChanged("HasPOCInfo");
            }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional)]
        public string POCPhone
        {
            get
            {
                return (_pocPhone);
            }
            set
            {
                _pocPhone = value;

                OnPropertyChanged("POCPhone");
                OnPropertyChanged("HasPOCInfo");
            }
        }

        [JsonIgnore]
        public bool HasPOCInfo
        {
            get
            {
                // True when any of the four contact fields holds non-whitespace text; Organization
                // is ignored, so a contributor with only a name gives false, as does one whose
                // only value is POCPhone "  ".
                bool pocProvided = ((!string.IsNullOrWhiteSpace(Address) || !string.IsNullOrWhiteSpace(POCName) || !string.IsNullOrWhiteSpace(POCEmail) || !string.IsNullOrWhiteSpace(POCPhone)));
                return (pocProvided);
            }
        }

        /// <summary>
        /// Indexes all five text properties under their own property names, passing null values
        /// through as they are.
        /// </summary>
        public void IndexForSearch(IndexingResult result)
        {
            result.IndexField("Organization", Organization);
            result.IndexField("Address", Address);
            result.IndexField("POCName", POCName);
            result.IndexField("POCEmail", POCEmail);
            result.IndexField("POCPhone", POCPhone);
        }

        public static PR3Contributor FromString(string contributorName)
        {
            // Falls through to a name-only contributor when the lookup manager is not initialized,
            // the "Contributors" table is absent, or no row matches.
            if (LookupManager.IsInitialized && LookupManager.Current.Data.Contains("Contributors"))
            {
                // Takes the first row whose Organization column equals the name by ordinal string
                // equality, so case must match. Field<string> yields null for DBNull, so a null
                // name matches the first row with an empty Organization cell.
                var dataRow = LookupManager.Current.Data["Contributors"].Data.AsEnumerable().FirstOrDefault(dr => dr.Field<String>("Organization") == contributorName);
                if (dataRow != null)
                {
                    // The object initializer runs the property setters, so change notifications
                    // fire during construction.
                    return new PR3Contributor
                                {
                                    Organization = dataRow.Field<string>("Organization"),
                                    Address = dataRow.Field<string>("Address"),
                                    POCName = dataRow.Field<string>("POCName"),
                                    POCEmail = dataRow.Field<string>("POCEmail"),
                                    POCPhone = dataRow.Field<string>("POCPhone"),
                                };
                }
            }

            return new PR3Contributor { Organization = contributorName };
        }
    }

    [Serializable]
    [PR3ExportableClass("OrgInvolvement")]
    public class OrganizationInvolvement : IIndexable
    {
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string Organization { get; set; }
        [PR3ExportableField(XmlExportStructure.ElementCData, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string BriefDescription { get; set; }

        /// <summary>
        /// Returns null rather than an empty string when Organization is null or whitespace.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Organization))
            {
                return Organization;
            }

            return null;
        }

        public static bool TryParseLegacy(string s, out OrganizationInvolvement orgInvolve)
        {
            orgInvolve = null;
            // A null input fails without matching and leaves orgInvolve null.
            if (s == null)
            {
                return false;
            }

            // Skips leading line breaks, captures the first line as the organization, then skips
            // further line breaks. Singleline lets the lazy group take everything that follows as
            // the description. For "\r\nOrg A\r\nDid testing\r\n", group 1 is "Org A" and group 2
            // is "Did testing\r". An empty string, or one made only of line breaks, fails because
            // group 1 needs at least one character.
            var legacyXmlRegex = System.Text.RegularExpressions.Regex.Match(s, @"^[\r\n]*([^\r\n]+)[\r\n]*(.*?)$", System.Text.RegularExpressions.RegexOptions.Singleline);
            if (legacyXmlRegex.Success)
            {
                // Trimming removes surrounding spaces and any trailing "\r" left in the
                // description group before the final "\n".
                orgInvolve = new OrganizationInvolvement
                {
                    Organization = (legacyXmlRegex.Groups[1].Value != null) ? legacyXmlRegex.Groups[1].Value.Trim() : string.Empty,
                    BriefDescription = (legacyXmlRegex.Groups[2].Value != null) ? legacyXmlRegex.Groups[2].Value.Trim() : string.Empty
                };
                return true;
            }

            return false;
        }

        public void IndexForSearch(IndexingResult result)
        {
            result.IndexField("Organization", Organization);
            // The description is indexed under "Description", not under its property name.
            result.IndexField("Description", BriefDescription);
        }
    }
}
