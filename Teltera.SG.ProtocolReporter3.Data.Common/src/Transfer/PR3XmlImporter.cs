/*
 * Builds entry, declaration and submission objects from XML. FromXml picks the kind from the root
 * element's local name, loads the data template plugin named by DataTemplateCode, asks that
 * plugin's object factory for the object matching APArticle, and then fills the object through
 * LoadStructuredElementData. That method walks the object's public properties by reflection; for
 * each one marked with PR3ExportableFieldAttribute it reads an attribute, a child element or a
 * collection, as the attribute's structure says, and recurses into nested declarations, entries
 * and complex members. ParseEnum and ParseSimpleValue turn text into typed values using the
 * invariant culture. Problems are not thrown to the caller; they are gathered as XmlImportMessage
 * objects in one list, which GetErrors returns after FromXml. The error list and the remembered
 * template code are instance fields shared across one call's whole recursion.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    /// <summary>
    /// Errors are reset only at the start of FromXml, so after each call GetErrors describes that
    /// call and all of the nested objects it imported.
    /// </summary>
    public class PR3XmlImporter
    {
        /// <summary>
        /// Source of the data template plugins, looked up by template code. It falls back to
        /// PluginManager.Current when the constructor is given null.
        /// </summary>
        private PluginManager _plugins;
        /// <summary>
        /// Set by each of the three *FromXml methods once the plugin has loaded. Nested
        /// declarations, entries and previous entries are imported with this code, so their XML
        /// only needs an APArticle attribute.
        /// </summary>
        private string _dataTemplateCode;

        /// <summary>
        /// Accumulates messages from every level of the recursive import, because nested imports
        /// call the private *FromXml methods directly rather than FromXml.
        /// </summary>
        private List<XmlImportMessage> errors = new List<XmlImportMessage>();
        private readonly Type nullableType = typeof(Nullable<>);
        private readonly Type stringType = typeof(string);
        /// <summary>
        /// Closed over a collection's element type in LoadStructuredElementData to build an
        /// intermediate List&lt;T&gt; of imported objects.
        /// </summary>
        private readonly Type genericListType = typeof(List<>);
        /// <summary>
        /// Properties assignable to byte[] are read from element text as base64 instead of going
        /// through the simple value parser.
        /// </summary>
        private readonly Type byteArrayType = typeof(byte[]);

        public PR3XmlImporter(PluginManager plugins = null)
        {
            _plugins = plugins != null ? plugins : PluginManager.Current;
        }
        /// <summary>
        /// ToArray copies the list, so a later import does not change an array that was already
        /// returned.
        /// </summary>
        public XmlImportMessage[] GetErrors()
        {
            return errors.ToArray();
        }

        /// <summary>
        /// Creates an Entry or Declaration from a well-formed XML element known to represent such
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public IDeclarationData FromXml(XElement xml)
        {
            // Only this public entry point clears the list, so messages from an earlier call do
            // not mix with this one's.
            errors.Clear();
            string elementName = xml.Name.LocalName;

            // Each value is read from the attribute of that name first, then from a child element
            // of that name; it is null when neither exists, and it is passed on unchecked.
            string dataTemplate = xml.GetAttributeOrElementValueIfExists(ATTR_DATATEMPLATE);
            string apArticle = xml.GetAttributeOrElementValueIfExists(ATTR_APARTICLE);

            // The switch compares the local name ordinally and case-sensitively; the namespace is
            // ignored, so a root named "entry" falls to the default branch.
            switch(elementName)
            {
                case ELEMENT_ENTRY:
                    return EntryFromXml(xml, dataTemplate, apArticle);

                case ELEMENT_DECLARATION:
                    return DeclarationFromXml(xml, dataTemplate, apArticle);

                case ELEMENT_SUBMISSION:
                    return SubmissionFromXml(xml, dataTemplate, apArticle);

                default:
                    // An unknown root adds an error and yields null, so callers must check both
                    // the return value and GetErrors.
                    errors.Add(new XmlImportMessage(xml, XmlImportMessage.Level.Error, "Element {0} not recognized.", elementName));
                    return null;
            }
        }

        /// <summary>
        /// Returns null in two cases: when the manager has no plugin for the code and when the
        /// lookup throws. Both record the same error, with no XML element attached.
        /// </summary>
        private DataTemplatePluginBase GetPlugin(string dataTemplate)
        {
            try
            {
                DataTemplatePluginBase plugin = _plugins.GetPlugin(dataTemplate);
                if (plugin == null)
                {
                    errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Error, "Could not load plugin for data template {0}", dataTemplate));
                }
                return plugin;
            }
            catch
            {
                errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Error, "Could not load plugin for data template {0}", dataTemplate));
                return null;
            }
        }

        /// <summary>
        /// Imports one entry. It returns null, with an error recorded, when the plugin or the
        /// factory call fails.
        /// </summary>
        private PR3Entry EntryFromXml(XElement xml, string dataTemplate, string apArticle)
        {
            PR3Entry entry = null;
            DataTemplatePluginBase plugin = GetPlugin(dataTemplate);

            if (plugin == null)
                return null;

            // Save the data template code for later import operations
            _dataTemplateCode = dataTemplate;

            // Get the data class from the plugin's node mapper
            try
            {
                // Any exception from the factory is reported as a missing data class for this
                // template and article.
                entry = plugin.ObjectFactory.InitializeEntry(apArticle);
            }
            catch
            {
                errors.Add(new XmlImportMessage(xml, XmlImportMessage.Level.Error, "Could not find data class for {0} Article {1}", dataTemplate, apArticle));
                return null;
            }

            // By the time we get here, the entry object will have been loaded
            this.LoadStructuredElementData(xml, entry);

            // If the factory itself returned null, that null is returned with no message, because
            // LoadStructuredElementData skips null objects.
            return entry;
        }

        /// <summary>
        /// Same steps as EntryFromXml, using the factory's declaration initializer. It is also
        /// called for each child of a submission's declaration container.
        /// </summary>
        private PR3Declaration DeclarationFromXml(XElement xml, string dataTemplate, string apArticle)
        {
            PR3Declaration declaration = null;
            DataTemplatePluginBase plugin = GetPlugin(dataTemplate);

            if (plugin == null)
                return null;

            // Save the data template code for later import operations
            _dataTemplateCode = dataTemplate;

            // Get the data class from the plugin's node mapper
            try
            {
                // Any exception from the factory becomes an error naming the template and article,
                // and null is returned.
                declaration = plugin.ObjectFactory.InitializeDeclaration(apArticle);
            }
            catch
            {
                errors.Add(new XmlImportMessage(xml, XmlImportMessage.Level.Error, "Could not find data class for {0} Article {1}", dataTemplate, apArticle));
                return null;
            }

            // By the time we get here, the declaration object will have been loaded
            this.LoadStructuredElementData(xml, declaration);

            return declaration;
        }

        /// <summary>
        /// Same steps as the other two importers. After loading, it also renumbers and refreshes
        /// the submission's children.
        /// </summary>
        private PR3Submission SubmissionFromXml(XElement xml, string dataTemplate, string apArticle)
        {
            PR3Submission submission = null;
            DataTemplatePluginBase plugin = GetPlugin(dataTemplate);

            if (plugin == null)
                return null;

            // Save the data template code for later import operations
            _dataTemplateCode = dataTemplate;

            // Get the data class from the plugin's node mapper
            try
            {
                submission = plugin.ObjectFactory.InitializeSubmission(apArticle);
            }
            catch
            {
                errors.Add(new XmlImportMessage(xml, XmlImportMessage.Level.Error, "Could not find data class for {0} Article {1}", dataTemplate, apArticle));
                return null;
            }

            // By the time we get here, the submission object will have been loaded
            this.LoadStructuredElementData(xml, submission);

            // These calls run only after LoadStructuredElementData has filled the nested
            // declaration and entry collections, so they work on the complete imported set. They
            // are skipped when the factory returned null.
            if (submission != null)
            {
                submission.RenumberDeclarations();
                submission.RenumberEntries();
                submission.RefreshChildObjectData();
            }

            return submission;
        }

        /// <summary>
        /// Fills obj from xml, property by property, and is the recursive core of the import. It
        /// returns at once on a null object or element. That happens when a complex member's
        /// subelement is missing, which leaves that member as a default-constructed object, or when
        /// CreateSubfield found no constructor.
        /// </summary>
        private void LoadStructuredElementData(XElement xml, object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (xml == null)
            {
                return;
            }
            Type objType = obj.GetType();
            
            PropertyInfo[] properties = objType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

            // Loop through the properties, loading data from the XML provided and applying it to the properties
            foreach(PropertyInfo property in properties)
            {
                // Properties without PR3ExportableFieldAttribute are never touched by the import.
                PR3ExportableFieldAttribute fieldAttr = AttributeCache.GetAttribute<PR3ExportableFieldAttribute>(property);
                if (fieldAttr != null)
                {
                    // An empty element name defaults to the property name; the default is written
                    // back onto the attribute object before it is used below.
                    if (string.IsNullOrWhiteSpace(fieldAttr.ElementName))
                        fieldAttr.ElementName = property.Name;

                    // Is this an internal field? If so, it must be present
                    var isInternalRequiredField = fieldAttr.ExportLevel == ExportLevel.Internal && fieldAttr.FieldType == XmlNodeRequired.Required;

                    // Only fields that are both internal and required pass true as the 'expected'
                    // flag to the loaders below. For any other field, a missing node adds no "not
                    // found" message, although the value parsers may still warn about the
                    // resulting null.
                    XmlExportStructure structure = fieldAttr.Structure;
                    switch(structure)
                    {
                        case XmlExportStructure.Attribute:
                            // The attribute text, or null when the attribute is absent, is parsed
                            // to the property's type; a null parse result leaves the property
                            // unchanged.
                            SetSimpleProperty(obj, property, LoadAttribute(xml, fieldAttr.ElementName, isInternalRequiredField));
                            break;

                        case XmlExportStructure.ElementCData:
                        case XmlExportStructure.SingleValueElement:
                            // Element text for byte[] properties is base64, e.g. "AQID" decodes to
                            // the three bytes 1, 2, 3.
                            if (byteArrayType.IsAssignableFrom(property.PropertyType))
                            {
                                // A missing element passes null to the base64 decoder, which
                                // throws; SetByteArrayProperty turns that into a warning.
                                SetByteArrayProperty(obj, property, LoadSubelementTextNode(xml, fieldAttr.ElementName, isInternalRequiredField));
                            }
                            else
                            {
                                SetSimpleProperty(obj, property, LoadSubelementTextNode(xml, fieldAttr.ElementName, isInternalRequiredField));
                            }
                            break;

                        case XmlExportStructure.ElementCDataCollection:
                            // Each non-blank Value child becomes one string in the collection; a
                            // missing container yields an empty list, which still replaces the
                            // property's value.
                            SetListProperty(obj, property, LoadStringList(xml, fieldAttr.ElementName, isInternalRequiredField));
                            break;

                        case XmlExportStructure.SingleValueElementCollection:
                            // Array of simple values
                            if (property.PropertyType.IsCollectionOfXmlSimpleType())
                            {
                                // Index 0 is present because IsCollectionOfXmlSimpleType has
                                // already required at least one generic argument. A collection
                                // whose element type is not simple is skipped, leaving the
                                // property as constructed.
                                SetListProperty(obj, property, LoadSimpleValueList(xml, fieldAttr.ElementName, property.PropertyType.GetGenericArguments()[0], isInternalRequiredField));
                            }
                            break;

                        case XmlExportStructure.StructuredElement:
                            // IE Submission of declarations
                            if (property.PropertyType.IsCollectionOf(typeof(PR3Declaration)))
                            {
                                // Every child of the container, whatever its name, is treated as a
                                // declaration if it carries an APArticle attribute; its plugin
                                // comes from the remembered template code.
                                List<PR3Declaration> declList = new List<PR3Declaration>();
                                PR3ExportableClassAttribute classAttr = AttributeCache.GetAttribute<PR3ExportableClassAttribute>(typeof(PR3Declaration));
                                // A missing container is replaced by an empty new element, so the
                                // loop runs zero times and the property still receives an empty
                                // list.
                                foreach (XElement declXml in (LoadSubelement(xml, fieldAttr.ElementName, isInternalRequiredField) ?? new XElement(fieldAttr.ElementName)).Elements())
                                {
                                    if (declXml.Attribute(ATTR_APARTICLE) != null)
                                    {
                                        // A nested import that fails adds null to the list; its
                                        // error is already in the shared list.
                                        declList.Add(DeclarationFromXml(declXml, _dataTemplateCode, declXml.Attribute(ATTR_APARTICLE).Value));
                                    }
                                    else
                                    {
                                        this.errors.Add(new XmlImportMessage(declXml, XmlImportMessage.Level.Error, "Could not import declaration with no data template code."));
                                    }
                                }
                                // SetListProperty copies the items into a new instance of the
                                // property's own collection type.
                                SetListProperty(obj, property, declList);
                                break;
                            }

                            // IE Declaration of entries
                            if (property.PropertyType.IsCollectionOf(typeof(PR3Entry)))
                            {
                                // Same pattern as the declaration branch, applied to collections
                                // of PR3Entry and its subclasses.
                                List<PR3Entry> entryList = new List<PR3Entry>();
                                PR3ExportableClassAttribute classAttr = AttributeCache.GetAttribute<PR3ExportableClassAttribute>(typeof(PR3Entry));
                                Type innerType = property.PropertyType.GetGenericArguments()[0];
                                foreach (XElement entryXml in (LoadSubelement(xml, fieldAttr.ElementName, isInternalRequiredField) ?? new XElement(fieldAttr.ElementName)).Elements())
                                {
                                    if (entryXml.Attribute(ATTR_APARTICLE) != null)
                                    {
                                        entryList.Add(EntryFromXml(entryXml, _dataTemplateCode, entryXml.Attribute(ATTR_APARTICLE).Value));
                                    }
                                    else
                                    {
                                        this.errors.Add(new XmlImportMessage(entryXml, XmlImportMessage.Level.Error, "Could not import entry with no AP Article."));
                                    }
                                }
                                // The property is always replaced, so an absent container clears
                                // any entries set by the constructor.
                                SetListProperty(obj, property, entryList);
                                break;
                            }

                            // Collection of something else
                            if (property.PropertyType.IsCollectionType())
                            {
                                // Any other collection holds complex objects, each built with the
                                // element type's parameterless constructor and filled recursively.
                                Type innerType = property.PropertyType.GetGenericArguments()[0];
                                ConstructorInfo constructInfo = innerType.GetConstructors().Where(con => con.GetParameters().Length == 0).FirstOrDefault();
                                Type listType = genericListType.MakeGenericType(innerType);
                                // A List<T> of the element type is built first, because
                                // SetListProperty reads the generic argument of the list it is
                                // given.
                                object listObj = listType.GetConstructor(new Type[] { }).Invoke(new object[] { });
                                MethodInfo addMethod = listType.GetMethod(METHOD_ADD, BindingFlags.Instance | BindingFlags.Public);
                                PR3ExportableClassAttribute classAttr = AttributeCache.GetAttribute<PR3ExportableClassAttribute>(innerType);

                                // The container is looked up directly instead of through
                                // LoadSubelement, so the "not found" warning is raised further
                                // below.
                                XElement elementContainer = xml.Element(fieldAttr.ElementName);
                                // Items are read only when the element type's class attribute
                                // names a default element, and only children with that exact name
                                // are taken. Children with any other name are ignored.
                                if (elementContainer != null && classAttr != null && !string.IsNullOrWhiteSpace(classAttr.DefaultElementName))
                                {
                                    IEnumerable<XElement> subelements = elementContainer.Elements(classAttr.DefaultElementName);
                                    if (subelements != null)
                                    {
                                        foreach (XElement subelement in subelements)
                                        {
                                            object innerObj = constructInfo.Invoke(new object[] { });
                                            this.LoadStructuredElementData(subelement, innerObj);
                                            addMethod.Invoke(listObj, new object[] { innerObj });
                                        }
                                        // The property is replaced even when no matching child
                                        // exists, giving it an empty collection.
                                        SetListProperty(obj, property, (IEnumerable)listObj);
                                    }
                                    else
                                    {
                                        if (isInternalRequiredField)
                                        {
                                            this.errors.Add(new XmlImportMessage(elementContainer, XmlImportMessage.Level.Warning, "Expected elements not found: {0}", classAttr.DefaultElementName));
                                        }
                                    }
                                }
                                else
                                {
                                    // This warning covers both a missing container and an element
                                    // type that has no class attribute or default element name.
                                    if (isInternalRequiredField)
                                    {
                                        this.errors.Add(new XmlImportMessage(xml, XmlImportMessage.Level.Warning, "Expected element not found: {0}", fieldAttr.ElementName));
                                    }
                                }
                            }
                            // IS is simply a complex class member - process!
                            else
                            {
                                // A complex member is created fresh, then filled from its
                                // subelement. When the type has no public parameterless
                                // constructor, the property is set to null.
                                object structuredObj = CreateSubfield(property);
                                LoadStructuredElementData(LoadSubelement(xml, fieldAttr.ElementName, isInternalRequiredField), structuredObj);
                                property.SetValue(obj, structuredObj, null);
                            }
                            break;
                        // Holds a single nested entry, which is imported with the remembered
                        // template code.
                        case XmlExportStructure.PreviousEntryContainer:
                            XElement prevEntry = LoadSubelement(xml, fieldAttr.ElementName, isInternalRequiredField);
                            if (prevEntry != null && prevEntry.Attribute(ATTR_APARTICLE) != null)
                            {
                                PR3Entry entry = EntryFromXml(prevEntry, _dataTemplateCode, prevEntry.Attribute(ATTR_APARTICLE).Value);
                                property.SetValue(obj, entry, null);
                            }
                            else if (prevEntry != null)
                            {
                                // A present element without APArticle is reported and the property
                                // is left as it was; an absent element adds nothing here beyond
                                // LoadSubelement's own warning.
                                this.errors.Add(new XmlImportMessage(xml, XmlImportMessage.Level.Error, "Could not import entry with no AP Article code."));
                            }
                            break;
                    }
                }
            }
            
        }

        #region Type Parsing
        /// <summary>
        /// Parses a string value into an Enum of the specified type.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private object ParseEnum(Type t, string value)
        {
            // Argument and overflow failures from Enum.Parse become warnings with a null result,
            // which SetSimpleProperty treats as "leave unchanged".
            try
            {
                Type parseType = t;
                if (t.IsNullableType())
                {
                    // Nullable enums are parsed as their underlying enum, and null text stays
                    // null.
                    parseType = t.GetGenericArguments()[0];
                    if (value == null)
                    {
                        return null;
                    }
                }
                // If there is an enum type (not nullable), replace null
                // values with the first name value in the enum
                else if (value == null && parseType != null)
                {
                    string[] names = Enum.GetNames(parseType);
                    if (names != null && names.Length > 0)
                    {
                        // A non-nullable enum with no text takes the first name from
                        // Enum.GetNames. For an enum whose members are A = 0 and B = 1, a missing
                        // attribute therefore sets A rather than leaving the property alone.
                        value = names[0];
                    }
                }

                // Enum.Parse is case-sensitive and also accepts numeric text such as "1"; empty
                // text throws ArgumentException, which is caught below.
                return Enum.Parse(parseType, value);
            }
            catch (ArgumentException aEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not convert '{0}' to type {1}: {2}", value, t.FullName, aEx.Message));
            }
            catch (OverflowException oEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not convert '{0}' to type {1}: {2}", value, t.FullName, oEx.Message));
            }

            // Reached only after one of the handled exceptions was recorded.
            return null;
        }

        /// <summary>
        /// Parses a string value into the specified type (which can be a value type or nullable type).
        /// </summary>
        /// <param name="t"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private object ParseSimpleValue(Type t, string value)
        {
            // Nullable targets are unwrapped and parsed recursively, e.g. "5" for int? is parsed
            // as int 5.
            if (t.IsNullableType())
            {
                // Null value for nullable types
                if (value == null)
                {
                    return null;
                }
                // Empty or whitespace string for nullable types other than strings
                else if (t != stringType && String.IsNullOrWhiteSpace(value)) 
                {
                    // Blank text for a nullable number or date yields null without a warning,
                    // whereas the same text for a plain int reaches ChangeType and gives a format
                    // warning.
                    return null;
                }
                Type parseType = t.GetGenericArguments()[0];
                return this.ParseSimpleValue(parseType, value);
            }
            try
            {
                // The invariant culture makes "1.5" parse as a decimal and ISO-style dates parse
                // the same on every machine. Null text for a value type throws
                // InvalidCastException, which is caught below.
                return Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException cEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not convert '{0}' to type {1}: {2}", value, t.FullName, cEx.Message));
                return null;
            }
            catch (FormatException fEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not convert '{0}' to type {1}: {2}", value, t.FullName, fEx.Message));
                return null;
            }
            catch (ArgumentNullException nEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not convert '{0}' to type {1}: {2}", value, t.FullName, nEx.Message));
                return null;
            }
            catch (OverflowException oEx)
            {
                // Out-of-range text, such as "300" for a byte, ends here as a warning with a null
                // result.
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not convert '{0}' to type {1}: {2}", value, t.FullName, oEx.Message));
                return null;
            }
        }
        #endregion

        #region Object Handling
        /// <summary>
        /// Only public instance constructors with no parameters are found; without one, the method
        /// warns and returns null.
        /// </summary>
        private object CreateSubfield(PropertyInfo property)
        {
            object obj = null;
            ConstructorInfo constructor = property.PropertyType.GetConstructor(new Type[] { });
            if (constructor != null)
            {
                obj = constructor.Invoke(null);
            }
            else
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not import data into type {0}: there was no parameterless constructor. Please contact the author of the data template.", property.PropertyType.FullName));
            }
            return obj;
        }

        /// <summary>
        /// Parses the text and then assigns it by reflection. Plain and nullable enums go to
        /// ParseEnum, because IsNullableEnum is true for both.
        /// </summary>
        private void SetSimpleProperty(object obj, PropertyInfo property, string value)
        {
            object parsedValue = null;
            if (property.PropertyType.IsNullableEnum())
            {
                parsedValue = ParseEnum(property.PropertyType, value);
            }
            else
            {
                parsedValue = ParseSimpleValue(property.PropertyType, value);
            }

            try
            {
                // A null parse result skips the assignment, so the property keeps its constructor
                // value.
                if (parsedValue != null)
                {
                    property.SetValue(obj, parsedValue, null);
                }
            }
            catch (ArgumentException aEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not set value '{0}' to property {1} of type {2}: {3}", value, property.Name, property.PropertyType.FullName, aEx.Message));
            }
            catch (System.Reflection.TargetException tEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not set value '{0}' to property {1} of type {2}: {3}", value, property.Name, property.PropertyType.FullName, tEx.Message));
            }
            catch (System.Reflection.TargetParameterCountException pEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not set value '{0}' to property {1} of type {2}: {3}", value, property.Name, property.PropertyType.FullName, pEx.Message));
            }
            catch (System.MethodAccessException mEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not set value '{0}' to property {1} of type {2}: {3}", value, property.Name, property.PropertyType.FullName, mEx.Message));
            }
            catch (System.Reflection.TargetInvocationException iEx)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not set value '{0}' to property {1} of type {2}: {3}", value, property.Name, property.PropertyType.FullName, iEx.Message));
            }
        }

        /// <summary>
        /// Decodes base64 text into the property. Any exception, including null or malformed input,
        /// becomes a warning and leaves the property unchanged.
        /// </summary>
        private void SetByteArrayProperty(object obj, PropertyInfo property, string base64String)
        {
            try
            {
                byte[] bytearr = System.Convert.FromBase64String(base64String);
                property.SetValue(obj, bytearr, null);
            }
            catch
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not convert value for {0} from base64 string: {1}", property.Name, base64String));

            }
        }

        /// <summary>
        /// Replaces the property with a new collection holding the given values. The property's
        /// declared type must have a public parameterless constructor and an Add method taking its
        /// first generic argument.
        /// </summary>
        private void SetListProperty(object obj, PropertyInfo property, IEnumerable valuesList)
        {
            if (valuesList == null)
            {
                // A null source leaves the property as it is.
                return;
            }
            object listObj = property.PropertyType.GetConstructor(new Type[] { }).Invoke(null);
            Type innerType = valuesList.GetType().GetGenericArguments()[0];
            // Add is matched by exact parameter type, the property's first generic argument, so on
            // List<int> it finds Add(int).
            MethodInfo addMethod = property.PropertyType.GetMethod(METHOD_ADD, new Type[] { property.PropertyType.GetGenericArguments()[0] });
            foreach (object parsedValue in valuesList)
            {
                addMethod.Invoke(listObj, new object[] { parsedValue });
            }
            if (listObj == null)
            {
                this.errors.Add(new XmlImportMessage(null, XmlImportMessage.Level.Warning, "Could not save list of type {0} to property {1} of type {2}", valuesList.GetType().FullName, property.Name, property.PropertyType.FullName));
                return;
            }
            // The new collection replaces the old one outright, so items put there by the
            // constructor are discarded.
            property.SetValue(obj, listObj, null);
        }
        #endregion

        #region XML Value Loading
        /// <summary>
        /// The child name has no namespace, so only an un-namespaced child matches, and only the
        /// first such child is returned.
        /// </summary>
        private XElement LoadSubelement(XElement parent, string childName, bool expected)
        {
            XElement childElement = parent.Element(childName);
            if (childElement == null)
            {
                if (expected)
                {
                    this.errors.Add(new XmlImportMessage(parent, XmlImportMessage.Level.Warning, "Expected subelement {0} not found", childName));
                }
                return null;
            }
            return childElement;
        }

        private string LoadSubelementTextNode(XElement parent, string childName, bool expected)
        {
            XElement childElement = parent.Element(childName);
            if (childElement == null)
            {
                if (expected)
                {
                    this.errors.Add(new XmlImportMessage(parent, XmlImportMessage.Level.Warning, "Expected subelement {0} not found", childName));
                }
                return null;
            }
            // Value concatenates all descendant text, so plain text and CDATA content both come
            // back; an empty element gives "" rather than null.
            return childElement.Value;
        }

        /// <summary>
        /// Parses each non-blank Value child as simpleType. Unparseable items are dropped after a
        /// warning, e.g. Value children "1", "", "abc" read as int give [1] with one warning. The
        /// result is never null.
        /// </summary>
        private List<object> LoadSimpleValueList(XElement parent, string childName, Type simpleType, bool expected)
        {
            List<object> valuesList = new List<object>();
            XElement childElement = parent.Element(childName);
            if (childElement == null)
            {
                if (expected)
                {
                    this.errors.Add(new XmlImportMessage(parent, XmlImportMessage.Level.Warning, "Expected subelement {0} not found", childName));
                }
                return valuesList;
            }

            foreach (XElement valueElement in childElement.Elements(XmlExportHelpers.STRING_COLLECTION_ELEMENT))
            {
                if (!String.IsNullOrWhiteSpace(valueElement.Value))
                {
                    object parsedValue = null;
                    if (simpleType.IsEnum)
                    {
                        parsedValue = ParseEnum(simpleType, valueElement.Value);
                    }
                    else
                    {
                        parsedValue = ParseSimpleValue(simpleType, valueElement.Value);
                    }
                    if (parsedValue != null)
                    {
                        valuesList.Add(parsedValue);
                    }
                }
            }
            return valuesList;
        }

        /// <summary>
        /// Collects the raw text of each Value child without trimming it; whitespace-only items are
        /// dropped, and a missing container yields an empty list.
        /// </summary>
        private List<string> LoadStringList(XElement parent, string childName, bool expected)
        {
            List<String> valuesList = new List<string>();
            XElement childElement = parent.Element(childName);
            if (childElement == null)
            {
                if (expected)
                {
                    this.errors.Add(new XmlImportMessage(parent, XmlImportMessage.Level.Warning, "Expected subelement {0} not found", childName));
                }
                return valuesList;
            }

            foreach (XElement valueElement in childElement.Elements(XmlExportHelpers.STRING_COLLECTION_ELEMENT))
            {
                if (!String.IsNullOrWhiteSpace(valueElement.Value))
                {
                    valuesList.Add(valueElement.Value);
                }
            }
            return valuesList;
        }

        /// <summary>
        /// Returns the attribute's text, or null when absent, warning only when the caller marked
        /// it as expected.
        /// </summary>
        private string LoadAttribute(XElement parent, string attribute, bool expected)
        {
            XAttribute childElement = parent.Attribute(attribute);
            if (childElement == null)
            {
                if (expected)
                {
                    this.errors.Add(new XmlImportMessage(parent, XmlImportMessage.Level.Warning, "Expected attribute {0} not found", attribute));
                }
                return null;
            }
            return childElement.Value;
        }
        #endregion

        #region Xml Constant Strings
        internal const string ATTR_DATATEMPLATE = "DataTemplateCode";
        /// <summary>
        /// Root elements may carry DataTemplateCode and APArticle as attributes or child elements,
        /// but nested entries and declarations are recognized only by an APArticle attribute.
        /// </summary>
        internal const string ATTR_APARTICLE = "APArticle";
        /// <summary>
        /// FromXml compares these root element names against the local name, case-sensitively.
        /// </summary>
        public const string ELEMENT_ENTRY = "Entry";
        public const string ELEMENT_DECLARATION = "Declaration";
        public const string ELEMENT_SUBMISSION = "Submission";
        #endregion

        #region Reflection Method Strings
        /// <summary>
        /// Name used to find Add by reflection on generic list types.
        /// </summary>
        private const string METHOD_ADD = "Add";
        #endregion
    }
}
