/*
 * Plain data holder pairing an integer ID with display text.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    public class ReportEnumLookup
    {
        public int ID { get; set; }
        public string DisplayText { get; set; }


    }
}
