/*
 * Holds process-wide values in one static dictionary keyed by string; GetValue returns default(T)
 * when the key is missing or the stored value cannot be cast to T.
 */
using System.Collections.Generic;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Managers
{
    public class SessionDataManager
    {
        static Dictionary<string, object> values = new Dictionary<string,object>();

        public static void SetValue<T>(string key, T value)
        {
            values[key] = value;
        }

        public static T GetValue<T>(string key)
        {
            try
            {
                return (T)values[key];
            }
            catch
            {               
                return default(T);
            }
        }
    }
}
