/*
 * Plain title and summary pair with no behaviour of its own.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Help
{
	public class HelpSummaryItem
	{
		public string Title { get; set; }
		public string Summary { get; set; }
	}
}
