/*
 * Holds agency, state and contributor strings as public fields.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
    public class DefaultLookupJson
    {
        public string Agency;
        public string State;
        public string Contributor;
    }
}
