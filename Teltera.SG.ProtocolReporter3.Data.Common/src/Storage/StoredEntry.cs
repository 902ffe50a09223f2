using System;
using System.ComponentModel;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
	[SQLite.Table("Entries")]
	public class StoredEntry : HashedStoredBase<PR3Entry>
	{
		/// <summary>
		/// Used to speed up header-only data loads. This variable caches the object which is used bi-directionally
		/// with the data columns in this object
		/// </summary>
		private PR3EntryHeader _entry = null;

		/// <summary>
		/// ObjectTitle is intentionally being stored in the serialized object (PR3Property entry). In addition, to search against it,
		/// we want to index it. So it is here also
		/// </summary>
		public string ObjectTitle { get; set; }

		/// <summary>
		/// We should know what the APArticle and DataTemplateCodes are, and so there're some useful values to have in columns. The serialized object still
		/// has these values as well. The role of these columns is just to search against (basically to retrieve certain types of entries, or certain
		/// articles)
		/// </summary>
		[SQLite.MaxLength(255), SQLite.Indexed]
		public string APArticle { get; set; }

		[SQLite.MaxLength(255), SQLite.Indexed]
		public string DataTemplateCode { get; set; }

		/// <summary>
		/// Another searchable field, but very useful for ordering entries
		/// </summary>
		public DateTime? Created { get; set; }


		/// <summary>
		/// Also saved in the header to not have to deserialize the submissions just for this little info
		/// </summary>
		public string ContributorName { get; set; }

		/// <summary>
		/// A LOT of our Object titles depend on LocalID, so store the value also in a columns to speed up getting lists of LocalIDs
		/// </summary>
		public string LocalID { get; set; }

		/// <summary>
		/// Viewing/searching by default Information and carry-forwarded information becomes a rather common thing either by the system
		/// or by the user. So dedicating a column to this type of searching minimizes the complexity needed when deserializing entries
		/// </summary>
		public string State { get; set; }
		public string StateCode { get; set; }

		//For completeness sake: this could be the same as StateCode, but this is specifically for information circular querying
		public string INFCIRC { get; set; }

		[SQLite.Indexed]
		public PR3EntryStatus Status { get; set; }

		[SQLite.Indexed]
		public PR3EntryType EntryType { get; set; }

		[SQLite.Indexed]
		public string SubmissionID { get; set; }

		public string SubmissionTitle { get; set; }

		public string DeclarationID { get; set; }

		[SQLite.Indexed]
		public int? DeclarationNumber { get; set; }

		[SQLite.Indexed]
		public int? EntryNumber { get; set; }

		public DateTime? ReportingPeriodStart { get; set; }

		public DateTime? ReportingPeriodEnd { get; set; }

		public bool FinalReport { get; set; }

		[SQLite.Indexed]
		public string PreviousEntryID { get; set; }

		public bool LegacyImport { get; set; }

		public StoredEntry() { }

		public StoredEntry(PR3Entry entry, StoredSubmission submission = null, int? declarationNumber = null, string declarationID = null, int? entryNumber = null)
		{
			this.ObjectTitle = entry.ObjectTitle;

			this.LocalID = entry.LocalID;

			this.APArticle = entry.APArticle;

			this.DataTemplateCode = entry.DataTemplateCode;

			this.LastModified = DateTime.Now;

			if (!entry.Created.HasValue)
			{
				entry.Created = this.LastModified;
			}

			this.Created = entry.Created;

			this.Status = entry.Status;

			this.EntryType = entry.EntryType;

			this.State = entry.State;

			this.StateCode = entry.StateCode;

			this.INFCIRC = entry.INFCIRC;

			this.ReportingPeriodStart = entry.ReportingPeriodStart;

			this.ReportingPeriodEnd = entry.ReportingPeriodEnd;

			this.ContributorName = entry.Contributor != null ? entry.Contributor.Organization : string.Empty;

			this.FinalReport = entry.FinalReport;

			this.PreviousEntryID = entry.PreviousEntryID;

			this.LegacyImport = entry.LegacyImport;

			if (submission != null)
			{
				this.SubmissionID = submission.InternalID;

				this.SubmissionTitle = submission.ObjectTitle.Trim();

				//If a declaration number, entry number, and ID were all provided, use those without checking
				if (declarationNumber.HasValue && entryNumber.HasValue && declarationID != null)
				{
					this.DeclarationNumber = declarationNumber;
					this.EntryNumber = entryNumber;
					this.DeclarationID = declarationID;
				}
				//Otherwise, look for an existing entry referring to this one from the submission
				else
				{
					var pointer = submission.EntryPointers.Where(ep => ep.EntryID == entry.InternalID).FirstOrDefault();

					if (pointer != null)
					{
						this.DeclarationNumber = pointer?.DeclarationNumber;

						this.DeclarationID = pointer?.DeclarationID;

						this.EntryNumber = pointer?.EntryNumber;
					}
				}
			}

			entry.StampVersion();
			this.Serialize(entry);
		}

		public PR3Entry ToEntry()
		{
			var e = this.Deserialize<PR3Entry>();

			if (e != null)
			{
				e.SubmissionTitle = this.SubmissionTitle;

				e.SubmissionID = this.SubmissionID;

				e.DeclarationNumber = this.DeclarationNumber;

				e.EntryNumber = this.EntryNumber;

				e.LegacyImport = this.LegacyImport;
			}

			return e;
		}

		public PR3EntryHeader ToEntryHeader()
		{
			if (_entry == null)
			{
				_entry = new PR3EntryHeader();

				_entry.InternalID = this.InternalID;

				_entry.LocalID = this.LocalID;

				_entry.ObjectTitle = this.ObjectTitle;

				_entry.APArticle = this.APArticle;

				_entry.DataTemplateCode = this.DataTemplateCode;

				_entry.Status = this.Status;

				_entry.EntryType = this.EntryType;

				_entry.State = this.State;

				_entry.StateCode = this.StateCode;

				_entry.INFCIRC = this.INFCIRC;

				_entry.LastModified = this.LastModified;

				_entry.Created = this.Created;

				_entry.SubmissionID = this.SubmissionID;

				_entry.SubmissionTitle = this.SubmissionTitle;

				_entry.DeclarationNumber = this.DeclarationNumber;

				_entry.DeclarationID = this.DeclarationID;

				_entry.EntryNumber = this.EntryNumber;

				_entry.ReportingPeriodStart = this.ReportingPeriodStart;

				_entry.ReportingPeriodEnd = this.ReportingPeriodEnd;

				_entry.FinalReport = this.FinalReport;

				_entry.PreviousEntryID = this.PreviousEntryID;

				_entry.LegacyImport = this.LegacyImport;

				_entry.Contributor = new PR3Contributor() { Organization = this.ContributorName };
			}

			return _entry;
		}

		[JsonIgnore]
		private DateTime? previousLastModified = null;

		public override void PreSerialize()
		{
			if (DataObject != null)
			{
				//Set the LastModified of the serialized object to be insync with the one in the column, so that when serialized
				//both values will be in sync, and when deserialized to a header both values will be in sync again
				previousLastModified = DataObject.LastModified;
				DataObject.LastModified = LastModified;
			}
		}

		public override void PostSerialize()
		{
			if(DataObject != null)
			{
				//Serialization should not change the state of any object, so set this value back when we're done serializing
				DataObject.LastModified = previousLastModified;
				previousLastModified = null;
			}
		}

		public override void WasSaved()
		{
			if (DataObject != null)
			{
				//After saving, we need to knwo what date the file was saved in the database, so set this value back after
				//saving is complete
				DataObject.LastModified = LastModified;
			}
		}
	}
}
