/*
 * Builds XSD schemas for a plugin's submission and entry data classes by reflecting over
 * properties that carry export attributes. SaveToPath creates the output folders and uses two
 * exporters: the Declarable one drops Internal fields for the agency folder, and the Internal one
 * writes both submissions and entries to the transfer folder. Each Export call resets the instance
 * state and calls ToSchemaElement on the root class, which recurses through CreateComplexType and
 * collects named complex types in complexTypes. For submissions, CollectTypeHandlers must fill the
 * declaration and entry maps first, because BuildDeclarationType sets currentDeclaration and
 * BuildEntryType reads it.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    /// <summary>
    /// Each instance keeps its export level plus state shared across one export, so two exports
    /// must not run on the same instance at once.
    /// </summary>
    public class PR3SchemaExporter
    {
        private DataTemplatePluginBase _plugin;
        /// <summary>
        /// At Declarable, CreateComplexType skips properties whose attribute level is Internal; at
        /// any other level every marked property is exported.
        /// </summary>
        private ExportLevel _exportLevel;
        /// <summary>
        /// Article ID of the submission being exported, or null during an entry export;
        /// BuildDeclarationType uses it to list declarations.
        /// </summary>
        private string currentSubmission;
        /// <summary>
        /// Element name of the declaration class whose type is being built; BuildEntryType uses it
        /// as the key into entryTypeHandlers.
        /// </summary>
        private string currentDeclaration;
        /// <summary>
        /// Used as maxOccurs for repeatable particles, so every repeating group is capped at 10000
        /// rather than unbounded.
        /// </summary>
        private const string UNBOUNDED_LIMIT = "10000";
        private const string STRING_COLLECTION_ELEMENT = "Value";
        /// <summary>
        /// Matches any character outside ASCII letters and digits, so "S-01.A" becomes "S01A" when
        /// used as a file-name suffix.
        /// </summary>
        private static Regex StripCodeForExport = new Regex("[^0-9A-Za-z]");

        /// <summary>
        /// Created lazily by InitBuiltinTypes and then kept for the life of the instance.
        /// </summary>
        private Dictionary<Type, XmlQualifiedName> builtInTypes;
        /// <summary>
        /// Complex types built in the current export; ToSchemaElement also checks it by name, so
        /// each element name gets one type per export.
        /// </summary>
        private List<XmlSchemaComplexType> complexTypes = new List<XmlSchemaComplexType>();
        /// <summary>
        /// Declaration article ID mapped to the DefaultElementName of its class.
        /// </summary>
        private Dictionary<string, string> declarationTypeHandlers = new Dictionary<string, string>();
        /// <summary>
        /// Declaration element name mapped to entry article IDs; declarations whose classes share
        /// an element name pool their entries in one list.
        /// </summary>
        private Dictionary<string, List<string>> entryTypeHandlers = new Dictionary<string, List<string>>();

        /// <summary>
        /// Fallback for any CLR type with no built-in mapping.
        /// </summary>
        private readonly XmlQualifiedName defaultSimpleType = XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.String).QualifiedName;
        private readonly Type enumerableType = typeof(IEnumerable);
        private readonly Type nullableType = typeof(Nullable<>);

        public PR3SchemaExporter(DataTemplatePluginBase plugin, ExportLevel exportLevel)
        {
            _plugin = plugin;
            _exportLevel = exportLevel;
        }

        /// <summary>
        /// Returns the combined path whether the folder already existed or was just created.
        /// </summary>
        private static string GetOrCreatePath(string containingPath, string newFolder)
        {
            var resultingPath = System.IO.Path.Combine(containingPath, newFolder);
            if (!System.IO.Directory.Exists(resultingPath))
            {
                System.IO.Directory.CreateDirectory(resultingPath);
            }
            return resultingPath;
        }
        
        /// <summary>
        /// Gives the same plugin folder path that SaveToPath builds, without creating it.
        /// </summary>
        public static string GetPath(string containingPath, DataTemplatePluginBase plugin)
        {
            return System.IO.Path.Combine(containingPath, plugin.Info.ID);
        }

        /// <summary>
        /// File name is the type name plus the stripped article code, e.g. "Submission" and "S-01"
        /// give "SubmissionS01.xsd"; an existing file of that name is overwritten.
        /// </summary>
        private static void SaveSchema(string path, string typeName, string apArticle, XmlSchema schema)
        {
            var apArticleCode = StripCodeForExport.Replace(apArticle, string.Empty);
            var schemaFileName = string.Format("{0}{1}.xsd", typeName, apArticleCode);
            using (var schemaWriter = new System.IO.StreamWriter(System.IO.Path.Combine(path, schemaFileName)))
            {
                schema.Write(schemaWriter);
            }
        }

        public static string SaveToPath(string outputPath, DataTemplatePluginBase plugin)
        {
            var pluginPath = GetOrCreatePath(outputPath, plugin.Info.ID);
            var agencyPath = GetOrCreatePath(pluginPath, "AgencyExport");
            var transferPath = GetOrCreatePath(pluginPath, "TransferPackageExport");

            // Agency output drops Internal fields; transfer output keeps every marked field.
            // Entries are written only to the transfer folder.
            var agencyExporter = new PR3SchemaExporter(plugin, ExportLevel.Declarable);
            var transferExporter = new PR3SchemaExporter(plugin, ExportLevel.Internal);

            foreach (var submission in plugin.ObjectFactory.GetSubmissionArticles())
            {
                // Both exporters are reused across iterations because each Export call clears the
                // state left by the previous article.
                SaveSchema(agencyPath, "Submission", submission.ID, agencyExporter.ExportSubmission(submission.ID));
                SaveSchema(transferPath, "Submission", submission.ID, transferExporter.ExportSubmission(submission.ID));
            }

            foreach (var entry in plugin.ObjectFactory.GetEntryArticles())
            {
                SaveSchema(transferPath, "Entry", entry.ID, transferExporter.ExportEntry(entry.ID));
            }

            return pluginPath;
        }

        public XmlSchema ExportEntry(string apArticle)
        {
            // Clears all shared state so types and handlers from an earlier export are neither
            // reused nor emitted again.
            currentSubmission = null;
            currentDeclaration = null;
            declarationTypeHandlers.Clear();
            entryTypeHandlers.Clear();
            complexTypes.Clear();

            var schema = new XmlSchema();
            // The root class is the runtime type of a factory-created instance. ToSchemaElement
            // fills complexTypes as a side effect, so the loop below sees every nested type.
            schema.Items.Add(ToSchemaElement("Entry", _plugin.ObjectFactory.InitializeEntry(apArticle).GetType()));

            // Complex types become global named types after the root element, and elements refer
            // to them by qualified name.
            foreach (var item in complexTypes)
            {
                schema.Items.Add(item);
            }
            
            return Finalize(schema);
        }

        public XmlSchema ExportSubmission(string apArticle)
        {
            currentSubmission = apArticle;
            currentDeclaration = null;
            complexTypes.Clear();

            // Must run before ToSchemaElement, because declaration and entry collections look up
            // the maps it fills; it also clears both maps first.
            CollectTypeHandlers(apArticle);

            var schema = new XmlSchema();
            schema.Items.Add(ToSchemaElement("Submission", _plugin.ObjectFactory.InitializeSubmission(apArticle).GetType()));

            foreach (var item in complexTypes)
            {
                schema.Items.Add(item);
            }

            return Finalize(schema);
        }

        /// <summary>
        /// Compiling in a schema set resolves the name references between elements and types, so
        /// schema errors surface here. The set holds only the one schema added, so the first item
        /// is returned; null is returned only if the set is empty.
        /// </summary>
        private XmlSchema Finalize(XmlSchema schema)
        {
            var schemaSet = new XmlSchemaSet();
            schemaSet.Add(schema);
            schemaSet.Compile();

            foreach (XmlSchema returnSchema in schemaSet.Schemas())
            {
                return returnSchema;
            }
            return null;
        }

        /// <summary>
        /// The map is built once on first use and reused for every export on this instance.
        /// </summary>
        private void InitBuiltinTypes()
        {
            if (builtInTypes == null)
            {
                builtInTypes = new Dictionary<Type, XmlQualifiedName>()
                {
                    { typeof(int?), XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.Int).QualifiedName },
                    { typeof(uint?), XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.UnsignedInt).QualifiedName },
                    { typeof(float?), XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.Float).QualifiedName },
                    { typeof(double?), XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.Double).QualifiedName },
                    { typeof(decimal?), XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.Decimal).QualifiedName },
                    { typeof(DateTime?), XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.DateTime).QualifiedName },
                    { typeof(string), XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.String).QualifiedName },
                    { typeof(byte[]), XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.Base64Binary).QualifiedName },
                    { typeof(bool?), XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.Boolean).QualifiedName }
                };
            }
        }

        /// <summary>
        /// Scans the keys with IsAssignableFrom, which also matches a plain value type to its
        /// nullable key, so int and int? both give xs:int. Types with no match, such as long or
        /// enums, fall back to xs:string.
        /// </summary>
        private XmlQualifiedName GetBuiltinType(Type t)
        {
            InitBuiltinTypes();

            foreach (var item in builtInTypes.Keys)
            {
                if (item.IsAssignableFrom(t))
                    return builtInTypes[item];
            }
            return defaultSimpleType;
        }

        /// <summary>
        /// Builds a named complex type: Attribute properties become attributes, and all element
        /// properties go into one choice with minOccurs 0 and maxOccurs 10000, so child elements
        /// may appear in any order and repeat.
        /// </summary>
        private XmlSchemaComplexType CreateComplexType(string name, Type type, string[] ignoreProperties = null)
        {
            var parent = new XmlSchemaComplexType();
            parent.Name = name;

            var choice = new XmlSchemaChoice();
            choice.MinOccurs = 0;
            choice.MaxOccursString = UNBOUNDED_LIMIT;

            //instead of evaluating which properties has PR3Exportable
            //attribute, we could also attach it to class definition and
            //then just iterate all properties.
            foreach (var property in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty))
            {
                //skip ignored properties
                if (ignoreProperties != null && ignoreProperties.Contains(property.Name))
                    continue;

                var attributeDef = AttributeCache.GetAttribute<PR3ExportableFieldAttribute>(property);
                if (attributeDef == null) continue;

                if (_exportLevel == ExportLevel.Declarable && attributeDef.ExportLevel == ExportLevel.Internal)
                    continue;

                // This writes into the cached attribute object, so the property-name default stays
                // for later lookups of the same property.
                if (string.IsNullOrWhiteSpace(attributeDef.ElementName))
                { attributeDef.ElementName = property.Name; }

                switch (attributeDef.Structure)
                {
                    case XmlExportStructure.Attribute:
                        var attribute = new XmlSchemaAttribute();
                        attribute.Name = attributeDef.ElementName;
                        attribute.SchemaTypeName = GetBuiltinType(property.PropertyType);
                        // The attribute is optional when marked Optional or when the helper
                        // reports the property type as nullable; otherwise it is required.
                        attribute.Use = (attributeDef.FieldType == XmlNodeRequired.Optional || XmlExportHelpers.IsNullableType(property.PropertyType))
                            ? XmlSchemaUse.Optional
                            : XmlSchemaUse.Required;
                        parent.Attributes.Add(attribute);
                        break;
                    case XmlExportStructure.SingleValueElement:
                    case XmlExportStructure.ElementCData:
                        var simpleElement = new XmlSchemaElement();
                        simpleElement.Name = attributeDef.ElementName;
                        simpleElement.SchemaTypeName = GetBuiltinType(property.PropertyType);
                        // Required gives minOccurs 1 and not nillable; any other field type gives
                        // minOccurs 0 and nillable.
                        simpleElement.MinOccurs = attributeDef.FieldType == XmlNodeRequired.Required ? 1 : 0;
                        simpleElement.MaxOccurs = 1;
                        simpleElement.IsNillable = attributeDef.FieldType == XmlNodeRequired.Required ? false : true;
                        choice.Items.Add(simpleElement);
                        break;
                    // Wraps the values in one element holding a sequence of "Value" children,
                    // whose type comes from the first generic argument, e.g. List<int> gives Value
                    // elements of xs:int.
                    case XmlExportStructure.SingleValueElementCollection:
                    case XmlExportStructure.ElementCDataCollection:
                        var simpleCollection = new XmlSchemaElement();
                        simpleCollection.Name = attributeDef.ElementName;
                        simpleCollection.MinOccurs = attributeDef.FieldType == XmlNodeRequired.Required ? 1 : 0;
                        simpleCollection.MaxOccurs = 1;
                        simpleCollection.IsNillable = true;

                        XmlSchemaComplexType simpleComplexType = new XmlSchemaComplexType();
                        XmlSchemaSequence simpleSequence = new XmlSchemaSequence();
                        XmlSchemaElement stringElement = new XmlSchemaElement()
                        {
                            Name = STRING_COLLECTION_ELEMENT,
                            MinOccurs = 0,
                            MaxOccursString = UNBOUNDED_LIMIT,
                            IsNillable = XmlExportHelpers.IsNullableType(property.PropertyType),
                            SchemaTypeName = GetBuiltinType(property.PropertyType.GetGenericArguments()[0])
                        };
                        simpleSequence.Items.Add(stringElement);
                        simpleComplexType.Particle = simpleSequence;
                        simpleCollection.SchemaType = simpleComplexType;
                        choice.Items.Add(simpleCollection);
                        break;

                    case XmlExportStructure.StructuredElement:
                        // Collections become a wrapper element whose content depends on the item
                        // type: a choice over declaration classes, a choice over entry classes, or
                        // a repeated element of the item class.
                        if (XmlExportHelpers.IsCollectionType(property.PropertyType))
                        {
                            var structuredType = property.PropertyType.GetGenericArguments()[0];

                            XmlSchemaElement collection = new XmlSchemaElement();
                            collection.Name = attributeDef.ElementName;
                            XmlSchemaComplexType inner = new XmlSchemaComplexType();
                            collection.SchemaType = inner;
                            collection.MinOccurs = attributeDef.FieldType == XmlNodeRequired.Required ? 1 : 0;
                            collection.MaxOccurs = 1;
                            collection.IsNillable = true;

                            if (XmlExportHelpers.IsDeclaration(structuredType))
                            {
                                // Reads the maps filled by CollectTypeHandlers, so this branch
                                // depends on a prior submission setup.
                                inner.Particle = BuildDeclarationType();
                            }
                            else if (XmlExportHelpers.IsEntry(structuredType))
                            {
                                // Uses currentDeclaration, so it gets a key only while
                                // BuildDeclarationType is building the enclosing declaration
                                // class.
                                inner.Particle = BuildEntryType();
                            }
                            else
                            {
                                var sequence = new XmlSchemaSequence();
                                var element = ToSchemaElement(null, structuredType);
                                element.MinOccurs = 0;
                                element.MaxOccursString = UNBOUNDED_LIMIT;
                                sequence.Items.Add(element);

                                inner.Particle = sequence;
                            }
                            
                            choice.Items.Add(collection);
                        }
                        else
                        {
                            // A single nested object becomes an element that refers to its class's
                            // complex type, which is created on first use.
                            var element = ToSchemaElement(attributeDef.ElementName, property.PropertyType);
                            element.MinOccurs = attributeDef.FieldType == XmlNodeRequired.Required ? 1 : 0;
                            element.MaxOccurs = 1;
                            element.IsNillable = attributeDef.FieldType == XmlNodeRequired.Required ? false : true;

                            choice.Items.Add(element);
                        }
                        break;
                    case XmlExportStructure.PreviousEntryContainer:
                        var pe = new XmlSchemaElement();
                        pe.Name = attributeDef.ElementName;

                        //connect to pre-built PreviousEntry
                        pe.SchemaTypeName = new XmlQualifiedName(name);

                        pe.MinOccurs = attributeDef.FieldType == XmlNodeRequired.Required ? 1 : 0;
                        pe.MaxOccurs = 1;
                        pe.IsNillable = attributeDef.FieldType == XmlNodeRequired.Required ? false : true;

                        choice.Items.Add(pe);
                        break;
                    // Any other structure value adds nothing to the type.
                    default:
                        continue;
                }
            }

            // A class with no element properties gets no particle, leaving attribute-only or empty
            // content.
            if (choice.Items.Count > 0)
            {
                parent.Particle = choice;
            }
            // Added only after its properties are processed, so nested types created during
            // recursion come before their parent in complexTypes.
            complexTypes.Add(parent);
            return parent;
        }

        /// <summary>
        /// Declaration classes without the class export attribute are skipped and get no map
        /// entries.
        /// </summary>
        private void CollectTypeHandlers(string submissionType)
        {
            declarationTypeHandlers.Clear();
            entryTypeHandlers.Clear();

            foreach (var declaration in _plugin.ObjectFactory.GetDeclarationArticlesForSubmission(submissionType))
            {
                var type = _plugin.ObjectFactory.InitializeDeclaration(declaration.ID).GetType();

                var attr = AttributeCache.GetAttribute<PR3ExportableClassAttribute>(type);
                if (attr != null)
                {
                    // Later articles overwrite nothing here, because article IDs are unique keys,
                    // but several IDs may share one element name.
                    declarationTypeHandlers[declaration.ID] = attr.DefaultElementName;
                    if (!entryTypeHandlers.ContainsKey(attr.DefaultElementName))
                    { entryTypeHandlers.Add(attr.DefaultElementName, new List<string>()); }

                    foreach (var entry in _plugin.ObjectFactory.GetEntryArticlesForDeclaration(declaration.ID, submissionType))
                    {
                        entryTypeHandlers[attr.DefaultElementName].Add(entry.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Produces a repeatable choice with one element per distinct declaration class of the
        /// current submission.
        /// </summary>
        private XmlSchemaChoice BuildDeclarationType()
        {
            var choice = new XmlSchemaChoice();
            choice.MinOccurs = 0;
            choice.MaxOccursString = UNBOUNDED_LIMIT;

            var usedTypes = new List<Type>();
            foreach (var declaration in _plugin.ObjectFactory.GetDeclarationArticlesForSubmission(currentSubmission))
            {
                // Set before ToSchemaElement so that entry collections inside this declaration's
                // type look up the right entry list.
                currentDeclaration = declarationTypeHandlers[declaration.ID];
                var declarationType = _plugin.ObjectFactory.InitializeDeclaration(declaration.ID).GetType();
                // Several articles can map to the same class; only the first of them adds an
                // element.
                if (usedTypes.Contains(declarationType)) continue;
                usedTypes.Add(declarationType);

                var derivedSchemaType = ToSchemaElement(null, declarationType);
                derivedSchemaType.MinOccurs = 0;
                derivedSchemaType.MaxOccursString = UNBOUNDED_LIMIT;

                choice.Items.Add(derivedSchemaType);

                currentDeclaration = null;
            }
            return choice;
        }

        private XmlSchemaChoice BuildEntryType()
        {
            var choice = new XmlSchemaChoice();
            choice.MinOccurs = 0;
            choice.MaxOccursString = UNBOUNDED_LIMIT;

            var usedTypes = new List<Type>();
            // The entry IDs gathered by CollectTypeHandlers for the declaration element name now
            // being built.
            foreach (var entry in entryTypeHandlers[currentDeclaration])
            {
                //we must not reuse the same type
                var entryType = _plugin.ObjectFactory.InitializeEntry(entry).GetType();
                // Entry articles sharing a class add only one element to the choice.
                if (usedTypes.Contains(entryType)) continue;
                usedTypes.Add(entryType);

                var derivedSchemaType = ToSchemaElement(null, entryType);
                derivedSchemaType.MinOccurs = 0;
                derivedSchemaType.MaxOccursString = UNBOUNDED_LIMIT;

                choice.Items.Add(derivedSchemaType);
            }
            return choice;
        }

        /// <summary>
        /// Returns an element that refers by name to the global complex type named after the
        /// class's DefaultElementName; a null or blank name falls back to that same name. Throws
        /// for classes without the class export attribute.
        /// </summary>
        private XmlSchemaElement ToSchemaElement(string name, Type type, string[] ignoreProperties = null)
        {
            var classExportDef = AttributeCache.GetAttribute<PR3ExportableClassAttribute>(type);
            if (classExportDef == null)
            {
                throw new InvalidOperationException(string.Format("Could not export type {0} to element {1}. The class is not marked PR3ExportableClass.",
                    type.FullName,
                    name));
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                name = classExportDef.DefaultElementName;
            }

            // Only the first request for a name builds the type, so later calls reuse it even if
            // they pass different ignoreProperties.
            if (!complexTypes.Any(x => x.Name == classExportDef.DefaultElementName))
            {
                CreateComplexType(classExportDef.DefaultElementName, type, ignoreProperties);
            }

            return new XmlSchemaElement()
            {
                Name = name,
                SchemaTypeName = new XmlQualifiedName(classExportDef.DefaultElementName)
            };
        }
    }
}
