/*
 * Holds one key/value pair of legacy data and a flag recording whether it was visited.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public class LegacyDataItemTracked
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public bool Visited { get; set; }
    }
}
