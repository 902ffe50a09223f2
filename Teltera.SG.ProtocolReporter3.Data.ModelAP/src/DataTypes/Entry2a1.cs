/*
 * Holds one research-collaboration record: its text fields, the collections of fuel cycle stages,
 * locations, organizations and foreign partners, and a start and end date. The constructor creates
 * the four collections so that code filling them can add items at once. The two dates are not
 * created there and stay null until assigned. A report-only property turns the stage list into one
 * line of text. IndexForSearch sends each text field, both dates and every collection to the
 * search index, and then lets the base entry add its own fields.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.Linq;

using Newtonsoft.Json;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

#endregion

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes
{
	/// <summary>
	/// Class to hold Entry 2.a.(i) information.
	/// </summary>
	[PR3ExportableClass("Entry2a1")]
	[Serializable]
	public class Entry2a1 : PR3Entry, IIndexable
	{
		// If a structure is not defined, the fields are placed directly under the submission node.

		public Entry2a1()
		{
			//Collection properties must be instantiated in the constructor. If they are not, code-generated assignments will fail.
			this.FuelCycleStages = new ObservableCollection<string>();
			// The date properties are left out here on purpose, so ProjectStartPeriod and
			// ProjectEndPeriod may be null, and IndexForSearch checks for that.
			this.Locations = new ObservableCollection<PR3Location>();
			this.Organizations = new ObservableCollection<OrganizationInvolvement>();
			this.ForeignCollaboration = new ObservableCollection<ForeignCollaboration>();
		}

		#region Properties

		/// <summary>
		/// Collection of Fuel Cycle Stages.
		/// </summary>
		[PR3ExportableField(XmlExportStructure.SingleValueElementCollection)]
		public ObservableCollection<string> FuelCycleStages
		{
			get;
			set;
		}

		/// <summary>
		/// REPORT ONLY: The stages, in a comma-separated list
		/// </summary>
		[JsonIgnore]
		public string REPORT_FuelCycleStages
		{
			get
			{
				// The setter is public, so the collection can be replaced with null; a blank
				// string is returned in that case rather than throwing.
				if (this.FuelCycleStages == null)
					return string.Empty;

				// For example, stages "Mining" and "Milling" give "Mining, Milling", and an empty
				// collection gives an empty string; items keep their insertion order.
				return string.Join(", ", this.FuelCycleStages.ToArray());
			}
		}

		/// <summary>
		/// Collection of Locations.
		/// </summary>
		[PR3ExportableField(XmlExportStructure.StructuredElement)]
		public ObservableCollection<PR3Location> Locations
		{
			get;
			set;
		}

		/// <summary>
		/// Title of the collaboration.
		/// </summary>
		[PR3ExportableField(XmlExportStructure.SingleValueElement)]
		public string ProjectTitle
		{
			get;
			set;
		}

		/// <summary>
		/// Identifier of the collaboration.
		/// </summary>
		[PR3ExportableField(XmlExportStructure.SingleValueElement)]
		public string ProjectID
		{
			get;
			set;
		}

		/// <summary>
		/// Description of the state's relationship to the collaboration.
		/// </summary>
		[PR3ExportableField(XmlExportStructure.ElementCData)]
		public string RelationshipOfActivityToState
		{
			get;
			set;
		}

		/// <summary>
		/// What the state would like to accomplish by participating in the collaboration.
		/// </summary>
        [PR3ExportableField(XmlExportStructure.ElementCData)]
		public string Description
		{
			get;
			set;
		}

		/// <summary>
		/// Organizations involved in the collaboration.
		/// </summary>
        [PR3ExportableField(XmlExportStructure.StructuredElement)]
		public ObservableCollection<OrganizationInvolvement> Organizations
		{
			get;
			set;
		}

		/// <summary>
		/// Objectives to be met by the collaboration.
		/// </summary>
        [PR3ExportableField(XmlExportStructure.ElementCData)]
		public string Objectives
		{
			get;
			set;
		}

		/// <summary>
		/// Description of how the objectives have (or have not) been met.
		/// </summary>
        [PR3ExportableField(XmlExportStructure.ElementCData)]
		public string DegreeToWhichObjectivesMet
		{
			get;
			set;
		}

		/// <summary>
		/// Planned or intended use of the items / information going out.
		/// </summary>
        [PR3ExportableField(XmlExportStructure.ElementCData)]
		public string IntendedApplication
		{
			get;
			set;
		}

		/// <summary>
		/// Collection of entities foreign collaborators.
		/// </summary>
        [PR3ExportableField(XmlExportStructure.StructuredElement)]
		public ObservableCollection<ForeignCollaboration> ForeignCollaboration
		{
			get;
			set;
		}

		/// <summary>
		/// Start time of collaboration.
		/// </summary>
		[PR3ExportableField(XmlExportStructure.StructuredElement)]
		public PartialDate ProjectStartPeriod
		{
			// Unlike the collections, this is not created in the constructor and is null until
			// set.
			get;
			set;
		}

		/// <summary>
		/// End time of collaboration.
		/// </summary>
		[PR3ExportableField(XmlExportStructure.StructuredElement)]
		public PartialDate ProjectEndPeriod
		{
			get;
			set;
		}
		#endregion

		/// <summary>
		/// Adds the searchable fields of this entry to the supplied indexing result.
		/// </summary>
		/// <param name="result">Object to store indexable information</param>
		public override void IndexForSearch(IndexingResult result)
		{
			result.IndexField("DegreeMet", this.DegreeToWhichObjectivesMet);
			result.IndexField("Description", this.Description);
			result.IndexField("IntendedUse", this.IntendedApplication);
			result.IndexField("Objectives", this.Objectives);
			result.IndexField("ProjectID", this.ProjectID);
			result.IndexField("ProjectTitle", this.ProjectTitle);
			result.IndexField("StateRelationship", this.RelationshipOfActivityToState);
			// A missing date is indexed as a null DateTime? rather than skipped, so both date
			// fields are always sent to the index.
			result.IndexField("ProjectStartPeriod", this.ProjectStartPeriod != null ? this.ProjectStartPeriod.ToDateTime() : default(DateTime?));
			result.IndexField("ProjectEndPeriod", this.ProjectEndPeriod != null ? this.ProjectEndPeriod.ToDateTime() : default(DateTime?));

			// The three object collections pass true while the string collection of stages does
			// not.
			result.IndexSubfield("FuelCycleStages", this.FuelCycleStages);
			result.IndexSubfield("Locations", this.Locations, true);
			result.IndexSubfield("Organizations", this.Organizations, true);
			result.IndexSubfield("ForeignCollaborations", this.ForeignCollaboration, true);
			
			// The base entry's fields are added after this entry's own fields.
			base.IndexForSearch(result);
		}
	}
}
