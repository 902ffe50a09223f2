/*
 * Plain holder for one update-query result: an entry header, its result type and two flags.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Storage
{
	public class UpdateQueryResult
	{
		public bool LatestVersion { get; set; }
		public bool ParentOfSelected { get; set; }
		public PR3EntryHeader EntryHeader { get; set; }
		public UpdateQueryResultType ResultType { get; set; }
	}
}
