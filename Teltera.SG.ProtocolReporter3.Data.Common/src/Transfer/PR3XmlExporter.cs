/*
 * Serializes an entry, declaration or submission into an XDocument by reflection. Export picks the
 * root element name from the kind of object and hands the object to ToXml. ToXml walks the public
 * properties and keeps those with PR3ExportableField, dropping Internal ones at the Declarable
 * level. It writes each kept property as an attribute, a text or CDATA element, a list of string
 * items or a nested element. Nested objects and items of structured collections recurse through
 * ToElementList back into ToXml, so every class reached must carry PR3ExportableClass.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    /// <summary>
    /// Writes an Entry, Declaration or Submission to XML in the layout read by <see cref="PR3XmlImporter"/>.
    /// </summary>
    public class PR3XmlExporter
    {
        /// <summary>
        /// Set once in the constructor; only Declarable changes the output, by leaving out fields
        /// whose attribute is marked Internal.
        /// </summary>
        private ExportLevel _exportLevel;

        public PR3XmlExporter(ExportLevel exportLevel)
        {
            _exportLevel = exportLevel;
        }

        /// <summary>
        /// Creates an XML document from an Entry, Declaration or Submission
        /// </summary>
        /// <param name="entryOrSubmission"></param>
        /// <returns></returns>
        public XDocument Export(object entryOrSubmission)
        {
            // GetType on a null argument throws NullReferenceException, so the caller must pass an
            // object.
            Type objType = entryOrSubmission.GetType();
            string rootName;
            // The checks run in this order and the first match sets the root name; any other type
            // ends in the ArgumentException below.
            if (XmlExportHelpers.IsEntry(objType))
            {
                rootName = PR3XmlImporter.ELEMENT_ENTRY;
            }
            else if (XmlExportHelpers.IsDeclaration(objType))
            {
                rootName = PR3XmlImporter.ELEMENT_DECLARATION;
            }
            else if (entryOrSubmission is PR3Submission)
            {
                rootName = PR3XmlImporter.ELEMENT_SUBMISSION;
            }
            else
            {
                throw new ArgumentException(string.Format("Could not export type {0}. Only entries, declarations and submissions can be exported.", objType.FullName));
            }

            // The root name is passed explicitly, so the class's DefaultElementName is not used
            // for the root element.
            return new XDocument(
                new XDeclaration(XmlExportHelpers.XML_VERSION, XmlExportHelpers.XML_ENCODING, XmlExportHelpers.XML_STANDALONE),
                ToXml(rootName, entryOrSubmission));
        }

        private XElement ToXml(string elementName, object obj)
        {
            Type objType = obj.GetType();
            // This check covers the root and every nested object; an unmarked class anywhere in
            // the tree aborts the whole export.
            PR3ExportableClassAttribute classAttr = AttributeCache.GetAttribute<PR3ExportableClassAttribute>(objType);
            if (classAttr == null)
                throw new InvalidOperationException(string.Format("Could not export type {0} to element {1}. The class is not marked PR3ExportableClass.", objType.FullName, elementName));

            // A null or blank name, as passed for items of structured collections, falls back to
            // the class's own DefaultElementName.
            if (string.IsNullOrWhiteSpace(elementName))
                elementName = classAttr.DefaultElementName;

            XElement element = new XElement(elementName);
            foreach (PropertyInfo property in objType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
            {
                PR3ExportableFieldAttribute fieldAttr = AttributeCache.GetAttribute<PR3ExportableFieldAttribute>(property);
                if (fieldAttr == null)
                    continue;

                // Any level other than Declarable writes Internal fields too.
                if (_exportLevel == ExportLevel.Declarable && fieldAttr.ExportLevel == ExportLevel.Internal)
                    continue;

                // Without an explicit name the property name is used, so a property named Code
                // becomes the attribute or element Code.
                if (string.IsNullOrWhiteSpace(fieldAttr.ElementName))
                    fieldAttr.ElementName = property.Name;

                object fieldValue = property.GetValue(obj, null);

                switch (fieldAttr.Structure)
                {
                    case XmlExportStructure.Attribute:
                        // A null value produces no attribute at all rather than an empty one; the
                        // element cases below skip nulls the same way.
                        if (fieldValue != null)
                            element.Add(new XAttribute(fieldAttr.ElementName, FormatValue(fieldValue)));
                        break;

                    case XmlExportStructure.ElementCData:
                        if (fieldValue != null)
                            element.Add(new XElement(fieldAttr.ElementName, new XCData(FormatValue(fieldValue))));
                        break;

                    case XmlExportStructure.SingleValueElement:
                        if (fieldValue != null)
                            element.Add(new XElement(fieldAttr.ElementName, FormatValue(fieldValue)));
                        break;

                    case XmlExportStructure.ElementCDataCollection:
                    case XmlExportStructure.SingleValueElementCollection:
                        // The flag chooses CDATA for each item; the null check matters because
                        // ToValueList enumerates the collection without one.
                        if (fieldValue != null)
                            element.Add(ToValueList(fieldAttr.ElementName, (IEnumerable)fieldValue, fieldAttr.Structure == XmlExportStructure.ElementCDataCollection));
                        break;

                    case XmlExportStructure.StructuredElement:
                        // Declarations of a submission, entries of a declaration: each child is named after its own class.
                        // The importer reads these containers unconditionally, so they are written even when empty.
                        if (property.PropertyType.IsCollectionOf(typeof(PR3Declaration)) || property.PropertyType.IsCollectionOf(typeof(PR3Entry)))
                        {
                            element.Add(ToElementList(fieldAttr.ElementName, fieldValue as IEnumerable, null));
                        }
                        // Collection of something else: children are named after the collection's item class
                        else if (property.PropertyType.IsCollectionType())
                        {
                            if (fieldValue != null)
                            {
                                // The item class comes from the first generic argument; without a
                                // class attribute, childName is null and each child is named after
                                // its own class.
                                PR3ExportableClassAttribute innerAttr = AttributeCache.GetAttribute<PR3ExportableClassAttribute>(property.PropertyType.GetGenericArguments()[0]);
                                element.Add(ToElementList(fieldAttr.ElementName, (IEnumerable)fieldValue, innerAttr != null ? innerAttr.DefaultElementName : null));
                            }
                        }
                        // Complex class member
                        else if (fieldValue != null)
                        {
                            element.Add(ToXml(fieldAttr.ElementName, fieldValue));
                        }
                        break;

                    case XmlExportStructure.PreviousEntryContainer:
                        // The container element is itself the previous entry
                        if (fieldValue != null)
                            element.Add(ToXml(fieldAttr.ElementName, fieldValue));
                        break;
                }
            }
            return element;
        }

        private XElement ToElementList(string elementName, IEnumerable children, string childName)
        {
            XElement container = new XElement(elementName);
            // A null collection still yields the empty container element.
            if (children != null)
            {
                foreach (object child in children)
                {
                    // Null items are skipped, so the container can hold fewer children than the
                    // collection has items.
                    if (child != null)
                        container.Add(ToXml(childName, child));
                }
            }
            return container;
        }

        private XElement ToValueList(string elementName, IEnumerable values, bool asCData)
        {
            XElement container = new XElement(elementName);
            foreach (object value in values)
            {
                if (value != null)
                    container.Add(new XElement(XmlExportHelpers.STRING_COLLECTION_ELEMENT, asCData ? (object)new XCData(FormatValue(value)) : FormatValue(value)));
            }
            return container;
        }

        /// <summary>
        /// Formats a simple value as the importer parses it: enums by name, dates round-trip ("o"),
        /// byte arrays as base64 and numbers in the invariant culture.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string FormatValue(object value)
        {
            if (value is byte[])
                return Convert.ToBase64String((byte[])value);
            // The round-trip format keeps the DateTimeKind: Utc values end in Z and Local values
            // carry their offset.
            if (value is DateTime)
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            // XmlConvert writes lowercase true and false, where bool.ToString would give True and
            // False.
            if (value is bool)
                return XmlConvert.ToString((bool)value);
            // Other values use the invariant culture, so 1.5 is always written as 1.5 and never as
            // 1,5.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
