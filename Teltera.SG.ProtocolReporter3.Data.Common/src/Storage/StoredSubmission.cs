using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
	[SQLite.Table("Submissions")]
	public class StoredSubmission : StoredBase
	{
		/// <summary>
		/// Used to speed up header-only data loads. This variable caches the object which is used bi-directionally
		/// with the data columns in this object
		/// </summary>
		private PR3SubmissionHeader _submissionHeader = null;

		[SQLite.MaxLength(255)]
		public string APArticle { get; set; }

		[SQLite.MaxLength(255), SQLite.Indexed]
		public string DataTemplateCode { get; set; }

		public string ExistingDeclarationArticles { get; set; }

		public PR3SubmissionStatus Status { get; set; }

		public string ObjectTitle { get; set; }

		public DateTime? LastModified { get; set; }


		public DateTime? Created { get; set; }

		public DateTime? SubmissionDate { get; set; }

		[SQLite.Indexed]
		public int DeclarationCount { get; set; }

		[SQLite.Indexed]
		public string State { get; set; }
		[SQLite.Indexed]
		public string StateCode { get; set; }

		[SQLite.Indexed]
		public int InitialDeclarationNumber { get; set; }

		[SQLite.Ignore]
		public int EntryCount { get; set; }

		[SQLite.Ignore]
		public StoredEntryPointer[] EntryPointers { get; set; }

		public StoredSubmission() { }

		public StoredSubmission(PR3Submission submission)
		{
			APArticle = submission.APArticle;

			Status = submission.Status;

			DataTemplateCode = submission.DataTemplateCode;

			ObjectTitle = submission.ObjectTitle;

			LastModified = submission.LastModified = DateTime.Now;

			ExistingDeclarationArticles = submission.Declarations != null ? string.Join(", ", submission.Declarations.Select(d => d.APArticle).Distinct().ToArray()) : string.Empty;

			if (!submission.Created.HasValue)
			{
				submission.Created = LastModified;
			}

			Created = submission.Created;

			SubmissionDate = submission.SubmissionDate;

			State = submission.State;

			StateCode = submission.StateCode;

			InitialDeclarationNumber = submission.InitialDeclarationNumber ?? 1;

			DeclarationCount = submission.Declarations != null ? submission.Declarations.Count : 0;

			EntryCount = submission.Declarations != null ? submission.Declarations.SelectMany(d => d.Entries).Count() : 0;

			//Get the entry pointers that will be serialized and used when reading from the database
			var eps = new List<StoredEntryPointer>();
				
			if (submission.Declarations != null)
			foreach (var declaration in submission.Declarations)
			{
				//Set this variable to force the entries NOT to serialize their declarations. We are already going to save pointers telling us where the entries
				//belong, so by not writing the declaration's entries by groups, we make it flexible for opening certain submissions and not others.
				//This process will be reversed when reading from the database, meaning the declaration will get the reference to the entries, but the entries
				//themselves won't have to know about the declaration. This way it won't create a huge array of copies of the entries in the database.
				declaration.beingSavedToDatabase = true;

				foreach (var entry in declaration.Entries)
				{
					//DeclarationID is not used, since the declaration object has already been serialized with its ID. DeclarationNumber/EntryNumber
					//are used though, since within the database, the entries are detached from the submission in most cases
					eps.Add(new StoredEntryPointer(declaration.InternalID, declaration.DeclarationNumber, entry.InternalID, entry.EntryNumber));
				}
			}

			this.EntryPointers = eps.ToArray();

			submission.StampVersion();

			this.Serialize(submission);

			//Clear this back out, since this was specific to the serialization
			if (submission.Declarations != null)
			foreach (var declaration in submission.Declarations)
			{
				declaration.beingSavedToDatabase = false;
			}
		}

		public PR3Submission ToSubmission(DataRepository repo)
		{
			//Sometimes a portion of the entries may actually have been deleted from the database, so we need
			//to pull the actual entries from the entry pointers in the repository that we have. The pointers
			//have the updated information for what declaration and what entry number each entry is at.
			using (var reader = new EntryReader(repo))
			{
				var sub = this.Deserialize<PR3Submission>();

				sub.DeclarationCount = this.DeclarationCount;

				sub.EntryCount = this.EntryCount;

				if (this.EntryPointers != null)
				{
					//Detach and recreate the entries, so that they can be properly associated with each declaration again
					var entries = reader.GetEntryById(this.EntryPointers.Select(ep => ep.EntryID).ToArray()).ToDictionary(entry => entry.InternalID, entry => entry);

					foreach (var ep in this.EntryPointers)
					{
						if (entries.ContainsKey(ep.EntryID))
						{
							var entry = entries[ep.EntryID];

							entry.EntryNumber = ep.EntryNumber;

							entry.DeclarationNumber = ep.DeclarationNumber;

							entry.SubmissionID = this.InternalID;
						}
					}

					var entryGroups = new Dictionary<string, List<PR3Entry>>();

					if (this.EntryPointers != null)
					{
						foreach (var ep in this.EntryPointers)
						{
							if (!entries.ContainsKey(ep.EntryID))
							{
								continue;
							}

							if (!entryGroups.ContainsKey(ep.DeclarationID))
							{
								entryGroups.Add(ep.DeclarationID, new List<PR3Entry>());
							}

							entryGroups[ep.DeclarationID].Add(entries[ep.EntryID]);
						}
					}

					if(sub != null && sub.Declarations != null)
					{
						foreach (var declaration in sub.Declarations)
						{
							//Set the entries in each declaration to the group of entries with the corresponding ID. If no ID is there, replace with the empty group
							//to avowid a NullReferenceException if the group did not exist
							declaration.Entries = (entryGroups.ContainsKey(declaration.InternalID) ? new System.Collections.ObjectModel.ObservableCollection<PR3Entry>(entryGroups[declaration.InternalID]) : new System.Collections.ObjectModel.ObservableCollection<PR3Entry>());
						}

						sub.DeclarationCount = sub.Declarations.Count;

						sub.EntryCount = sub.Declarations.SelectMany(d => d.Entries).Count();
					}
				}

				return sub;
			}
		}

		public PR3SubmissionHeader ToSubmissionHeader()
		{
			if (_submissionHeader == null)
			{
				var header = new PR3SubmissionHeader();

				header.InternalID = this.InternalID;

				header.APArticle = this.APArticle;

				header.Status = this.Status;

				header.DataTemplateCode = this.DataTemplateCode;

				header.ObjectTitle = this.ObjectTitle;

				header.LastModified = this.LastModified;

				header.Created = this.Created;

				header.State = this.State;

				header.StateCode = this.StateCode;

				header.InitialDeclarationNumber = this.InitialDeclarationNumber;

				header.SubmissionDate = this.SubmissionDate;

				//DeclarationData has only a minor impact on performance so can be put in the header for ObjectTitle formatting

				header.DeclarationCount = this.DeclarationCount;

				header.EntryCount = this.EntryCount;

				//Still all the DeclarationData has to be deserialized so all the declaration article numbers are known, because there's no separate column for it
				//to save space overall, and anticipate that it's rarely used
				this.LoadDeclarationsDataTo(header);

				_submissionHeader = header;
			}

			return _submissionHeader;
		}

		private void LoadDeclarationsDataTo(PR3SubmissionHeader header)
		{
			var sub = this.Deserialize<PR3Submission>();

			var declNosText = new StringBuilder();

			if (sub.Declarations != null)
			foreach(var declaration in sub.Declarations.OrderBy(d => d.DeclarationNumber))
			{
				header.SetDeclaration(declaration);

				declNosText.Append(declaration.DeclarationNumber);

				declNosText.Append(", ");
			}

			if(declNosText.Length > 0)
			{
				declNosText.Remove(declNosText.Length - 2, 2);
			}

			header.SetDeclarationNumbersText(declNosText.ToString());
		}
	}
}
