/*
 * Creates, copies and updates the submission, declaration and entry objects that a data template
 * plugin's object factory produces, filling blanks from template state defaults, the settings
 * manager, the "States" lookup and session values. Two repositories set by Initialize live in
 * static fields: the default-values repository supplies a submission's first declaration number,
 * and the attachment repository stores files when a legacy submission is finalized; while either
 * is null, that step is skipped. Copies are made either by a StoredBase serialize and deserialize
 * round trip or by an internal-level PR3 XML export followed by an import. Update workflows clone
 * an entry or overlay a source submission onto a target by reflection over properties carrying the
 * exportable-field attribute. An update entry can later be reverted to the values of its stored
 * previous entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Reflection;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using System.Globalization;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Managers
{
    /// <summary>
    /// Manager class for interacting with data objects
    /// </summary>
    public static class DataObjectInitializer
    {
        /// <summary>
        /// Title format strings; {0} receives the creation time formatted with the invariant
        /// culture, so generated titles read the same whatever the user's locale.
        /// </summary>
        private const string UNTITLED_SUBMISSION_FORMAT = "Untitled Submission created {0}";
        private const string UNTITLED_ENTRY_FORMAT = "Untitled Entry created {0}";
        /// <summary>
        /// Assigned only by Initialize; while null, InitializeSubmission leaves
        /// InitialDeclarationNumber at 1.
        /// </summary>
        private static DataRepository defaultValuesRepo;
        /// <summary>
        /// Assigned only by Initialize; while null, ImportLegacyAttachments saves no files and
        /// reports none as missing.
        /// </summary>
        private static DataRepository attachmentRepo;
        /// <summary>
        /// Name of the list method looked up by reflection when collections are rebuilt.
        /// </summary>
        private const string METHOD_ADD = "Add";

        /// <summary>
        /// Generates an initial title for the specified submission creation date
        /// </summary>
        /// <param name="createdDate"></param>
        /// <returns></returns>
        public static string GenerateSubmissionTitle(DateTime createdDate)
        {
            // The time is written as four-digit year, three-letter month abbreviation, two-digit
            // day and 24-hour time to the second.
            return String.Format(UNTITLED_SUBMISSION_FORMAT, createdDate.ToString("yyyy-MMM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Creates the submission object for the template of the specified plugin
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="submissionArticle"></param>
        /// <param name="generateTitle"></param>
        /// <returns></returns>
        public static PR3Submission InitializeSubmission(DataTemplatePluginBase plugin, string submissionArticle, bool generateTitle)
        {
            //Load the correct plugin and instantiate a new object.
            PR3Submission submission = plugin.ObjectFactory.InitializeSubmission(submissionArticle);
            // Created is set before the title so that the generated title and Created hold the
            // same instant.
            submission.Created = DateTime.Now;

            if (generateTitle)
            {
                // Created.Value cannot fail here because Created was assigned just above.
                submission.ObjectTitle = GenerateSubmissionTitle(submission.Created.Value);
            }

            // An ID the factory already assigned is kept; a new GUID is created only when it left
            // the ID blank.
            if (String.IsNullOrWhiteSpace(submission.InternalID))
            {
                //no id should have been generated in the constructor, so generate it now
                submission.InternalID = Guid.NewGuid().ToString();
            }

            //set the default state and state code
            StateTemplateDefaults defaults = plugin.ObjectFactory.GetStateTemplateDefaults();
            // Template defaults overwrite whatever the factory set for State and StateCode, blank
            // values included.
            if (defaults != null)
            {
                submission.State = defaults.State;
                submission.StateCode = defaults.StateCode;
            }

            //if no state set in template defaults, load it from the settings manager
            if (SettingsManager.IsInitialized && String.IsNullOrWhiteSpace(submission.State))
            {
                // The settings fallback runs only when the settings manager is initialized;
                // otherwise State can stay blank.
                submission.State = SettingsManager.Current.GeneralSettings.DefaultState;
            }

            //cache state code if state is set
            if (!String.IsNullOrWhiteSpace(submission.State) && String.IsNullOrWhiteSpace(submission.StateCode))
            {
                // The code is looked up by state name and only when none is present yet, so a code
                // supplied by the template defaults is never replaced.
                submission.StateCode = Lookups.LookupHelpers.GetStringValueForQuery("States", "TELTERACode",
                        new Dictionary<string, object>() { { "Name", submission.State } });
            }

            // Article and template code are forced to what the caller asked for, whatever the
            // factory put there.
            if (submission.APArticle != submissionArticle)
            {
                submission.APArticle = submissionArticle;
            }

            // The template code must be set before the declaration-number query below, which is
            // keyed on it.
            if (submission.DataTemplateCode != plugin.Info.ID)
            {
                submission.DataTemplateCode = plugin.Info.ID;
            }

            //used to get the declaration number - cannot use ObjectHelpers here because this method
            //is called when saving -- and since if no number is assigned the disposition will have changed,
            //the file name and location will also change, meaning the save will fail.
            submission.InitialDeclarationNumber = 1;
            // Without a default-values repository the submission keeps the starting number 1.
            if (defaultValuesRepo != null)
            {
                try
                {
                    // The reader is opened for this single query and disposed right after.
                    using (SubmissionReader srdr = new SubmissionReader(defaultValuesRepo))
                    {
                        // The next number depends on template ID, state and state code, so those
                        // three are settled first.
                        submission.InitialDeclarationNumber = srdr.GetNextDeclarationNumber(plugin.Info.ID, submission.State, submission.StateCode, null);
                    }
                }
                catch (Exception ex)
                {
                    // A failed query is logged and swallowed; the submission is still returned,
                    // with InitialDeclarationNumber left at 1.
                    LoggingWrapper.Error(string.Format("Couldn't get initial number for Submission with template {0} and State {1}", plugin.Info.Icon, submission.State), ex);
                }
            }

            // Renumbering and the child refresh come last, after the initial declaration number,
            // state and template code are in place.
            submission.RenumberDeclarations();
            submission.RenumberEntries();
            submission.RefreshChildObjectData();

            return submission;
        }

        /// <summary>
        /// Creates a copy of the <code>submission</code>
        /// </summary>
        /// <param name="submission">the PR3Submission to copy</param>
        /// <returns></returns>
        public static PR3Submission DeepCopySubmission(PR3Submission submission)
        {
            
            // The runtime type is passed so a derived submission class comes back as that class;
            // the as-cast yields null if the round trip produces something else.
            var newSub = (CloneObject(submission, submission.GetType()) as PR3Submission);
            if (newSub != null)
            {
                // These four values are copied by hand after the round trip, so the copy holds
                // them even if the serialized form does not carry them.
                newSub.DeclarationCount = submission.DeclarationCount;
                newSub.EntryCount = submission.EntryCount;
                newSub.SubmissionDate = submission.SubmissionDate;
                newSub.REPORT_ChecksumValue = submission.REPORT_ChecksumValue;
            }

            // Can be null when the cloned object is not a PR3Submission.
            return newSub;
        }

        /// <summary>
        /// Declaration counterpart of InitializeSubmission: builds the object through the plugin
        /// factory, ensures an ID, sets INFCIRC from template defaults and then settings, forces
        /// article and template code, and fills the reporting period. Unlike the submission and
        /// entry versions it sets no Created time, no title and no state.
        /// </summary>
        public static PR3Declaration InitializeDeclaration(PR3Submission containingSubmission, DataTemplatePluginBase plugin, string declarationArticle)
        {
            //load the correct plugin and instantiate a new object.
            PR3Declaration declaration = plugin.ObjectFactory.InitializeDeclaration(declarationArticle);

            // A factory-assigned ID is kept; a new GUID is created only when it is blank.
            if (String.IsNullOrWhiteSpace(declaration.InternalID))
            {
                //no id should have been generated in the constructor, so generate it now
                declaration.InternalID = Guid.NewGuid().ToString();
            }

            //set the default INFCIRC
            StateTemplateDefaults defaults = plugin.ObjectFactory.GetStateTemplateDefaults();
            if (defaults != null)
            {
                // Overwrites the factory value, even when the default INFCIRC is blank.
                declaration.INFCIRC = defaults.INFCIRC;
            }

            //if no INFCIRC set in template defaults, load it from the settings manager
            if (SettingsManager.IsInitialized && String.IsNullOrWhiteSpace(declaration.INFCIRC))
            {
                // Only when still blank after the template defaults and only if the settings
                // manager is initialized.
                declaration.INFCIRC = SettingsManager.Current.GeneralSettings.DefaultINFCIRC;
            }

            if (declaration.APArticle != declarationArticle)
            {
                declaration.APArticle = declarationArticle;
            }

            if (declaration.DataTemplateCode != plugin.Info.ID)
            {
                declaration.DataTemplateCode = plugin.Info.ID;
            }

            // With no containing submission the reporting period is left as the factory set it.
            if (containingSubmission != null)
            {
                // Both ends of the last-edited period must be set to be reused; with only one set,
                // the default period is computed instead.
                if (containingSubmission.LastEdited_ReportingPeriodStart != null && containingSubmission.LastEdited_ReportingPeriodEnd != null)
                {
                    declaration.ReportingPeriodStart = containingSubmission.LastEdited_ReportingPeriodStart;
                    declaration.ReportingPeriodEnd = containingSubmission.LastEdited_ReportingPeriodEnd;
                }
                else
                {
                    // The template defaults read above, possibly null, are passed on to the
                    // default period calculation.
                    DateTime?[] dates = DefaultDateInitializer.GetDefaultReportingPeriod(declarationArticle, containingSubmission, plugin, defaults);
                    // Index 0 is taken as the start and index 1 as the end; a null or shorter
                    // array leaves the period unchanged.
                    if (dates != null && dates.Length >= 2)
                    {
                        declaration.ReportingPeriodStart = dates[0];
                        declaration.ReportingPeriodEnd = dates[1];
                    }
                }
            }

            return declaration;
        }

        /// <summary>
        /// Copies the submission's last-edited reporting period only when both ends are set;
        /// otherwise, or with a null submission, the declaration is untouched. No default period is
        /// computed here.
        /// </summary>
        public static void InitializeDeclarationReportingPeriod(PR3Declaration declaration, PR3Submission submission)
        {
            if (submission != null)
            {
                if (submission.LastEdited_ReportingPeriodStart != null && submission.LastEdited_ReportingPeriodEnd != null)
                {
                    declaration.ReportingPeriodStart = submission.LastEdited_ReportingPeriodStart;
                    declaration.ReportingPeriodEnd   = submission.LastEdited_ReportingPeriodEnd;
                }
            }
        }

        /// <summary>
        /// Derives each declaration's type from its entries: for example entry types NoChange,
        /// NoChange, Update give NewInformation, while all NoChange give NoChange. Declarations
        /// whose Entries is null or empty keep their current type.
        /// </summary>
        public static void InitializeDeclarationType(List<PR3Declaration> declarations)
        {
            foreach (PR3Declaration dec in declarations)
            {
                if (dec.Entries != null && dec.Entries.Count > 0)
                {
                    dec.DeclarationType = dec.Entries.Any(e => e.EntryType != PR3EntryType.NoChange)
                        ? PR3DeclarationType.NewInformation : PR3DeclarationType.NoChange;
                }

            }
        }

        /// <summary>
        /// Same time format as GenerateSubmissionTitle, with the entry wording.
        /// </summary>
        public static string GenerateEntryTitle(DateTime createdDate)
        {
            return String.Format(UNTITLED_ENTRY_FORMAT, createdDate.ToString("yyyy-MMM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Entry counterpart of InitializeSubmission; besides state and state code it also defaults
        /// INFCIRC and the contributor, and it takes the reporting period from session values. A
        /// title is generated unless the caller passes false.
        /// </summary>
        public static PR3Entry InitializeEntry(DataTemplatePluginBase plugin, string entryArticle, bool generateTitle = true)
        {
            //load the correct plugin and instantiate a new object.
            PR3Entry entry = plugin.ObjectFactory.InitializeEntry(entryArticle);

            // Set before the title so both hold the same instant.
            entry.Created = DateTime.Now;
            if (generateTitle)
            {
                entry.ObjectTitle = GenerateEntryTitle(entry.Created.Value);
            }

            // A factory-assigned ID is kept; a new GUID is created only when it is blank.
            if (String.IsNullOrWhiteSpace(entry.InternalID))
            {
                //no id should have been generated in the constructor, so generate it now
                entry.InternalID = Guid.NewGuid().ToString();
            }

            //set the default state and state code
            StateTemplateDefaults defaults = plugin.ObjectFactory.GetStateTemplateDefaults();
            // Template defaults overwrite the factory values for all three fields, blank values
            // included.
            if (defaults != null)
            {
                entry.State = defaults.State;
                entry.StateCode = defaults.StateCode;
                entry.INFCIRC = defaults.INFCIRC;
            }

            //if no state set in template defaults, load it from the settings manager
            if (SettingsManager.IsInitialized)
            {
                if (String.IsNullOrWhiteSpace(entry.State))
                {
                    entry.State = SettingsManager.Current.GeneralSettings.DefaultState;
                }

                //if no INFCIRC set in template defaults, load it from the settings manager
                if (String.IsNullOrWhiteSpace(entry.INFCIRC))
                {
                    entry.INFCIRC = SettingsManager.Current.GeneralSettings.DefaultINFCIRC;
                }

                //default the contributor value
                if (entry.Contributor == null &&
                    !String.IsNullOrEmpty(SettingsManager.Current.GeneralSettings.ContributorUsername))
                {
                    // A contributor is created only when the entry has none and the configured
                    // username is not empty.
                    entry.Contributor = PR3Contributor.FromString(SettingsManager.Current.GeneralSettings.ContributorUsername);
                }
            }

            //cache state code if state is set
            if (!String.IsNullOrWhiteSpace(entry.State) && String.IsNullOrWhiteSpace(entry.StateCode))
            {
                // Looked up only when the code is still blank, so a template-supplied code is
                // kept.
                entry.StateCode = Lookups.LookupHelpers.GetStringValueForQuery("States", "TELTERACode",
                        new Dictionary<string, object>() { { "Name", entry.State } });
            }

            if (entry.APArticle != entryArticle)
            {
                entry.APArticle = entryArticle;
            }

            if (entry.DataTemplateCode != plugin.Info.ID)
            {
                entry.DataTemplateCode = plugin.Info.ID;
            }

            // Both ends are always overwritten from the session store under these two keys,
            // replacing any period the factory set.
            entry.ReportingPeriodStart = SessionDataManager.GetValue<DateTime?>("EntryReportingPeriodStart");
            entry.ReportingPeriodEnd = SessionDataManager.GetValue<DateTime?>("EntryReportingPeriodEnd");

            return entry;
        }

        /// <summary>
        /// Deep copy by serialization round trip of the runtime type; no new ID is generated.
        /// Numbering and parent-link values are copied explicitly afterwards, so the copy keeps
        /// them even if serialization does not carry them. Returns null when the round trip does
        /// not yield a PR3Entry.
        /// </summary>
        public static PR3Entry DeepCopyEntry(PR3Entry entry)
        {
            PR3Entry newEntry = CloneObject(entry, entry.GetType()) as PR3Entry;
            if (newEntry != null)
            {
                newEntry.EntryNumber = entry.EntryNumber;
                newEntry.DeclarationNumber = entry.DeclarationNumber;
                newEntry.DeclarationID = entry.DeclarationID;
                newEntry.SubmissionID = entry.SubmissionID;
                newEntry.SubmissionTitle = entry.SubmissionTitle;
                newEntry.LegacyImport = entry.LegacyImport;
            }

            return newEntry;
        }

        /// <summary>
        /// Sets the repositories used for default values and attachments
        /// </summary>
        /// <param name="defaultValuesRepo"></param>
        /// <param name="attachmentRepo"></param>
        public static void Initialize(DataRepository defaultValuesRepo, DataRepository attachmentRepo)
        {
            // The parameters share the fields' names, hence the class-qualified targets. Each call
            // replaces both repositories, and either may be null.
            DataObjectInitializer.defaultValuesRepo = defaultValuesRepo;
            DataObjectInitializer.attachmentRepo = attachmentRepo;
        }

        /// <summary>
        /// Generic method to deep copy an object of the specified type
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static object CloneObject(object obj, Type t)
        {
            // The copy is only as deep as the serialized form; t should be the runtime type so
            // data of a derived class is not dropped.
            var xml = StoredBase.SerializeObject(obj);
            return StoredBase.DeserializeObject(xml, t);
        }

        /// <summary>
        /// Creates a clone of an entry for presentation to the user
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="generateNewId"></param>
        /// <returns></returns>
        public static PR3Entry CloneEntry(PR3Entry entry, bool generateNewId = true)
        {
            // Copies through the PR3 XML exporter at Internal level and then the importer, unlike
            // CloneObject, which goes through StoredBase.
            var importer = new PR3XmlImporter(null);
            var exporter = new PR3XmlExporter(ExportLevel.Internal);

            // Export returns a document whose root element is handed to the importer; the direct
            // cast throws if the import yields another type.
            PR3Entry clone = (PR3Entry)importer.FromXml(exporter.Export(entry).Root);
            // With the default true, the clone gets a fresh GUID and can exist next to the
            // original.
            if (generateNewId)
            {
                clone.InternalID = Guid.NewGuid().ToString();
            }

            return clone;
        }

        /// <summary>
        /// Creates a clone of a submission for presentation to the user
        /// </summary>
        /// <param name="submission"></param>
        /// <param name="generateNewId"></param>
        /// <returns></returns>
        public static PR3Submission CloneSubmission(PR3Submission submission, bool generateNewId = true)
        {
            var importer = new PR3XmlImporter(null);
            var exporter = new PR3XmlExporter(ExportLevel.Internal);

            // Same export and import path as CloneEntry, applied to the whole submission tree.
            PR3Submission clone = (PR3Submission)importer.FromXml(exporter.Export(submission).Root);
            if (generateNewId)
            {
                // New GUIDs go to the submission, each declaration and each of their entries;
                // these loops expect Declarations and every Entries list to be non-null.
                clone.InternalID = Guid.NewGuid().ToString();
                foreach (PR3Declaration dec in clone.Declarations)
                {
                    dec.InternalID = Guid.NewGuid().ToString();
                    foreach (PR3Entry entry in dec.Entries)
                    {
                        entry.InternalID = Guid.NewGuid().ToString();
                    }
                }
            }

            // Called after any ID reassignment, so the refresh sees the final IDs.
            clone.RefreshChildObjectData();
            return clone;
        }

        /// <summary>
        /// Walks the public properties of data that carry the exportable-field attribute with a
        /// collection or structured-element structure. Existing values are searched recursively,
        /// collections item by item, and null values are replaced by a new instance of the property
        /// type, filled the same way before assignment. data must not be null, since its type is
        /// read first.
        /// </summary>
        public static void InstantiateSubfields(Object data)
        {
            Type dataType = data.GetType();

            PropertyInfo[] properties = dataType.GetProperties();
            foreach (PropertyInfo pi in properties)
            {
                // Attributes are read through AttributeCache rather than directly from reflection.
                var exportAttr = AttributeCache.GetAttribute<PR3ExportableFieldAttribute>(pi);
                if (exportAttr != null)
                {
                    if (exportAttr.Structure == XmlExportStructure.ElementCDataCollection ||
                        exportAttr.Structure == XmlExportStructure.SingleValueElementCollection ||
                        exportAttr.Structure == XmlExportStructure.StructuredElement)
                    {
                        object value = null;
                        try
                        {
                            // An indexed property throws TargetParameterCountException here; it is
                            // logged with the property and type names and then rethrown.
                            value = pi.GetValue(data, null);
                        }
                        catch (TargetParameterCountException ex)
                        {
                            LoggingWrapper.Error(String.Format("Error getting value for property '{0}' of object '{1}'", pi.Name, dataType.FullName), ex);
                            throw;
                        }

                        if (value != null)
                        {
                            // Each collection item is walked in turn; the collection itself is
                            // kept, not replaced.
                            if (value is IEnumerable)
                            {
                                foreach (object o in (IEnumerable)value)
                                {
                                    InstantiateSubfields(o);
                                }
                            }
                            else
                            {
                                InstantiateSubfields(value);
                            }
                        }
                        else
                        {
                            // Types without a public parameterless constructor yield null, so such
                            // a property stays null.
                            object v = InstantiateObject(pi.PropertyType);
                            if (v != null)
                            {
                                // The new object is filled before assignment, so a chain of nested
                                // structured properties is created to its full depth.
                                InstantiateSubfields(v);
                                pi.SetValue(data, v, null);
                            }

                        }
                    }
                }
            }
        }

        private static object InstantiateObject(Type t)
        {
            // The empty type array selects the public parameterless instance constructor.
            if (t.GetConstructor(new Type[]{}) != null)
                return t.GetConstructor(new Type[]{}).Invoke(new object[]{});

            return null;
        }

        /// <summary>
        /// Result of FinalizeLegacySubmission. MissingAttachments is set only when some attachment
        /// could not be imported, and DeclarationNumbersOverlap only when the repository reports
        /// the numbers as invalid.
        /// </summary>
        public class LegacySubmissionResults
        {
            public ResultType Type { get; set; }
            public IEnumerable<string> MissingAttachments { get; set; }
            public bool DeclarationNumbersOverlap { get; set; }

            public string FileName { get; set; }

            public LegacySubmissionResults()
            {
            }
        }

        /// <summary>
        /// Warning is used when attachments are missing, declaration numbers overlap, or both.
        /// </summary>
        public enum ResultType
        {
            Success,
            Warning
        }

        /// <summary>
        /// Completes a submission read from a legacy file: records the file name, imports
        /// attachments, checks declaration numbers against the repository, sets the state code,
        /// marks and numbers entries, and gives references state data. Problems are reported
        /// through the returned result and do not stop the import.
        /// </summary>
        public static LegacySubmissionResults FinalizeLegacySubmission(DataRepository repository,
            PR3Submission submission, LegacySubmission legacySubmission)
        {
            var results = new LegacySubmissionResults();
            // Only the file name is kept, without its folder.
            submission.LegacyFilename = Path.GetFileName(legacySubmission.FileName);
            // Attachment file names are resolved relative to the folder of the legacy file.
            var missingAttachments = ImportLegacyAttachments(submission, legacySubmission.FileName);
            if (missingAttachments.Any())
            {
                results.Type = ResultType.Warning;
                results.MissingAttachments = missingAttachments;
            }
            else
            {
                results.Type = ResultType.Success;
            }

            // The overlap check is skipped when the submission has no initial declaration number.
            if (submission.InitialDeclarationNumber != null)
            {
                //make sure the submission has declaration number available
                using (ValidationReader v = new ValidationReader(repository))
                {
                    // The check receives the submission's own ID, its initial number and its
                    // declaration count.
                    var valid = v.AreDeclarationNumbersValid(submission.DataTemplateCode, submission.State, submission.StateCode, submission.InternalID, submission.InitialDeclarationNumber.Value, submission.Declarations.Count);
                    // Only an explicit false counts as overlap; a null answer leaves the result
                    // unchanged.
                    if (valid != null && valid == false)
                    {
                        results.DeclarationNumbersOverlap = true;
                        // A Warning already set for missing attachments stays; only Success is
                        // raised to Warning.
                        if (results.Type == ResultType.Success) results.Type = ResultType.Warning;
                    }
                }
            }

            //use cached state codes, or generate them
            string code = Lookups.LookupHelpers.GetStringValueForQuery("States", "TELTERACode",
                        new Dictionary<string, object>() { { "Name", submission.State }});
            // Unlike InitializeSubmission, the code is always recomputed here; when the lookup
            // finds nothing, the state name itself becomes the code.
            if (String.IsNullOrWhiteSpace(code))
            {
                submission.StateCode = submission.State;
            }
            else
            {
                submission.StateCode = code;
            }

            foreach(PR3Declaration d in submission.Declarations)
            {
                // The counter and the list of used numbers restart for each declaration, so entry
                // numbers are unique per declaration only.
                int entNumber = 1;
                List<int>  list = new List<int>();
                foreach (PR3Entry e in d.Entries)
                {
                    e.LegacyImport = true;
                    // if entry #s not based on number, set them, legacy datareader will set some
                    if (e.EntryNumber == null)
                    {
                        // Numbers already taken by earlier entries of this declaration are
                        // skipped: with entries null, 2, null, the first gets 1, the second keeps
                        // 2 and the third, starting at 2, moves on to 3.
                        while (list.Contains(entNumber))
                        {
                            entNumber++;
                        }
                        e.EntryNumber = entNumber;
                        entNumber++;
                    }

                    //set the state codes for references - only if not already set
                    if (e.References != null)
                    {
                        // References with no state take the submission's state and code; those
                        // with a state but no code get a lookup; those with both are left alone.
                        foreach (var reference in e.References)
                        {
                            if (String.IsNullOrWhiteSpace(reference.State))
                            {
                                reference.State = submission.State;
                                reference.StateCode = submission.StateCode;
                            }
                            else if (String.IsNullOrWhiteSpace(reference.StateCode))
                            {
                                reference.StateCode = Lookups.LookupHelpers.GetStringValueForQuery("States", "TELTERACode",
                                        new Dictionary<string, object>() { { "Name", reference.State } });
                            }
                        }
                    }

                        
                    // EntryNumber is non-null here, since a missing number was filled just above.
                    list.Add(e.EntryNumber.Value);
                }
            }
            
            return results;
        }

        /// <summary>
        /// Collects titled document references from all declarations and their entries, with Union
        /// dropping repeated items. For each reference with a file name, the file is saved once per
        /// resolved path into the attachment repository and the resulting ID is written to
        /// AttachedDataID. Returns the file names, without repeats, that could not be saved.
        /// </summary>
        private static IEnumerable<string> ImportLegacyAttachments(PR3Submission submission, string legacySubmissionFileName)
        {
            var files = submission.Declarations.Where(d => d.DocumentReferences != null)
                .SelectMany(d => d.DocumentReferences).Where(r => r != null && r.Title != null)
                .Union((submission.Declarations.Where(d => d.Entries != null)
                .SelectMany(d => d.Entries).Where(e => e.DocumentReferences != null)
                .SelectMany(e => e.DocumentReferences).Where(r => r != null && r.Title != null)));
            List<String> missingAttachments = new List<string>();
            Dictionary<String, String> attachmentIds = new Dictionary<string, string>();
            // References without a file name are skipped and keep their AttachedDataID.
            foreach (var doc in files.Where(a => a.Filename != null))
            {
                string f = doc.Filename;
                string submissionFolder = Path.GetDirectoryName(legacySubmissionFileName);
                // Path.Combine returns f unchanged when f is itself rooted, and the folder check
                // below then decides.
                string attachmentPath = Path.Combine(submissionFolder, f);

                // Without an attachment repository nothing is saved, no file is reported missing
                // and AttachedDataID is left as it was.
                if (attachmentRepo != null)
                {
                    // A path that resolves outside the legacy folder, such as one climbing up with
                    // "..", is not saved; it is logged, reported as missing and cached as null, so
                    // later references to the same path get null without a repeat warning.
                    if (!attachmentIds.ContainsKey(attachmentPath) && !IsInsideFolder(submissionFolder, attachmentPath))
                    {
                        LoggingWrapper.Warn(String.Format("Attachment file {0} is outside the submission folder", f));
                        if (!missingAttachments.Contains(f))
                            missingAttachments.Add(f);
                        attachmentIds[attachmentPath] = null;
                    }
                    else if (!attachmentIds.ContainsKey(attachmentPath))
                    {
                        try
                        {
                            using (var manager = new AttachmentManager(attachmentRepo))
                            {
                                // Each distinct path is saved once; every reference naming that
                                // path shares the stored ID.
                                attachmentIds[attachmentPath] = manager.SaveAttachment(attachmentPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed save is logged and reported as missing, and the path is
                            // cached as null; the loop goes on with the next reference.
                            LoggingWrapper.Warn(String.Format("Could not load attachment file {0}", f), ex);
                            if (!missingAttachments.Contains(f))
                                missingAttachments.Add(f);
                            attachmentIds[attachmentPath] = null;
                        }
                    }

                    // Every reference with a file name gets the cached ID, or null when its file
                    // was refused or failed.
                    doc.AttachedDataID = attachmentIds[attachmentPath];
                }
            }
            return missingAttachments;
        }

        /// <summary>
        /// Both paths are made absolute and compared as a case-insensitive prefix. The trailing
        /// separator stops a sibling such as "data2" from passing as inside "data", and an empty
        /// folder means the current directory. Any exception from path resolution gives false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string root = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Every entry gets its subfields instantiated first, even when no plugin is found; entries
        /// is enumerated twice, here and by the factory. Declarations are created only when the
        /// plugin manager is initialized and a plugin exists for the submission's template code;
        /// otherwise the submission is left unchanged.
        /// </summary>
        public static void AddEntriesToSubmission(PR3Submission submission, IEnumerable<PR3Entry> entries)
        {
            foreach (PR3Entry entry in entries)
            {
                InstantiateSubfields(entry);
            }

            if (PluginManager.IsInitialized && (PluginManager.Current.GetPlugin(submission.DataTemplateCode) != null))
            {
                // The factory places the entries into declarations; the refresh then runs before
                // renumbering, unlike in InitializeSubmission.
                PluginManager.Current.GetPlugin(submission.DataTemplateCode).ObjectFactory.CreateDeclarations(submission, entries);
                submission.RefreshChildObjectData();
                submission.RenumberDeclarations();
                submission.RenumberEntries();
            }
        }

        /// <summary>
        /// Creates an update entry from an existing one: a clone with a new ID, linked to the old
        /// entry by PreviousEntryID, by a one-level deep copy in PreviousEntry and by a single
        /// update reference. The plugin, when given, gets the final say.
        /// </summary>
        public static PR3Entry InitializeUpdateEntry(PR3Entry entryToUpdate, DataTemplatePluginBase plugin)
        {
            //clone the entry
            PR3Entry entry = CloneEntry(entryToUpdate, true);

            //point the previous id reference at the old id
            entry.PreviousEntryID = entryToUpdate.InternalID;

            //initialize the new one as a copy
            var previous = DataObjectInitializer.DeepCopyEntry(entryToUpdate);

            // The copy keeps the old entry's InternalID, since DeepCopyEntry generates none;
            // clearing its PreviousEntry keeps the chain one level deep.
            if (previous != null)
            {
                //detach the copy's previous so we don't keep cloning recursively
                previous.PreviousEntry = null;
                entry.PreviousEntry = previous;
            }

            // The new entry counts as a non-legacy update that still needs work, is not final and
            // has no creation time yet.
            entry.LegacyImport = false;
            entry.EntryType = PR3EntryType.Update;
            entry.Status = PR3EntryStatus.UpdateRequired;
            entry.FinalReport = false;
            entry.Created = null;

            //If this entry points to a reference, remove those references (but only the reference
            //type -- a daughter entry might point to other references.
            foreach (PR3Reference r in entry.References.Where(r => r.ReferenceType == PR3ReferenceType.Update).ToArray())
            {
                entry.References.Remove(r);
            }

            //Add a ref to the previous entry
            entry.References.Add(new PR3Reference() { ReferenceType = PR3ReferenceType.Update, InternalID = entryToUpdate.InternalID });

            // The plugin is optional; with null the entry is returned as built here.
            if (plugin != null)
            {
                plugin.FinalizeUpdateEntry(entry);
            }

            return entry;
        }

        /// <summary>
        /// Rebuilds the target's declarations in the order of the source's declarations and
        /// overlays the source's values onto them. A plugin must exist for the target's template
        /// code, since its factory is used straight away. Example: target A(k1), A(k2), B and
        /// source A(k1), C, with C a standard article, end as A(k1) overlaid, a new C, then A(k2)
        /// and B unchanged.
        /// </summary>
        public static void FinalizeUpdateSubmission(PR3Submission target, PR3Submission source)
        {
            var plugin = PluginManager.Current.GetPlugin(target.DataTemplateCode);
            // The standard declaration articles for the target's submission article decide which
            // missing declarations may be created anew.
            var srcArticles = plugin.ObjectFactory.GetDeclarationArticlesForSubmission(target.APArticle);
            // Submission-level values are overlaid first; the declaration list is then taken as it
            // stands after that copy.
            PerformUpdateSubmissionCopy(target, source);

            // Declarations are taken out of this snapshot as they are matched; whatever remains is
            // appended at the end.
            var declarations = new List<PR3Declaration>(target.Declarations);
            var matchKeys = new List<String>();

            //clear the current collection, then re-initialize it using the default declarations as a base
            target.Declarations.Clear();
            // Source declarations are visited in order, so the target's new order follows the
            // source.
            foreach (var srcDec in source.Declarations)
            {
                //Try to find exact Matches
                var exactMatches = declarations.Where(d => d.APArticle == srcDec.APArticle).ToList();
                if (exactMatches.Count == 0)
                {
                    // This only sees declarations added earlier in this loop, so an article gets
                    // at most one newly created declaration.
                    if (target.Declarations.Any(d => d.APArticle == srcDec.APArticle))
                        continue;

                    //not one of the standard articles, so don't revert it to a default
                    if (!srcArticles.Any(ai => ai.ID == srcDec.APArticle))
                        continue;

                    //if exact Match not found, initialize a new one that matches the "new" article
                    var dec = InitializeDeclaration(target, plugin, srcDec.APArticle);
                    PerformUpdateSubmissionCopy(dec, srcDec);
                    target.Declarations.Add(dec);
                }
                else
                {
                    //found at least one exact Match based on Article, so overlay into the instances
                    //that also have the MatchKey from source
                    exactMatches = exactMatches.Where(d => d.MatchKey == srcDec.MatchKey).ToList();

                    // When declarations of the article exist but none has the source's MatchKey,
                    // nothing is added here and they stay in the leftovers.
                    foreach (var em in exactMatches)
                    {
                        PerformUpdateSubmissionCopy(em, srcDec);
                        target.Declarations.Add(em);
                        declarations.Remove(em);
                    }
                }

                matchKeys.Add(srcDec.APArticle);
            }
            //add any remaining declarations from the default
            foreach (PR3Declaration d in declarations)
            {
                target.Declarations.Add(d);
            }
            // Renumbering and refresh follow the rebuild, and the plugin hook runs last on the
            // finished target.
            target.RenumberDeclarations();
            target.RenumberEntries();
            target.RefreshChildObjectData();

            if (plugin != null)
            {
                plugin.FinalizeUpdateSubmission(target);
            }
        }

        /// <summary>
        /// Overlays source onto target by reflection. Only types with the exportable-class
        /// attribute are handled, and within them only exportable fields without the ignore
        /// attribute. Scalars are assigned, simple collections get a new list, structured
        /// collections are rebuilt element by element, and a single structured value is copied into
        /// the target's existing object. A null target or source does nothing.
        /// </summary>
        private static void PerformUpdateSubmissionCopy(object target, object source)
        {
            if (target == null || source == null)
                return;

            var targetType = target.GetType();
            var attr = AttributeCache.GetAttribute<PR3ExportableClassAttribute>(targetType);
            if (attr == null)
                return;

            PropertyInfo[] properties = targetType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
            foreach (PropertyInfo pi in properties)
            {
                var exportAttr = AttributeCache.GetAttribute<PR3ExportableFieldAttribute>(pi);
                if (exportAttr != null)
                {
                    if (String.IsNullOrWhiteSpace(exportAttr.ElementName))
                    {
                        // A blank element name on the attribute object is filled with the property
                        // name.
                        exportAttr.ElementName = pi.Name;
                    }

                    //skip the property if it has the IgnoreInSubmissionUpdate attribute
                    if (AttributeCache.GetAttribute<IgnoredInSubmissionUpdateAttribute>(pi) != null)
                        continue;

                    // The target's PropertyInfo reads the source, so the source must be an
                    // instance of the type declaring the property.
                    var srcVal = pi.GetValue(source, null);
                    switch (exportAttr.Structure)
                    {
                        case XmlExportStructure.PreviousEntryContainer:
                            //skip it!
                            break;
                        case XmlExportStructure.Attribute:
                        case XmlExportStructure.ElementCData:
                        case XmlExportStructure.SingleValueElement:
                            //copy the value.
                            pi.SetValue(target, srcVal, null);
                            break;
                        case XmlExportStructure.ElementCDataCollection:
                        case XmlExportStructure.SingleValueElementCollection:
                            //create a new list, and copy the values, as for a wrapper type
                            SetListProperty(target, pi, srcVal as IEnumerable);
                            break;
                        case XmlExportStructure.StructuredElement:
                            // A null structured value is not IEnumerable, so it goes to the
                            // recursive call, which returns at once and leaves the target's value.
                            if (srcVal is IEnumerable)
                            {
                                // The target's list is replaced by new element objects rather than
                                // the source's own.
                                PerformUpdateSubmissionCopyElementList(target, pi, srcVal as IEnumerable);
                            }
                            else
                                PerformUpdateSubmissionCopy(pi.GetValue(target, null), srcVal);

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new list of the property's generic type and adds one new element per source
        /// item, created with the element type's parameterless constructor and filled by
        /// PerformUpdateSubmissionCopy. Only exportable fields carry over, and elements are built
        /// from the declared element type, not the items' runtime types.
        /// </summary>
        private static void PerformUpdateSubmissionCopyElementList(object target, PropertyInfo property, IEnumerable valuesList)
        {
            var genArg = property.PropertyType.GetGenericArguments()[0];
            var c = genArg.GetConstructors().Where(con => con.GetParameters().Length == 0).FirstOrDefault();

            var listType = property.PropertyType.GetGenericTypeDefinition().MakeGenericType(genArg);
            var listObj = listType.GetConstructor(new Type[] { }).Invoke(new object[] { });
            var addMethod = listType.GetMethod(METHOD_ADD, BindingFlags.Instance | BindingFlags.Public);

            var structAttr = AttributeCache.GetAttribute<PR3ExportableClassAttribute>(genArg);
            foreach (var o in valuesList)
            {
                var v = c.Invoke(new object[] { });
                PerformUpdateSubmissionCopy(v, o);

                addMethod.Invoke(listObj, new object[] { v });
            }
            // The target's list is replaced even when the source is empty, leaving an empty list.
            property.SetValue(target, listObj, null);
        }

        /// <summary>
        /// Creates a new instance of the property's own collection type and adds the source items
        /// to it; the items themselves are shared, not copied. The property type needs a public
        /// parameterless constructor and an Add method taking its first generic argument.
        /// </summary>
        private static void SetListProperty(object obj, PropertyInfo property, IEnumerable valuesList)
        {
            if (valuesList == null)
                return;

            var listObj = property.PropertyType.GetConstructor(new Type[] { }).Invoke(new object[] { });

            var srcType = valuesList.GetType().GetGenericArguments()[0];
            var addMethod = property.PropertyType.GetMethod(METHOD_ADD, new Type[] { property.PropertyType.GetGenericArguments()[0] });
            foreach (var o in valuesList)
            {
                addMethod.Invoke(listObj, new object[] { o });
            }
            if (listObj != null)
                property.SetValue(obj, listObj, null);
        }

        /// <summary>
        /// Turns an update entry back into its previous state: three fields are copied outright,
        /// then every writable exportable field that is not Internal-level and lacks the
        /// DoesNotRevert attribute. References are then rebuilt from the previous entry. Nothing
        /// happens without an entry or a previous entry.
        /// </summary>
        public static void RevertUpdateEntryToNoChange(PR3Entry entry)
        {
            if (entry == null || entry.PreviousEntry == null)
                return;

            PR3Entry previousEntry = entry.PreviousEntry;

            entry.FinalReport = false;

            // Copied before the reflective pass, so these three take the previous values whatever
            // that pass does.
            entry.State = previousEntry.State;
            entry.INFCIRC = previousEntry.INFCIRC;
            entry.DeclarableComments = previousEntry.DeclarableComments;

            var propertyNames = typeof(PR3Entry).GetProperties().Select(pi => pi.Name).ToArray();

            // Properties come from the entry's runtime type but are read from previousEntry; a
            // type mismatch ends in a logged TargetException.
            foreach (var propInfo in entry.GetType().GetProperties())
            {
                if (AttributeCache.GetAttribute<DoesNotRevertAttribute>(propInfo) == null)
                {
                    if (propInfo.CanWrite)
                    {
                        //copy the property from the previous value
                        var exportAttr = AttributeCache.GetAttribute<PR3ExportableFieldAttribute>(propInfo);
                        if (exportAttr != null)
                        {
                            // Internal-level fields keep the entry's own values.
                            if (exportAttr.ExportLevel != ExportLevel.Internal)
                            {
                                // Each failing property is logged and skipped, so one bad property
                                // does not stop the revert.
                                try
                                {
                                    var val = propInfo.GetValue(previousEntry, null);
                                    propInfo.SetValue(entry, val, null);
                                }
                                catch (ArgumentException ex)
                                { LoggingWrapper.Warn("Could not revert entry value to previous value on property " + propInfo.Name, ex); }
                                catch (TargetException ex)
                                { LoggingWrapper.Warn("Could not revert entry value to previous value on property " + propInfo.Name, ex); }
                                catch (TargetParameterCountException ex)
                                { LoggingWrapper.Warn("Could not revert entry value to previous value on property " + propInfo.Name, ex); }
                                catch (MethodAccessException ex)
                                { LoggingWrapper.Warn("Could not revert entry value to previous value on property " + propInfo.Name, ex); }
                                catch (TargetInvocationException ex)
                                { LoggingWrapper.Warn("Could not revert entry value to previous value on property " + propInfo.Name, ex); }
                            }
                        }

                    }
                }
            }

            //also need to retain any pointers to daughter entries
            foreach (var o in entry.References.Where(r => r.ReferenceType != PR3ReferenceType.Update || r.InternalID != entry.PreviousEntryID).ToList())
            {
                //remove special references added for the update entry
                entry.References.Remove(o);
            }

            // By this point only the update reference pointing at PreviousEntryID is left; the
            // previous entry's non-update references are then added as CloneObject copies, so the
            // two entries do not share reference objects.
            foreach (var reference in previousEntry.References)
            {
                if (reference.ReferenceType != PR3ReferenceType.Update)
                {
                    //we should only add non-update references (i.e., daughters) but we want to make sure we don't accidentally
                    //add any references that are "previous update entries", so we are filtering them
                    PR3Reference r = CloneObject(reference, reference.GetType()) as PR3Reference;
                    // A copy that does not come back as a PR3Reference is skipped.
                    if (r != null)
                    {
                        entry.References.Add(r);
                    }
                }
            }
        }
    }
}
