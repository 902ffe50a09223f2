using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    /// <summary>
    /// This helper class allow to read efficiently the custom attibutes
    /// for properties and classes. It holds a cache to improve performance.
    /// </summary>
    public static class AttributeCache
    {
        public struct PropertyKey
        {
            public string ModuleName;
            public int MetadataToken;

            public PropertyKey(string moduleName, int metadataToken)
            {
                ModuleName = moduleName;
                MetadataToken = metadataToken;
            }
        }

        /// <summary>
        /// Static cache where all property custom attributes are saved.
        /// </summary>
        private static Dictionary<Type, Dictionary<PropertyKey, Attribute>> propertyCache =
            new Dictionary<Type, Dictionary<PropertyKey, Attribute>>();

        /// <summary>
        /// Static cache where all class custom attribues are saved.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, Attribute>> classCache =
            new Dictionary<Type, Dictionary<string, Attribute>>();

        /// <summary>
        /// Retrieve the first attribute value of a given type for a given property 
        /// if exists. If not exists, return null instead.
        /// </summary>
        /// <typeparam name="T">The type of attribute to get.</typeparam>
        /// <param name="property">The property where search for attriutes into.</param>
        /// <returns>First attribute of type T found or null if not exists.</returns>
        public static T GetAttribute<T>(PropertyInfo property) where T : Attribute
        {
            Type type = typeof(T);
            Attribute value = null;
            try
            {
                if (!propertyCache.ContainsKey(type))
                {
                    propertyCache[type] = new Dictionary<PropertyKey, Attribute>();
                }

                PropertyKey key = new PropertyKey(property.Module.Name, property.MetadataToken);
                if (!propertyCache[type].TryGetValue(key, out value))
                {
                    value = propertyCache[type][key] = property
                        .GetCustomAttributes(type, true).FirstOrDefault() as T;
                }

                return value as T;
            }
            catch (NullReferenceException)
            {
                return property.GetCustomAttributes(type, true).FirstOrDefault() as T;
            }
        }

        /// <summary>
        /// Retrieve the first attribute value of a given type for a given property 
        /// if exists. If not exists, return null instead.
        /// </summary>
        /// <typeparam name="T">The type of attribute to get.</typeparam>
        /// <param name="type">The type to find the attributes for.</param>
        /// <returns>First attribute of type T found or null if not exists.</returns>
        public static T GetAttribute<T>(Type type) where T : Attribute
        {
            Type attType = typeof(T);
            Attribute value = null;
            try
            {
                string key = type.AssemblyQualifiedName;
                if (!classCache.ContainsKey(attType))
                {
                    classCache[attType] = new Dictionary<string, Attribute>();
                }
                if (!classCache[attType].TryGetValue(key, out value))
                {
                    value = classCache[attType][key] = type.GetCustomAttributes(attType, true).OfType<T>().FirstOrDefault();
                }
                return value as T;
            }
            catch (NullReferenceException)
            {
                return type.GetCustomAttributes(attType, true).OfType<T>().FirstOrDefault();
            }
        }
    }
}
