/*
 * Holds one research project record: title and ID, description, objectives and how far they were
 * met, intended application, and start and end periods. It also holds lists of fuel-cycle stages,
 * locations, organizations and foreign collaborations. The constructor creates every list empty
 * rather than null, so the report text and indexing can read them directly. The export attributes
 * decide whether each value becomes an XML list, element, attribute or top-level value.
 * IndexForSearch writes single values as fields and lists as subfields, then calls the base entry.
 */
namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
    using System.ComponentModel;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using Teltera.SG.ProtocolReporter3.Data.Common.Search;
    /// <summary>
    /// Entry2b1
    /// </summary>
    [PR3ExportableClassAttribute("Entry2b1")]
    public class Entry2b1 : PR3Entry
    {
        [PR3ExportableField(XmlStructure = XmlExportStructure.SingleValueElementCollection, FieldType = XmlNodeRequired.Optional)]
        public ObservableCollection<string> FuelCycleStages
        { get; set; }
        /// <summary>
        /// Report-only text that JsonIgnore keeps out of JSON. It joins the stages with a comma and
        /// a space, so a list holding A and B gives "A, B". An empty or null list gives an empty
        /// string.
        /// </summary>
        [JsonIgnore]
        public string REPORT_FuelCycleStages
        {
            get
            {
                if (FuelCycleStages == null)
                    return string.Empty;
                return string.Join(", ", FuelCycleStages.ToArray());
            }
        }
        [PR3ExportableField(XmlStructure = XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional)]
        public ObservableCollection<PR3Location> Locations
        { get; set; }

        [PR3ExportableField(XmlStructure = XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional)]
        public string ProjectTitle
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Optional)]
        public string ProjectID
        { get; set; }
        /// <summary>
        /// Description, Objectives, DegreeToWhichObjectivesMet and IntendedApplication use the
        /// Attribute export structure, while the title and ID use Top.
        /// </summary>
        [PR3ExportableField(XmlStructure = XmlExportStructure.Attribute, FieldType = XmlNodeRequired.Optional)]
        public string Description
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional)]
        public ObservableCollection<OrganizationInvolvement> Organizations
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.Attribute, FieldType = XmlNodeRequired.Optional)]
        public string Objectives
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.Attribute, FieldType = XmlNodeRequired.Optional)]
        public string DegreeToWhichObjectivesMet
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.Attribute, FieldType = XmlNodeRequired.Optional)]
        public string IntendedApplication
        { get; set; }
        [PR3ExportableField(XmlStructure = XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional)]
        public ObservableCollection<ForeignCollaboration> ForeignCollaboration
        { get; set; }
        /// <summary>
        /// Both periods are PartialDate values that the constructor leaves null, and indexing
        /// passes null for an unset one.
        /// </summary>
        [PR3ExportableField(XmlStructure = XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional)]
        public PartialDate ProjectStartPeriod
        { get; set; }        
        [PR3ExportableField(XmlStructure = XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional)]
        public PartialDate ProjectEndPeriod
        { get; set; }
        /// <summary>
        /// Creates only the four collections, so the text fields and both periods start null.
        /// </summary>
        public Entry2b1()
        {
            this.FuelCycleStages = new ObservableCollection<string>();
            this.Locations = new ObservableCollection<PR3Location>();
            this.Organizations = new ObservableCollection<OrganizationInvolvement>();
            this.ForeignCollaboration = new ObservableCollection<ForeignCollaboration>();
        }

        #region Index Fields

        /// <summary>
        /// Some keys differ from the property names: DegreeMet, IntendedUse, and the plural
        /// ForeignCollaborations. The start and end periods are indexed as DateTime values. The
        /// base entry's fields are indexed last.
        /// </summary>
        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("DegreeMet", this.DegreeToWhichObjectivesMet);
            result.IndexField("Description", this.Description);
            result.IndexField("IntendedUse", this.IntendedApplication);
            result.IndexField("Objectives", this.Objectives);
            result.IndexField("ProjectID", this.ProjectID);
            result.IndexField("ProjectTitle", this.ProjectTitle);
            result.IndexField("ProjectStartPeriod", this.ProjectStartPeriod?.ToDateTime());
            result.IndexField("ProjectEndPeriod", this.ProjectEndPeriod?.ToDateTime());
            result.IndexSubfield("FuelCycleStages", this.FuelCycleStages);
            result.IndexSubfield("Locations", this.Locations);
            result.IndexSubfield("Organizations", this.Organizations);
            result.IndexSubfield("ForeignCollaborations", this.ForeignCollaboration);
            base.IndexForSearch(result);
        }
        #endregion

    }
}
