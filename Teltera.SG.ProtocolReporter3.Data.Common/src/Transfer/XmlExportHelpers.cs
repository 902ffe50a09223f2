/*
 * Type tests and small XML utilities used when mapping objects to and from XML. The tests classify
 * a reflected type as an entry, declaration, collection, nullable, enum or simple value by
 * checking it against cached Type objects with IsAssignableFrom. Several are extension methods, so
 * the importer can call them on a property's type. The remaining helpers serialize an XmlSchema to
 * text and read a value given either as an attribute or as a child element.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    public static class XmlExportHelpers
    {
        public const string XML_VERSION = "1.0";
        public const string XML_ENCODING = "UTF-8";
        public const string XML_STANDALONE = "yes";

        /// <summary>
        /// Name of the subelements for "collections" of simple values
        /// </summary>
        public const string STRING_COLLECTION_ELEMENT = "Value";

        private static readonly Type entryType = typeof(PR3Entry);
        private static readonly Type declarationType = typeof(PR3Declaration);
        private static readonly Type enumerableType = typeof(System.Collections.IEnumerable);
        private static readonly Type enumType = typeof(Enum);
        private static readonly System.Type nullableType = typeof(Nullable<>);
        private static readonly Type stringType = typeof(string);
        private static readonly Type dateTimeType = typeof(DateTime?);
        private static readonly Type decimalType = typeof(decimal?);


        #region Type Tests
        /// <summary>
        /// Also true for any subclass of PR3Entry.
        /// </summary>
        public static bool IsEntry(Type t)
        {
            return entryType.IsAssignableFrom(t);
        }
        public static bool IsDeclaration(Type t)
        {
            return declarationType.IsAssignableFrom(t);
        }

        /// <summary>
        /// Null, blank strings and collections with no items count as empty; any other value,
        /// including 0 or false, does not.
        /// </summary>
        public static bool IsEmptyValue(object obj)
        {
            if (obj == null)
            {
                return true;
            }
            // Strings are tested before IEnumerable because a string enumerates its characters, so
            // "  " would otherwise count as non-empty.
            if (obj is string)
            {
                return String.IsNullOrWhiteSpace(obj as string);
            }
            if (obj is System.Collections.IEnumerable)
            {
                var objEnumerable = obj as System.Collections.IEnumerable;
                if (objEnumerable != null)
                {
                    foreach (object o in objEnumerable)
                    {
                        // The loop stops at the first item, so only one element of the collection
                        // is ever enumerated.
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any IEnumerable qualifies, including string and arrays.
        /// </summary>
        public static bool IsCollectionType(this Type t)
        {
            return enumerableType.IsAssignableFrom(t);
        }

        /// <summary>
        /// Only the first generic argument is checked, and the element type may be a subclass, e.g.
        /// List&lt;T&gt; for a T derived from PR3Entry matches PR3Entry. Non-generic collections
        /// return false.
        /// </summary>
        public static bool IsCollectionOf(this Type tContainer, Type tValue)
        {
            if (IsCollectionType(tContainer))
            {
                Type[] containerArgs = tContainer.GetGenericArguments();
                if (containerArgs.Length < 1)
                {
                    return false;
                }
                return tValue.IsAssignableFrom(containerArgs[0]);
            }
            return false;
        }

        /// <summary>
        /// Same check as IsCollectionOf, but the first generic argument must pass IsXmlSimpleType,
        /// e.g. List&lt;int&gt; and List&lt;string&gt; qualify.
        /// </summary>
        public static bool IsCollectionOfXmlSimpleType(this Type tContainer)
        {
            if (IsCollectionType(tContainer))
            {
                Type[] containerArgs = tContainer.GetGenericArguments();
                if (containerArgs.Length < 1)
                {
                    return false;
                }
                return containerArgs[0].IsXmlSimpleType();
            }
            return false;
        }

        public static bool IsEnumType(this Type t)
        {
            // Nullable enums are unwrapped so that int-backed enum? also counts as an enum type.
            if (t.IsNullableType())
            {
                Type argType = t.GetGenericArguments()[0];
                return enumType.IsAssignableFrom(argType);
            }
            return enumType.IsAssignableFrom(t);
        }

        public static bool IsNullableType(this Type t)
        {
            // Compares the generic definition with Nullable<>, so int? is true while int and
            // List<int> are false.
            return t.IsGenericType && nullableType.IsAssignableFrom(t.GetGenericTypeDefinition());
        }

        public static bool IsXmlSimpleType(this Type t)
        {
            // Counts primitives (int, bool, double, char and so on), strings, nullable primitives,
            // and DateTime and decimal. IsAssignableFrom on DateTime? and decimal? also accepts
            // the plain DateTime and decimal types, which are not primitive.
            bool isSimpleNullableType = (t.IsNullableType() && t.GetGenericArguments()[0].IsPrimitive);

            return t.IsPrimitive || stringType.IsAssignableFrom(t) || dateTimeType.IsAssignableFrom(t) || decimalType.IsAssignableFrom(t) || isSimpleNullableType;
        }

        public static bool IsNullableEnum(this Type t)
        {
            // Despite the name, a plain non-nullable enum also returns true.
            if (t.IsEnum)
            {
                return true;
            }
            return (t.IsNullableType() && t.GetGenericArguments()[0].IsEnum);
        }

        public static bool IsEnumerable(this Type t)
        {
            return enumerableType.IsAssignableFrom(t);
        }
        #endregion

        #region XSD
        /// <summary>
        /// Writes the schema into memory with the xs prefix bound to the XML Schema namespace, then
        /// decodes the bytes as UTF-8 text.
        /// </summary>
        public static string ToXSDString(this System.Xml.Schema.XmlSchema schema)
        {
            var ns = new System.Xml.XmlNamespaceManager(new System.Xml.NameTable());
            ns.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
            using (MemoryStream memStream = new MemoryStream())
            {
                schema.Write(memStream, ns);
                memStream.Seek(0, SeekOrigin.Begin);
                return Encoding.UTF8.GetString(memStream.ToArray());
            }
        }
        #endregion

        #region XmlExportHelpers
        /// <summary>
        /// An attribute takes precedence over a child element of the same name. The child's Value
        /// includes all its descendant text, and null is returned when neither exists.
        /// </summary>
        public static string GetAttributeOrElementValueIfExists(this XElement element, string attribute)
        {
            XAttribute attrib = element.Attribute(attribute);
            if (attrib != null)
            {
                return attrib.Value;
            }

            XElement child = element.Element(attribute);
            if (child != null)
            {
                return child.Value;
            }

            return null;
        }
        #endregion
    }
}
