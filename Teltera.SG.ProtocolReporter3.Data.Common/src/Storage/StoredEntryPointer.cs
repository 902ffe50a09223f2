/*
 * Records one link from a submission to an entry: the declaration's ID and number plus the entry's
 * ID and number. The numbers are nullable and stored as given.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
	public class StoredEntryPointer
	{
		public string DeclarationID { get; set; }
		public int? DeclarationNumber { get; set; }

		public string EntryID { get; set; }
		public int? EntryNumber { get; set; }

		public StoredEntryPointer() { }

		public StoredEntryPointer(string declarationId, int? declarationNumber, string entryId, int? entryNumber)
		{
			this.DeclarationID = declarationId;
			this.DeclarationNumber = declarationNumber;
			this.EntryID = entryId;
			this.EntryNumber = entryNumber;
		}
	}
}
