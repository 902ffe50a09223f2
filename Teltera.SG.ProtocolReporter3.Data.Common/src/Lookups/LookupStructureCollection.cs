using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Lookups
{
    /// <summary>
    /// The registered lookup structures, keyed by ID
    /// </summary>
    public class LookupStructureCollection : KeyedCollection<string, LookupStructure>
    {
        protected override string GetKeyForItem(LookupStructure item)
        {
            return item.ID;
        }
    }
}
