/*
 * Extension that copies every entry of one dictionary into another.
 */
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    public static class DictionaryEx
    {
        public static void Merge<TKey, TValue>(this Dictionary<TKey, TValue> target, Dictionary<TKey, TValue> newValues)
        {
            if (newValues == null) return;

            foreach (var item in newValues)
            {
                // On a duplicate key the value from newValues overwrites the target's; a null
                // newValues is ignored.
                target[item.Key] = item.Value;
            }
        }
    }
}
