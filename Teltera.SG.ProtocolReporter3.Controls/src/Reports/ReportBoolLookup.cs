/*
 * Plain data holder pairing a string ID with a boolean flag.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    public class ReportBoolLookup
    {
        public string ID { get; set; }
        public bool Flag { get; set; }
        
    }
}
