/*
 * Holds one building record for a site: identifiers, size, floors, current and previous use,
 * contents, coordinates, access control, facility or LoF codes and address. SiteName is the only
 * property with a backing field and change notification, and it is also the only value that
 * UpdateEntryFromSubmission copies back from the UI's copy after the base entry has copied its own
 * part. FacilitiesText builds a sorted report line from the codes, and IndexForSearch sends the
 * text fields and codes to the search index.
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
	/// Class to hold Entry 2.a.(iii) information.
	/// </summary>
	[PR3ExportableClass("Entry2a3")]
	[Serializable]
	public class Entry2a3 : PR3Entry
	{
		// If a structure is not defined, the fields are placed directly under the submission node.
		#region Fields
		
		[JsonIgnore]
		private string _siteName;
		
		#endregion

		/// <summary>
		/// The size, coordinates and code collection are created here, so nested values can be set
		/// without null checks first.
		/// </summary>
		public Entry2a3()
		{
			//Collection properties must be instantiated in the constructor. If they are not, code-generated assignments will fail.
			this.BuildingSize = new PR3Quantity();
			this.Coordinates = new GeoCoordinates();
			this.FacilityLofCodes = new ObservableCollection<FacilityLofIdentifier>();
		}

		#region Properties
		
		[PR3ExportableField(XmlExportStructure.SingleValueElement)]
		public string SiteName
		{
			get { return _siteName; }
			// The property changed event is raised on every set, even when the value does not
			// change.
			set { this._siteName = value; this.OnPropertyChanged("SiteName"); }
		}
		#endregion

		#region Other Functions

		/// <summary>
		/// Takes the UI's submission copy and copies it back to the submission, to turn the submission into a valid PR3 Entry.
		/// </summary>
		/// <param name="submissionCopy">Copy of entry which was associated with the UI</param>
		public override void UpdateEntryFromSubmission(PR3Entry submissionCopy)
		{
			// The base copy runs first. If the copy is not an Entry2a3, the as cast gives null and
			// only the base part is copied.
			base.UpdateEntryFromSubmission(submissionCopy);

			Entry2a3 updatedEntry = submissionCopy as Entry2a3;
			if (updatedEntry != null)
			{
				// This override copies only SiteName; the other properties of this class are not
				// copied by this method.
				this.SiteName = updatedEntry.SiteName;
			}
		}

		#endregion

		/// <summary>
		/// Unique identifier assigned to the building.
		/// </summary>
		[PR3ExportableField(XmlExportStructure.SingleValueElement)]
		public string BuildingID
		{
			get;
			set;
		}

		/// <summary>
		/// How many floors the building has
		/// </summary>
		[PR3ExportableField(XmlExportStructure.SingleValueElement)]
		public uint? NumberOfFloors
		{
			// Null means the count was not given; the unsigned type rules out negative counts.
			get;
			set;
		}

		/// <summary>
		/// Size of building in square meters
		/// </summary>
		[PR3ExportableField(XmlExportStructure.StructuredElement)]
		public PR3Quantity BuildingSize
		{
			get;
			set;
		}

		/// <summary>
		/// Current use of building
		/// </summary>
		[PR3ExportableField(XmlExportStructure.ElementCData)]
		public string Use
		{
			get;
			set;
		}

		/// <summary>
		/// Previous use of building
		/// </summary>
		[PR3ExportableField(XmlExportStructure.ElementCData)]
		public string PreviousUse
		{
			get;
			set;
		}

		/// <summary>
		/// Major equipment and materials in building
		/// </summary>
		[PR3ExportableField(XmlExportStructure.ElementCData)]
		public string Contents
		{
			get;
			set;
		}

		/// <summary>
		/// Building's construction and characteristics
		/// </summary>
		[PR3ExportableField(XmlExportStructure.ElementCData)]
		public string PhysicalDescription
		{
			get;
			set;
		}

		/// <summary>
		/// Geographic coordinates of the building
		/// </summary>
		[PR3ExportableField(XmlExportStructure.StructuredElement)]
		public GeoCoordinates Coordinates
		{
			get;
			set;
		}

		/// <summary>
		/// Is this building subject to some sort of access control by the state
		/// </summary>
		[PR3ExportableField(XmlExportStructure.SingleValueElement)]
		public bool ManagedAccess
		{
			// Not nullable, so an unanswered value cannot be told apart from false.
			get;
			set;
		}

		/// <summary>
		/// Site or LoF identifiers
		/// </summary>
		[PR3ExportableField(XmlExportStructure.StructuredElement)]
		public ObservableCollection<FacilityLofIdentifier> FacilityLofCodes
		{
			get;
			set;
		}

		/// <summary>
		/// Address (if any) of building
		/// </summary>
		[PR3ExportableField(XmlExportStructure.ElementCData)]
		public string Address
		{
			get;
			set;
		}
		#region REPORT

		[JsonIgnore]
		public string FacilitiesText
		{
			get
			{
				// Null items are dropped, and the rest are turned into text and sorted with the
				// default string comparer before joining. For example, codes that render as "B2"
				// and "A1" give "A1; B2", and an empty collection gives an empty string.
				if (this.FacilityLofCodes != null)
					return String.Join("; ", this.FacilityLofCodes.Where(i => i != null).Select(i => i.ToString()).OrderBy(i => i));

				// A null collection gives null here, whereas REPORT_FuelCycleStages in Entry2a1
				// gives an empty string in that case.
				return null;
			}
		}
		#endregion

		/// <summary>
		/// Adds the searchable fields of this entry to the supplied indexing result.
		/// </summary>
		/// <param name="result">Object to store indexable information</param>
		public override void IndexForSearch(IndexingResult result)
		{
			// NumberOfFloors, BuildingSize, PhysicalDescription, Coordinates and ManagedAccess are
			// not passed to the index by this method.
			result.IndexField("BuildingID", this.BuildingID);
			result.IndexField("Contents", this.Contents);
			result.IndexField("PreviousUse", this.PreviousUse);
			result.IndexField("SiteName", this.SiteName);
			result.IndexField("Use", this.Use);
			result.IndexSubfield("FacilityLofCodes", this.FacilityLofCodes, true);
			result.IndexField("Address", this.Address);
			
			// The base entry's fields are added last, after this entry's own fields.
			base.IndexForSearch(result);
		}
	}
}
