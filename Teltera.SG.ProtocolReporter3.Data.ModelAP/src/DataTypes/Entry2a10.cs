/*
 * Holds one 2.a.(x) record of general plans for the nuclear fuel cycle: the fuel cycle stages,
 * the plan type and description, the foreign collaborations and the organizations in the state.
 * The constructor creates the three collections. REPORT_FuelCycleStages turns the stages into one
 * line of text, as in Entry2a1.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Entry2a10")]
    public class Entry2a10 : PR3Entry
    {
        public Entry2a10()
        {
            this.FuelCycleStages = new ObservableCollection<string>();
            this.Collaboration = new ObservableCollection<ForeignCollaboration>();
            this.Organizations = new ObservableCollection<OrganizationInvolvement>();
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElementCollection, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<string> FuelCycleStages { get; set; }

        /// <summary>
        /// REPORT ONLY: the stages in a comma-separated list, or an empty string without a list.
        /// </summary>
        [JsonIgnore]
        public string REPORT_FuelCycleStages
        {
            get { return this.FuelCycleStages == null ? string.Empty : string.Join(", ", this.FuelCycleStages.ToArray()); }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string PlanType { get; set; }

        [PR3ExportableField(XmlExportStructure.ElementCData, FieldType = XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string PlanDescription { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<ForeignCollaboration> Collaboration { get; set; }

        [PR3ExportableField(XmlExportStructure.StructuredElement, FieldType = XmlNodeRequired.Optional, ExportLevel = ExportLevel.Declarable)]
        public ObservableCollection<OrganizationInvolvement> Organizations { get; set; }

        public override void IndexForSearch(IndexingResult result)
        {
            result.IndexField("PlanType", this.PlanType);
            result.IndexField("PlanDescription", this.PlanDescription);
            result.IndexSubfield("FuelCycleStages", this.FuelCycleStages);
            result.IndexSubfield("ForeignCollaborations", this.Collaboration, true);
            result.IndexSubfield("Organizations", this.Organizations, true);
            base.IndexForSearch(result);
        }
    }
}
