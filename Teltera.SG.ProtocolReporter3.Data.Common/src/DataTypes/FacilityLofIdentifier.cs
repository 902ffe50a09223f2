/*
 * Identifies a site either by a facility code or by a set of location codes outside a facility,
 * for display, export and search indexing. Every code setter raises a change notification through
 * PropertyChangeBase only when the value really changes. Each one also raises one for
 * IdentifierType, because that read-only label is recomputed from the codes on every read.
 * ToString, and DisplayValue through it, show the facility code alone when one is set, otherwise a
 * labelled list of the other codes. IndexForSearch passes every code and the notes to the search
 * index under fixed field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    [Serializable]
    [PR3ExportableClass("FacilityLOF")]
    public class FacilityLofIdentifier : PropertyChangeBase,IIndexable
    {
        /// <summary>
        /// Backing field for FacilityCode; when it is non-blank it takes precedence over all other
        /// codes in IdentifierType and ToString.
        /// </summary>
        private string facilityCode;
        [PR3ExportableField(XmlExportStructure.SingleValueElement, level: ExportLevel.Internal, required: XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string FacilityCode {
            get { return facilityCode; }
            set
            {
                // String inequality is ordinal and case-sensitive, so a change of case alone still
                // counts as a change and notifies.
                var isChanged = facilityCode != value;
                facilityCode = value;
                if (isChanged)
                {
                    OnPropertyChanged("FacilityCode");
                    // Renaming IdentifierType requires changing this string and the matching
                    // strings in the other setters, since nothing checks them.
                    OnPropertyChanged("IdentifierType"); //This is a read-only property, changes in this property imply changes to IdentifierType 
                }
            }
        }

        /// <summary>
        /// Backing field for LOFCode, the first of the codes listed when no facility code is set.
        /// </summary>
        private string lofCode;
        [PR3ExportableField(XmlExportStructure.SingleValueElement, level: ExportLevel.Internal, required: XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string LOFCode
        {
            get { return lofCode; }
            set
            {
                var isChanged = lofCode != value;
                lofCode = value;
                if (isChanged)
                {
                    OnPropertyChanged("LOFCode");
                    OnPropertyChanged("IdentifierType"); //This is a read-only property, changes in this property imply changes to IdentifierType 
                }
            }
        }

        /// <summary>
        /// Backing field for MBACode, shown with an "MBA " prefix in ToString.
        /// </summary>
        private string mbaCode;
        [PR3ExportableField(XmlExportStructure.SingleValueElement, level: ExportLevel.Internal, required: XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string MBACode
        {
            get { return mbaCode; }
            set
            {
                var isChanged = mbaCode != value;
                mbaCode = value;
                if (isChanged)
                {
                    OnPropertyChanged("MBACode");
                    OnPropertyChanged("IdentifierType"); //This is a read-only property, changes in this property imply changes to IdentifierType 
                }
            }
        }

        /// <summary>
        /// Backing field for KMPCode, shown with a "KMP " prefix in ToString.
        /// </summary>
        private string kmpCode;
        [PR3ExportableField(XmlExportStructure.SingleValueElement, level: ExportLevel.Internal, required: XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string KMPCode
        {
            get { return kmpCode; }
            set
            {
                var isChanged = kmpCode != value;
                kmpCode = value;
                if (isChanged)
                {
                    OnPropertyChanged("KMPCode");
                    OnPropertyChanged("IdentifierType"); //This is a read-only property, changes in this property imply changes to IdentifierType 
                }
            }
        }

        /// <summary>
        /// Backing field for LOCID, shown with a "LOC ID " prefix in ToString.
        /// </summary>
        private string locID;
        [PR3ExportableField(XmlExportStructure.SingleValueElement, level: ExportLevel.Internal, required: XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string LOCID
        {
            get { return locID; }
            set
            {
                var isChanged = locID != value;
                locID = value;
                if (isChanged)
                {
                    OnPropertyChanged("LOCID");
                    OnPropertyChanged("IdentifierType"); //This is a read-only property, changes in this property imply changes to IdentifierType 
                }
            }
        }


        [PR3ExportableField(XmlExportStructure.ElementCData, level: ExportLevel.Internal, required: XmlNodeRequired.Required, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public string Notes { get; set; }

        public string IdentifierType
        {
            get
            {
                // A non-blank FacilityCode gives "Facility". Otherwise a non-blank LOFCode or
                // MBACode gives the outside-facility label, and anything else, including only
                // KMPCode or LOCID being set, gives null.
                if (String.IsNullOrWhiteSpace(FacilityCode))
                {
                    if (string.IsNullOrWhiteSpace(LOFCode) && string.IsNullOrWhiteSpace(MBACode)) return null;
                    return "Location Outside Facilities (LOF)";
                }
                return "Facility";
            }
        }

        /// <summary>
        /// Excluded from JSON because it is only a read-through to ToString.
        /// </summary>
        [JsonIgnore]
        public string DisplayValue
        {
            get { return ToString(); }
        }

        public override string ToString()
        {
            if (!String.IsNullOrWhiteSpace(FacilityCode)) return FacilityCode;

            // Non-blank codes are joined in a fixed order, so LOFCode "X" and MBACode "12" give
            // "X, MBA 12"; if all are blank the result is an empty string.
            var identifiers = new List<string>();
            if (!String.IsNullOrWhiteSpace(LOFCode)) identifiers.Add(LOFCode);
            if (!String.IsNullOrWhiteSpace(MBACode)) identifiers.Add(String.Format("MBA {0}",MBACode));
            if (!String.IsNullOrWhiteSpace(KMPCode)) identifiers.Add(String.Format("KMP {0}", KMPCode));
            if (!String.IsNullOrWhiteSpace(LOCID)) identifiers.Add(String.Format("LOC ID {0}", LOCID));
            return String.Join(", ",identifiers.ToArray());
        }

        public void IndexForSearch(IndexingResult result)
        {
            // The values are indexed raw, blank or null, with no labels or prefixes.
            result.IndexField("FacilityCode", FacilityCode);
            result.IndexField("LOFCode", LOFCode);
            result.IndexField("MBACode", MBACode);
            result.IndexField("KMPCode", KMPCode);
            result.IndexField("LOCID", LOCID);
            result.IndexField("Notes", Notes);
        }

    }
}
