/*
 * Loads the ModelAP plug-in the way the startup tasks do and checks what it adds to the program:
 * its article lists, help pages, saving and search, validation rules, legacy text import, due
 * dates and reporting periods, and transfer packages. The constructor builds a fresh SQLite
 * database, search index and plugins folder under a temporary directory. It then loads the plug-in
 * through PluginManager, or builds it by hand with AddWithoutEditors when that load fails. It also
 * registers the plug-in's lookups and search analyzers and points the static initializers at the
 * repository. Dispose undoes that static state, because each test, and StartupTasksTests, sets up
 * these singletons again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Storage.DataSources;
using Teltera.SG.ProtocolReporter3.Startup;
using Xunit;

namespace Teltera.SG.ProtocolReporter3.Tests
{
    /// <summary>The ModelAP plug-in (006), loaded from plugins\ by PluginManager as LoadPluginsTask loads it, with the data and search wiring of the startup tasks.</summary>
    [Collection("Singletons")]
    public class ModelAPPluginTests : IDisposable
    {
        /// <summary>
        /// Ns is the namespace prefix that AddWithoutEditors puts before short type names, so
        /// "ModelAPDataTemplate" becomes Ns + "ModelAPDataTemplate".
        /// </summary>
        const string ModelAP = "ModelAP", Ns = "Teltera.SG.ProtocolReporter3.Data.ModelAP.";
        /// <summary>
        /// The plug-in's build path comes from this test assembly's metadata under the key
        /// "ModelAPPlugin"; Single throws if no attribute, or more than one, has that key.
        /// </summary>
        static readonly string PluginFile = typeof(ModelAPPluginTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ModelAPPlugin").Value;
        /// <summary>
        /// Type.GetType with an assembly-qualified name returns null when PresentationFramework
        /// cannot be loaded; several tests choose what they expect from this flag.
        /// </summary>
        static readonly bool HasWpf = Type.GetType("System.Windows.Controls.TabItem, PresentationFramework") != null;

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own temporary
        /// directory and with it its own database, index and plugins folder.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        readonly DataTemplatePluginBase _plugin;

        /// <summary>
        /// Order matters: the repository and search index must exist before the plug-in registers
        /// analyzers, and before DataObjectInitializer and DefaultDateInitializer are given the
        /// repository.
        /// </summary>
        public ModelAPPluginTests()
        {
            DataRepository.Initialize(new SqliteSource(Path.Combine(_dir, "data", "test.sqlite")));
            SearchManager.Initialize(Path.Combine(_dir, "search"));
            var plugins = Directory.CreateDirectory(Path.Combine(_dir, PluginManager.PLUGINS_DIRECTORY)).FullName;
            // PluginManager scans only the folder it is given, so the built plug-in is copied into
            // the temporary plugins folder first.
            File.Copy(PluginFile, Path.Combine(plugins, Path.GetFileName(PluginFile)));
            // ModelAP is the second argument, and the first test expects it back as DefaultPlugin.
            PluginManager.Initialize(plugins, ModelAP);
            // GetPlugin returns null when the plug-in failed to load (as without WPF); the copied
            // file is then loaded directly and the template is assembled by reflection.
            _plugin = PluginManager.Current.GetPlugin(ModelAP) ?? AddWithoutEditors(Assembly.LoadFrom(Path.Combine(plugins, Path.GetFileName(PluginFile))));
            // InitializePluginsTask and InitializeHelperClassesTask.
            LookupManager.Initialize();
            // This relies on LookupManager having been initialized on the line above.
            _plugin.RegisterLookupTables();
            SearchManager.Current.RegisterSearchAnalyzer(_plugin.CreateSearchAnalyzers().ToArray());
            // The same repository goes in both arguments; Dispose sets both back to null.
            DataObjectInitializer.Initialize(DataRepository.Current, DataRepository.Current);
            DefaultDateInitializer.Initialize(DataRepository.Current);
        }

        /// <summary>
        /// Without WPF (the tests run on .NET alone) neither the plug-in's editor types nor its constructor, which makes the
        /// WPF editor factory, can load: the template is set up here as that constructor sets it up, less the editor factory.
        /// </summary>
        internal static DataTemplatePluginBase AddWithoutEditors(Assembly assembly)
        {
            // GetUninitializedObject makes the instance without running any constructor, so every
            // property below stays at its default until Set assigns it.
            var plugin = (DataTemplatePluginBase)RuntimeHelpers.GetUninitializedObject(assembly.GetType(Ns + "ModelAPDataTemplate"));
            // Creates a plug-in type by its short name, and Activator picks the constructor that
            // matches args; if the name is not found, GetType returns null and CreateInstance
            // throws.
            object New(string type, params object[] args) => Activator.CreateInstance(assembly.GetType(Ns + type), args);
            // The properties are looked up on DataTemplatePluginBase, where they are declared, not
            // on the plug-in's own type.
            void Set(string property, object value) => typeof(DataTemplatePluginBase).GetProperty(property).SetValue(plugin, value);
            Set("Info", new DataTemplateInfo(ModelAP, "Model Additional Protocol", Ns + "teltera-logo.jpg"));
            // The factory and the other parts built with plugin as an argument get this half-built
            // instance, whose remaining properties are filled in below.
            Set("ObjectFactory", New("ModelAPObjectFactory", plugin));
            Set("LegacyDataObjectFactory", New("ModelAPLegacyDataObjectFactory", plugin));
            // The component configuration nests two services: a submission service built from the
            // submission editor and default date configuration factories, and an entry service
            // built from the entry editor columns factory.
            Set("ComponentConfiguration", New("ModelAPComponentConfiguration", New("SubmissionService", New("SubmissionEditorConfigurationFactory"), New("DefaultDateConfigurationFactory")), New("EntryService", New("EntryEditorColumnsFactory"))));
            Set("HelpService", new HelpService((IComponentHelpFactory)New("ModelAPComponentHelpFactory")));
            Set("TemplateValidator", New("ModelAPValidator", plugin));
            // PluginAssembly holds the loaded assembly's name, taken from the copy in the plugins
            // folder.
            Set("PluginAssembly", assembly.GetName());
            Set("ReportConfiguration", New("ModelAPReports"));
            ((ICollection<DataTemplatePluginBase>)typeof(PluginManager).GetField("_plugins", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PluginManager.Current)).Add(plugin);
            return plugin;
        }

        /// <summary>
        /// Each guard lets Dispose run even if the constructor failed before that singleton was
        /// initialized.
        /// </summary>
        public void Dispose()
        {
            DataObjectInitializer.Initialize(null, null);
            DefaultDateInitializer.Initialize(null);
            if (SearchManager.IsInitialized) SearchManager.Current.Dispose();
            if (DataRepository.IsInitialized) DataRepository.Current.Dispose();
        }

        /// <summary>
        /// This reuses the unit of work that the storage tests use, so saves go through
        /// DataRepository.Current.
        /// </summary>
        static UnitOfWork NewUnitOfWork() => DataStorageTests.NewUnitOfWork();

        /// <summary>A 2.a.(i) entry with every field its rules require.</summary>
        PR3Entry NewEntry2a1(string description)
        {
            // The entry is dynamic because Description, FuelCycleStages and Locations belong to
            // the plug-in's entry type, which the test does not compile against.
            dynamic entry = DataObjectInitializer.InitializeEntry(_plugin, "2.a.(i)");
            entry.LocalID = "RD-1";
            entry.Description = description;
            // A fuel cycle stage and a location are the fields the 2.a.(i) rules require beyond
            // the description; later tests read them back by index 0.
            entry.FuelCycleStages.Add("Reactor");
            entry.Locations.Add(new PR3Location { Name = "Institute of Physics", Building = "Hall 3" });
            // The dynamic value is converted to PR3Entry at run time, so a wrong article type
            // fails here.
            return entry;
        }

        [Fact]
        public void PluginLoadsFromThePluginsFolderAndListsItsArticles()
        {
            // Where WPF is present (the program) nothing fails; here only the plug-in's WPF types do.
            if (HasWpf) Assert.Empty(PluginManager.Current.FailedPlugins);
            else Assert.All(PluginManager.Current.FailedPlugins, f => Assert.Equal(Path.GetFileName(PluginFile), Path.GetFileName(f.Name)));
            Assert.Equal(ModelAP, PluginManager.Current.DefaultPlugin.Info.ID);
            Assert.Equal("Model Additional Protocol", _plugin.Info.DisplayName);

            var factory = _plugin.ObjectFactory;
            // Counts are fixed by the plug-in: 19 entry articles and 14 declaration articles.
            Assert.Equal(19, factory.GetEntryArticles().Length);
            Assert.Contains(factory.GetEntryArticles(), a => a.ID == "2.a.(v) State Total" && !string.IsNullOrEmpty(a.DisplayName));
            Assert.Equal(14, factory.GetDeclarationArticles().Length);
            // The submission articles are compared in order; later tests rely on it, for example
            // subs[1] being 3.b.
            Assert.Equal(new[] { "3.a", "3.b", "3.c", "3.d", "3.e", "3.f", "3.g", "Response to Agency Request", "General" }, factory.GetSubmissionArticles().Select(a => a.ID));
            // Only two entry articles are offered for a 2.a.(vi) declaration inside a 3.c
            // submission.
            Assert.Equal(new[] { "2.a.(vi)(b)", "2.a.(vi)(c)" }, factory.GetEntryArticlesForDeclaration("2.a.(vi)", "3.c").Select(a => a.ID));
        }

        /// <summary>
        /// LoadHelpTask and BuildHelpTask (less HelpViewer, a window): the program's and the plug-in's topics are built into
        /// pages and the contents, and the summaries come back for the tooltips.
        /// </summary>
        [Fact]
        public void HelpIsBuiltFromTheProgramAndThePluginWithContentsAndTooltips()
        {
            // StartupContext's constructor takes a WPF window, so the context is made without it
            // and only the data folder is set, which LoadHelpTask needs.
            var ctx = (StartupContext)RuntimeHelpers.GetUninitializedObject(typeof(StartupContext));
            ctx.ApplicationDataFolder = _dir;
            new LoadHelpTask().DoWork(ctx);
            // BuildContent is the BuildHelpTask step that does not open the HelpViewer window.
            HelpCompiler.Current.BuildContent();

            // F1 in the main window and in the editor of a 2.a.(i) entry. Pages lie in a folder per template code,
            // written in lower case (the same folder on Windows).
            var help = Path.Combine(_dir, "help");
            // The help lookup returns a nullable value; .Value throws if the plug-in has no topic
            // for the article.
            var entryHelp = _plugin.HelpService.GetEntryEditorHelpTopic("2.a.(i)").Value;
            Assert.Equal(("Entry2a1EditorAll", ModelAP), (entryHelp.TopicID, entryHelp.TemplateCode));
            Assert.Contains("<h1>Data Manager</h1>", File.ReadAllText(Path.Combine(help, "__General__", "DataManagerGeneral.html")));
            // The folder is written in lower case ("modelap") while the table of contents links
            // "/ModelAP/"; the two match on a case-insensitive file system.
            Assert.Contains("R&D Project Details", File.ReadAllText(Path.Combine(help, "modelap", "Entry2a1EditorAll.html")));
            var toc = File.ReadAllText(Path.Combine(help, "toc.html"));
            Assert.Contains("/__General__/DataManagerGeneral.html", toc);
            Assert.Contains("/ModelAP/Entry2a1EditorAll.html", toc);
            Assert.True(File.Exists(Path.Combine(help, "searchdata.js")));

            // The header of the first tab of a 2.a.(i) entry (HELP_ENTRY2A1_TAB1) shows its topic's summary as its tooltip.
            var tab = HelpIdentifier.Parse("Entry2a1Editor1;ModelAP").Value;
            Assert.Contains("fuel cycle stages", HelpCompiler.Current.GetSummary(tab.TemplateCode, tab.TopicID).Summary);
        }

        [Fact]
        public void SubmissionsOfEachTypeTakeEntriesThatAreReadBackAndFoundByTheirArticleFields()
        {
            // One submission is made for each submission article, so the list follows the order
            // checked in the first test.
            var subs = _plugin.ObjectFactory.GetSubmissionArticles().Select(a => DataObjectInitializer.InitializeSubmission(_plugin, a.ID, true)).ToList();
            // Each new submission carries the template code and an InternalID that parses as a
            // GUID.
            Assert.All(subs, s => Assert.Equal((ModelAP, true), (s.DataTemplateCode, Guid.TryParse(s.InternalID, out _))));
            var sub = subs[1];
            Assert.Equal("3.b", sub.APArticle);
            var entries = new[] { NewEntry2a1("Zirconium cladding trials"), DataObjectInitializer.InitializeEntry(_plugin, "2.b.(i)") };
            // AddEntriesToSubmission makes one declaration per entry article, here 2.a.(i) and
            // 2.b.(i), in the order given.
            DataObjectInitializer.AddEntriesToSubmission(sub, entries);
            Assert.Equal(new[] { "2.a.(i)", "2.b.(i)" }, sub.Declarations.Select(d => d.APArticle));
            // The using block disposes the unit of work before the reader below opens the
            // database.
            using (var unit = NewUnitOfWork()) unit.SaveSubmission(sub);

            // Reading back through a new SubmissionReader checks that the plug-in types are
            // rebuilt from storage: the entries come back as Entry2a1 and Entry2b1, not as a base
            // type.
            using (var reader = new SubmissionReader(DataRepository.Current))
            {
                var back = reader.GetSubmissionById(sub.InternalID);
                Assert.Equal(new[] { "Entry2a1", "Entry2b1" }, back.Declarations.SelectMany(d => d.Entries).Select(e => e.GetType().Name));
                dynamic entry = back.Declarations[0].Entries[0];
                Assert.Equal(("Zirconium cladding trials", "Reactor", "Institute of Physics"), ((string)entry.Description, (string)entry.FuelCycleStages[0], (string)entry.Locations[0].Name));
            }
            // The search is lower case while the description is "Zirconium cladding trials", so
            // the match ignores case; the hit is on the entry, not the submission.
            Assert.Contains(SearchManager.Current.Search("zirconium"), r => r.InternalID == entries[0].InternalID);
        }

        [Fact]
        public void CompleteEntry2a1HasNoErrorAndABlankDescriptionGivesItsMessage()
        {
            var entry = NewEntry2a1("Neutron scattering studies");
            using (var manager = new ValidationManager(DataRepository.Current))
            {
                Assert.DoesNotContain(manager.ValidateEntry(entry), r => r.MessageType == ValidationMessageType.Error);
                ((dynamic)entry).Description = " ";
                var error = Assert.Single(manager.ValidateEntry(entry), r => r.MessageType == ValidationMessageType.Error);
                Assert.Equal(("Description", "Description is blank."), (error.FieldPath, error.MessageText));
            }
        }

        [Fact]
        public void LocationChangeWithOneOfItsFourQuantitiesHasNoQuantityError()
        {
            var entry = DataObjectInitializer.InitializeEntry(_plugin, "2.a.(viii) Location Change");
            ((dynamic)entry).QuantityHEU = new PR3Quantity { Value = 1.5m, UnitOfQuantity = "kg" };
            using (var manager = new ValidationManager(DataRepository.Current))
                Assert.DoesNotContain(manager.ValidateEntry(entry), r => r.FieldPath.StartsWith("Quantit") && r.MessageType == ValidationMessageType.Error);
        }

        [Fact]
        public void SubmissionWhoseDeclarationNumbersOverlapASavedOneOfItsStateGetsTheOverlapWarning()
        {
            // Both calls build the same submission (same state, state code and initial declaration
            // number 1); the first is saved, and the second is validated against it.
            PR3Submission NewSubmission()
            {
                var sub = DataObjectInitializer.InitializeSubmission(_plugin, "3.a", true);
                (sub.State, sub.StateCode, sub.InitialDeclarationNumber) = ("Ruritania", "RU", 1);
                DataObjectInitializer.AddEntriesToSubmission(sub, new[] { NewEntry2a1("Neutron scattering studies") });
                return sub;
            }
            using (var unit = NewUnitOfWork()) unit.SaveSubmission(NewSubmission());
            using (var manager = new ValidationManager(DataRepository.Current))
                Assert.Contains(manager.ValidateSubmission(NewSubmission()), r => r.FieldPath == "Declarations" && r.MessageType == ValidationMessageType.Warning && r.MessageText.Contains("Ruritania state (RU)"));
        }

        [Fact]
        public void Entry2a7IntendedUseCodeMissingFromThePluginsExemptionsLookupGivesAWarning()
        {
            // The plug-in's own lookup file table, under the name its 2.a.(vii) rule checks.
            var table = _plugin.CreateLookupFileTables().Single(t => t.ID == "Model IntendedUseCodes-Exemptions");
            // The table gets one row whose Value is "E1", so "E9" is not in it.
            table.LookupData = new[] { new Dictionary<string, string> { { "Value", "E1" } } };
            // The lookup must be loaded into LookupManager before validation, because the
            // 2.a.(vii) rule reads the table by its ID.
            LookupManager.Current.LoadLookupFile(new LookupFile { LookupLists = new[] { table } }, 0);
            var entry = DataObjectInitializer.InitializeEntry(_plugin, "2.a.(vii)");
            using (var manager = new ValidationManager(DataRepository.Current))
            {
                ((dynamic)entry).IntendedUseCode = "E9";
                var warning = Assert.Single(manager.ValidateEntry(entry), r => r.FieldPath == "IntendedUseCode" && r.MessageType == ValidationMessageType.Warning);
                Assert.Equal("Intended use code was not found in lookup list.", warning.MessageText);
                ((dynamic)entry).IntendedUseCode = "E1";
                // With "E1" the field gives no message at all, not even a warning.
                Assert.DoesNotContain(manager.ValidateEntry(entry), r => r.FieldPath == "IntendedUseCode");
            }
        }

        [Fact]
        public void LegacyTextFileIsImportedIntoASubmissionWithItsEntries()
        {
            // Fields are separated by backslashes (a verbatim string keeps them literal) under a
            // header row. The row with Entry 0 holds the declaration's INFCIRC number, dates and
            // comments; rows 1 and 2 become entries.
            var text = @"Protocol Article\Declaration Number\Entry\INFCIRC Number\Start Date\End (as of) Date\Location\General Description\Comments
2.a.(i)\7\0\540\2023-01-01\2023-12-31\\\Two projects
2.a.(i)\7\1\540\\\Lab 3, Institute of Physics\Neutron scattering studies\
2.a.(i)\7\2\540\\\Hot cell 2\Isotope separation\Second year
";
            var legacy = _plugin.LegacyDataObjectFactory;
            var old = legacy.LegacyImport.ImportLegacySubmission(LegacyImportBase.DELIMITED_TEXT_SPEC, "pr2.txt", new MemoryStream(Encoding.UTF8.GetBytes(text)));
            // The transform sets the given draft statuses and parses dates with the invariant
            // culture.
            var sub = legacy.LegacyTransform.TransformLegacySubmission(old, PR3SubmissionStatus.Draft, PR3EntryStatus.Draft, CultureInfo.InvariantCulture);

            // The submission takes its initial declaration number from the Declaration Number
            // column, 7; its article comes out as "General".
            Assert.Equal((ModelAP, "General", 7), (sub.DataTemplateCode, sub.APArticle, sub.InitialDeclarationNumber));
            var declaration = Assert.Single(sub.Declarations);
            Assert.Equal(("2.a.(i)", "540", new DateTime(2023, 1, 1), new DateTime(2023, 12, 31), "Two projects"),
                (declaration.APArticle, declaration.INFCIRC, declaration.ReportingPeriodStart, declaration.ReportingPeriodEnd, declaration.DeclarableComments));
            Assert.Equal(new[] { "Entry2a1", "Entry2a1" }, declaration.Entries.Select(e => e.GetType().Name));
            dynamic first = declaration.Entries[0], second = declaration.Entries[1];
            // The legacy Location text lands in the location's Address, not its Name, and each
            // entry keeps declaration number 7.
            Assert.Equal(("Neutron scattering studies", "Lab 3, Institute of Physics", 7), ((string)first.Description, (string)first.Locations[0].Address, (int?)first.DeclarationNumber));
            Assert.Equal(("Isotope separation", "Second year", PR3EntryStatus.Draft), ((string)second.Description, (string)second.DeclarableComments, (PR3EntryStatus)second.Status));
        }

        [Fact]
        public void LegacyStateTotalOperationAnd2a7IntendedUseCodeAreTakenFromTheirOwnLookups()
        {
            var tables = _plugin.CreateLookupFileTables().Where(t => t.ID == "Model StateTotalOperations" || t.ID == "Model IntendedUseCodes-Exemptions").ToList();
            // The operations table gets the row "Refining" and the exemptions table gets "E1",
            // matching the values in the text below.
            tables.ForEach(t => t.LookupData = new[] { new Dictionary<string, string> { { "Value", t.ID.EndsWith("Operations") ? "Refining" : "E1" } } });
            LookupManager.Current.LoadLookupFile(new LookupFile { LookupLists = tables }, 0);
            // "total" in the Status column makes the 2.a.(v) entry a state total.
            var text = @"Protocol Article\Declaration Number\Entry\Status\Operation\Intended Use Code
2.a.(v)\1\0\\\
2.a.(v)\1\1\total\Refining\
2.a.(vii)\2\0\\\
2.a.(vii)\2\1\\\E1
";
            var legacy = _plugin.LegacyDataObjectFactory;
            var old = legacy.LegacyImport.ImportLegacySubmission(LegacyImportBase.DELIMITED_TEXT_SPEC, "pr2.txt", new MemoryStream(Encoding.UTF8.GetBytes(text)));
            var sub = legacy.LegacyTransform.TransformLegacySubmission(old, PR3SubmissionStatus.Draft, PR3EntryStatus.Draft, CultureInfo.InvariantCulture);

            dynamic total = sub.Declarations.Single(d => d.APArticle == "2.a.(v)").Entries.Single(), exempted = sub.Declarations.Single(d => d.APArticle == "2.a.(vii)").Entries.Single();
            Assert.Equal(("Entry2a5StateTotal", "Refining", "E1"), ((string)total.GetType().Name, (string)total.Operation, (string)exempted.IntendedUseCode));
        }

        [Fact]
        public void DueDatesOf3bAndDefaultReportingPeriodsFollowThePluginRules()
        {
            // For 3.b, the first period starts the day after the given 2015-03-10 dates and ends
            // on 2015-12-31, and falls due on 2016-05-15. The next period is calendar 2016, due on
            // 2017-05-15.
            var dueDates = new DueDateCalculator(ModelAP).GenerateDueDates(new DateTime(2016, 1, 1), new DateTime(2017, 12, 31), new DateTime(2015, 3, 10), new DateTime(2015, 3, 10));
            Assert.Equal(new (DateTime?, DateTime?, DateTime?)[] { (new DateTime(2016, 5, 15), new DateTime(2015, 3, 11), new DateTime(2015, 12, 31)), (new DateTime(2017, 5, 15), new DateTime(2016, 1, 1), new DateTime(2016, 12, 31)) },
                dueDates.Where(d => d.APArticle == "3.b").Select(d => (d.Date, d.ReportingPeriodStart, d.ReportingPeriodEnd)));

            // Annual (3.b) after the last 3.a/3.b sent, quarterly (3.d) after the last 3.d sent.
            foreach (var (article, declaration, end) in new[] { ("3.b", "2.a.(i)", new DateTime(2023, 12, 31)), ("3.d", "2.a.(ix)", new DateTime(2024, 3, 31)) })
            {
                var sent = DataObjectInitializer.InitializeSubmission(_plugin, article, true);
                sent.Status = PR3SubmissionStatus.SubmittedToAgency;
                // The submission is dated two months after its period ends, which counts as sent
                // once its status is SubmittedToAgency.
                sent.SubmissionDate = end.AddMonths(2);
                var sentDeclaration = DataObjectInitializer.InitializeDeclaration(sent, _plugin, declaration);
                (sentDeclaration.ReportingPeriodStart, sentDeclaration.ReportingPeriodEnd) = (new DateTime(end.Year, end.Month - 2, 1), end);
                sent.Declarations.Add(sentDeclaration);
                using (var unit = NewUnitOfWork()) unit.SaveSubmission(sent);
            }
            var next = DataObjectInitializer.InitializeDeclaration(DataObjectInitializer.InitializeSubmission(_plugin, "3.b", true), _plugin, "2.a.(i)");
            // After the 3.b period ending 2023-12-31, the next annual period is all of 2024.
            Assert.Equal((new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)), (next.ReportingPeriodStart, next.ReportingPeriodEnd));
            next = DataObjectInitializer.InitializeDeclaration(DataObjectInitializer.InitializeSubmission(_plugin, "3.d", true), _plugin, "2.a.(ix)");
            // After the 3.d period ending 2024-03-31, the next quarterly period is 2024-04-01 to
            // 2024-06-30.
            Assert.Equal((new DateTime(2024, 4, 1), new DateTime(2024, 6, 30)), (next.ReportingPeriodStart, next.ReportingPeriodEnd));

            // A last declaration with only its end date still gives the next year.
            var last = new PR3Submission { APArticle = "3.b" };
            last.Declarations.Add(new PR3Declaration { APArticle = "2.a.(i)", ReportingPeriodEnd = new DateTime(2023, 12, 31) });
            // The period comes from the last declaration's end date alone: 2023-12-31 gives
            // 2024-01-01 to 2024-12-31.
            Assert.Equal(new DateTime?[] { new DateTime(2024, 1, 1), new DateTime(2024, 12, 31) }, DefaultDateInitializer.GetDefaultAnnualReportingPeriod("2.a.(i)", last, _plugin));
        }

        [Fact]
        public void TransferPackageRoundTripAndEntryCloneKeepTheArticleFields()
        {
            var sub = DataObjectInitializer.InitializeSubmission(_plugin, "3.a", true);
            DataObjectInitializer.AddEntriesToSubmission(sub, new[] { NewEntry2a1("Fast reactor fuel"), DataObjectInitializer.InitializeEntry(_plugin, "2.a.(iv)") });
            var file = Path.Combine(_dir, "export.pr3");
            // The first package writes the submission into the file at the declarable level, and
            // the second Create below opens the same file to read it back.
            PR3TransferPackage.Create(file, ExportLevel.Declarable, DataRepository.Current, DataRepository.Current, null).DataManager.AddSubmissionToPackage(sub);

            var package = PR3TransferPackage.Create(file, ExportLevel.Declarable, DataRepository.Current, DataRepository.Current, null);
            var errors = new List<XmlImportMessage>();
            // Import messages collect in errors rather than being thrown, so the test checks that
            // the list is empty.
            var back = Assert.Single(package.DataReader.RetrieveAllSubmissions(package.Items, errors));
            Assert.Empty(errors);
            Assert.Equal(sub.Declarations.Select(d => (d.GetType().Name, d.APArticle)), back.Declarations.Select(d => (d.GetType().Name, d.APArticle)));
            Assert.Equal(new[] { "Entry2a1", "Entry2a4" }, back.Declarations.SelectMany(d => d.Entries).Select(e => e.GetType().Name));
            dynamic entry = back.Declarations[0].Entries[0];
            Assert.Equal(("Fast reactor fuel", "Reactor", "Institute of Physics"), ((string)entry.Description, (string)entry.FuelCycleStages[0], (string)entry.Locations[0].Name));

            // The clone gets a new InternalID but keeps the local ID, the description and the
            // location's building.
            var clone = DataObjectInitializer.CloneEntry(sub.Declarations[0].Entries[0]);
            dynamic cloned = clone;
            Assert.NotEqual(sub.Declarations[0].Entries[0].InternalID, clone.InternalID);
            Assert.Equal(("Entry2a1", "RD-1", "Fast reactor fuel", "Hall 3"), (clone.GetType().Name, clone.LocalID, (string)cloned.Description, (string)cloned.Locations[0].Building));
        }
    }
}
