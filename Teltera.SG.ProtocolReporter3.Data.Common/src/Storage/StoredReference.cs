using System;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
	[SQLite.Table("EntryReferences")]
	public class StoredReference : StoredBase
	{
		public PR3ReferenceType ReferenceType { get; set; }

		//Maximum of 255 chars each for the columns here (super unlikely to ever get above this amount)
		[SQLite.Indexed]
		public string FromInternalID { get; set; }

		[SQLite.Indexed]
		public string ToInternalID { get; set; }

		[SQLite.Indexed]
		public string ToStateName { get; set; }

		[SQLite.Indexed]
		public string ToStateCode { get; set; }

		[SQLite.Indexed]
		public int? ToDeclarationNumber { get; set; }

		[SQLite.Indexed]
		public int? ToEntryNumber { get; set; }

		public string Notes { get; set; }

		public StoredReference() { }

		public StoredReference(string fromInternalID, PR3Reference reference, EntryReader reader)
		{
			this.InternalID = Guid.NewGuid().ToString();

			this.FromInternalID = fromInternalID;

			this.ReferenceType = reference.ReferenceType;

			//Reference to an Entry
			if (!string.IsNullOrWhiteSpace(reference.InternalID))
			{
				this.ToInternalID = reference.InternalID;

				this.Notes = reference.Notes;

				//Look up an existing entry with this ID to store relevant info locally (just to avoid looking it up later)
				var entryHeader = reader.GetEntryHeaderById(new string[] { reference.InternalID }).FirstOrDefault();

				if (entryHeader != null)
				{
					this.ToStateName = entryHeader.State;

					this.ToStateCode = entryHeader.StateCode;

					this.ToDeclarationNumber = entryHeader.DeclarationNumber;

					this.ToEntryNumber = entryHeader.EntryNumber;
				}
			}
			//Reference to Another State
			else
			{
				this.ToStateName = reference.State;

				this.ToStateCode = reference.StateCode;

				this.ToDeclarationNumber = reference.Declaration;

				this.ToEntryNumber = reference.Entry;

				this.Notes = reference.Notes;
			}
		}
	}
}
