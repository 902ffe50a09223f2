using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
	/// <summary>
	/// Implemented by data objects that correspond to data which will be included in PR3DAT files.
	/// </summary>
	public interface IDeclarationData
	{
		/// <summary>
		/// The internal ID of the data object.
		/// </summary>
		/// <remarks>
		/// To ensure the ID is correct, use the <see cref="Teltera.SG.ProtocolReporter3.Data.Common.DataTypes.DataIdProvider"/> class,
		/// or the respective storage types from Commands.Common.Storage.Protocol1999Data.Types
		/// </remarks>
		string InternalID { get; set; }
	}

	/// <summary>
	/// Declaration Type.
	/// </summary>
	[Serializable]
	public enum PR3DeclarationType
	{
		/// <summary>
		/// New/updated information
		/// </summary>
		[Description("New/updated information")]
		NewInformation,
		/// <summary>
		/// Nothing to declare
		/// </summary>
		[Description("Nothing to declare")]
		NothingToDeclare,
		/// <summary>
		/// No change
		/// </summary>
		[Description("No change")]
		NoChange
	}

	/// <summary>
	/// Entry Submission Status.
	/// </summary>
	[Serializable]
	public enum PR3EntryStatus
	{
		#region Internal/Common Statuses

		/// <summary>
		/// Draft
		/// </summary>
		[Description("Draft")]
		Draft,
		/// <summary>
		/// Ready for SRA
		/// </summary>
		[Description("Ready for SRA Review")]
		ReadyForSRA,
		/// <summary>
		/// SRA Review
		/// </summary>
		[Description("SRA Review")]
		SRAReview,
		/// <summary>
		/// Revision Required
		/// </summary>
		[Description("Revision Required")]
		RevisionRequired,
		/// <summary>
		/// Ready for Agency
		/// </summary>
		[Description("Ready for Agency")]
		ReadyForAgency,
		/// <summary>
		/// Exported for Agency
		/// </summary>
		[Description("Exported for Agency")]
		SubmittedToAgency,
		/// <summary>
		/// Agency Review
		/// </summary>
		[Description("Agency - Revision Requested")]
		AgencyRevisionRequested,
		/// <summary>
		/// Update Required
		/// </summary>
		[Description("Update Required")]
		UpdateRequired,
		/// <summary>
		/// Cancelled
		/// </summary>
		[Description("Cancelled")]
		Cancelled,
		/// <summary>
		/// Acknowledge Receipt
		/// </summary>
		[Description("Agency Receipt Acknowledged")]
		AcceptedByAgency,

		#endregion

		#region PR1 Only Statuses

		/// <summary>
		/// UpdatedEntry
		/// </summary>
		[Description("Updated")]
		Updated

		#endregion
	}

	/// <summary>
	/// Submission Status.
	/// </summary>
	[Serializable]
	public enum PR3SubmissionStatus
	{
		/// <summary>
		/// Draft
		/// </summary>
		[Description("Draft")]
		Draft,
		/// <summary>
		/// Revision Required
		/// </summary>
		[Description("Revision Required")]
		RevisionRequired,
		/// <summary>
		/// Ready for Agency
		/// </summary>
		[Description("Ready for Agency")]
		ReadyForAgency,
		/// <summary>
		/// Exported for Agency
		/// </summary>
		[Description("Exported for Agency")]
		SubmittedToAgency,
		/// <summary>
		/// Agency Review
		/// </summary>
		[Description("Agency - Revision Requested")]
		AgencyRevisionRequested,
		/// <summary>
		/// Acknowledge Receipt
		/// </summary>
		[Description("Agency Receipt Acknowledged")]
		AcceptedByAgency
	}

	/// <summary>
	/// Entry Type
	/// </summary>
	[Serializable]
	public enum PR3EntryType
	{
		/// <summary>
		/// New information.
		/// </summary>
		[Description("New information")]
		NewInformation,
		/// <summary>
		/// Update to previously reported intormation
		/// </summary>
		[Description("Update")]
		Update,
		/// <summary>
		/// Confirmation that no change should be made to previously reported information.
		/// </summary>
		[Description("No change")]
		NoChange
	}

	/// <summary>
	/// Reference Type within an Entry.
	/// </summary>
	[Serializable]
	public enum PR3ReferenceType
	{
		/// <summary>
		/// A reference that is descriptive and doesn't affect the status of the item it refers to.
		/// </summary>
		[Description("Related")]
		Related,
		/// <summary>
		/// A reference that indicates that the item to which it refers should update its status to 'Updated'.
		/// </summary>
		[Description("Update")]
		Update,
		/// <summary>
		/// A correction reference.
		/// </summary>
		[Description("Correction")]
		Correction

	}

	/// <summary>
	/// Latitude type.
	/// </summary>
	[Serializable]
	public enum LatitudeType
	{
		/// <summary>
		/// North
		/// </summary>
		N,
		/// <summary>
		/// South
		/// </summary>
		S
	}

	/// <summary>
	/// Longitude type.
	/// </summary>
	[Serializable]
	public enum LongitudeType
	{
		/// <summary>
		/// East.
		/// </summary>
		E,
		/// <summary>
		/// West
		/// </summary>
		W
	}
}
