/*
 * Creates a blank item for a collection by reading its element type from the collection's runtime
 * generic arguments, and joins strings with commas. InstantiateItem relies on
 * TryGetGenericArgument and returns null whenever no type is found or no item can be built.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Common.Extensions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Windows;
    using Teltera.SG.ProtocolReporter3.Data.Common.Logging;

    public static class IEnumerableEx
    {
        
        /// <summary>
        /// Reads the runtime type, so a List&lt;Person&gt; passed as IEnumerable gives Person. For
        /// several arguments, as in Dictionary&lt;K,V&gt;, it gives the first (K). Arrays,
        /// non-generic collections and non-generic subclasses of a generic list give false.
        /// </summary>
        public static bool TryGetGenericArgument(this IEnumerable list, out Type itemType)
        {
            itemType = null;
            if (list == null)
            {
                return false;
            }

            Type listType = list.GetType();
            if (listType.IsGenericType)
            {
                Type[] arguments = listType.GetGenericArguments();
                if (arguments != null && arguments.Length > 0)
                {
                    itemType = arguments[0];
                    return true;
                }
            }
            return false;
        }
        public static object InstantiateItem(this IEnumerable list)
        {
            Type itemType = null;
            if (!list.TryGetGenericArgument(out itemType))
            {
                return null;
            }

            // DateTime and string get values here; string has no parameterless constructor to
            // call, and a DateTime item starts at the current time.
            if (typeof(DateTime).IsAssignableFrom(itemType))
            {
                return DateTime.Now;
            }
            if (typeof(string).IsAssignableFrom(itemType))
            {
                return string.Empty;
            }

            // Only a public parameterless constructor is found; each failure while invoking it is
            // logged and falls through to null.
            ConstructorInfo ci = itemType.GetConstructor(new Type[] { });
            if (ci != null)
            {
                try
                {
                    return ci.Invoke(new object[]{});
                }
                catch (MemberAccessException mae)
                {
                    LoggingWrapper.Error(string.Format("Failed invoking constructor for type {0}",itemType.FullName),mae);
                }
                catch (NotSupportedException nse)
                {
                    LoggingWrapper.Error(string.Format("Failed invoking constructor for type {0}", itemType.FullName), nse);
                }
                catch (ArgumentException ae)
                {
                    LoggingWrapper.Error(string.Format("Failed invoking constructor for type {0}", itemType.FullName), ae);
                }
                catch (TargetInvocationException tre)
                {
                    LoggingWrapper.Error(string.Format("Failed invoking constructor for type {0}", itemType.FullName), tre);
                }
                catch (SecurityException se)
                {
                    LoggingWrapper.Error(string.Format("Failed invoking constructor for type {0}", itemType.FullName), se);
                }
                

            }

            return null;
        }

        public static string ToCommaSeparatedList(this IEnumerable<string> list)
        {
            // DefaultIfEmpty keeps Aggregate from throwing on an empty list: an empty list gives
            // "", and ["a","b","c"] gives "a, b, c".
            return list.DefaultIfEmpty(string.Empty).Aggregate((a, b) => a + ", " + b);
        }

    }

}
