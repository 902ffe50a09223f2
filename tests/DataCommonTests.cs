/*
 * Checks the shared data layer's jobs against a fresh temporary directory: settings that persist,
 * transfer packages, checksums, lookup files and validation. The constructor points DataRepository
 * at a SQLite file there and copies the test assembly into the plugins folder, so PluginManager
 * can load TestTemplatePlugin under the TEST code. Dispose then releases the repository.
 * NewSubmission builds the shared fixture: one submission with two declarations of one entry each,
 * mixing declarable and internal-only fields so the tests can tell which fields travel and which
 * count. The managers are process-wide singletons, so the class joins the "Singletons" collection,
 * and xUnit runs the classes in that collection one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Data.Storage.DataSources;
using Xunit;

namespace Teltera.SG.ProtocolReporter3.Tests
{
    /// <summary>Data template installed from plugins\ for these tests: it makes plain submissions, declarations and entries.</summary>
    public class TestTemplatePlugin : DataTemplatePluginBase
    {
        /// <summary>
        /// The fixtures write this code into DataTemplateCode, and it is also passed to
        /// PluginManager.Initialize, which ties the test data to this plugin.
        /// </summary>
        public const string Code = "TEST";

        public TestTemplatePlugin()
        {
            // The info code has to match Code, because the plugin is looked up by that code.
            Info = new DataTemplateInfo(Code, "Test template", null);
            ObjectFactory = new Factory();
        }

        /// <summary>
        /// The plugin registers no lookup tables and supplies no lookup files or search analyzers,
        /// returning empty arrays, so each lookup test relies only on the tables it registers
        /// itself.
        /// </summary>
        public override void RegisterLookupTables() { }
        public override IEnumerable<LookupFileTable> CreateLookupFileTables() => new LookupFileTable[0];
        public override IEnumerable<FieldAnalyzer> CreateSearchAnalyzers() => new FieldAnalyzer[0];

        /// <summary>
        /// The factory sets only APArticle on each new object, from the article it is given, and
        /// leaves every other field at the object's defaults.
        /// </summary>
        class Factory : DataObjectFactoryBase
        {
            public override PR3Submission InitializeSubmission(string article) => new PR3Submission { APArticle = article };
            public override PR3Declaration InitializeDeclaration(string article) => new PR3Declaration { APArticle = article };
            public override PR3Entry InitializeEntry(string article) => new PR3Entry { APArticle = article };
        }
    }

    /// <summary>Data.Common jobs, wired as the startup tasks wire them.</summary>
    [Collection("Singletons")]
    public class DataCommonTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs the class anew for every test, so each test gets its own directory for
        /// the database, plugins, settings and lookup files.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        public DataCommonTests()
        {
            DataRepository.Initialize(new SqliteSource(Path.Combine(_dir, "data", "test.sqlite")));
            var plugins = Directory.CreateDirectory(Path.Combine(_dir, PluginManager.PLUGINS_DIRECTORY)).FullName;
            // PluginManager is handed only a directory, so the template must be there as a DLL;
            // the test assembly itself contains TestTemplatePlugin.
            File.Copy(typeof(TestTemplatePlugin).Assembly.Location, Path.Combine(plugins, "TestTemplate.dll"));
            PluginManager.Initialize(plugins, TestTemplatePlugin.Code);
        }

        public void Dispose()
        {
            // Checking IsInitialized keeps Dispose from touching Current when the repository was
            // never set up.
            if (DataRepository.IsInitialized) DataRepository.Current.Dispose();
        }

        static PR3Submission NewSubmission()
        {
            // Both DeclarableComments and InternalComments are set, so the package test can see
            // the first travel and the second stay out at Declarable level; ObjectTitle is
            // expected to be dropped as well.
            var sub = new PR3Submission { InternalID = Guid.NewGuid().ToString(), ObjectTitle = "Annual report", DataTemplateCode = TestTemplatePlugin.Code, APArticle = "2.a", State = "Ruritania", StateCode = "RU", Status = PR3SubmissionStatus.ReadyForAgency, SubmissionDate = new DateTime(2024, 5, 1), DeclarableComments = "For the state", InternalComments = "Not for the state" };
            for (int i = 1; i <= 2; i++)
            {
                // No DeclarationNumber is set here, yet the package test expects 1 and 2 back, so
                // the package numbers declarations in list order.
                var decl = new PR3Declaration { InternalID = Guid.NewGuid().ToString(), DataTemplateCode = TestTemplatePlugin.Code, APArticle = "2.a.(i)", INFCIRC = "540", ReportingPeriodStart = new DateTime(2023, 1, 1), ReportingPeriodEnd = new DateTime(2023, 12, 31), DeclarableComments = "Declaration " + i };
                // Each declaration i (1 and 2) holds one entry with LocalID "E-i" and title "Hot
                // cell i", both of which the checksum and search checks use.
                decl.Entries.Add(new PR3Entry { InternalID = Guid.NewGuid().ToString(), DataTemplateCode = TestTemplatePlugin.Code, APArticle = "2.a.(i)", LocalID = "E-" + i, ObjectTitle = "Hot cell " + i, EntryType = PR3EntryType.NoChange, InternalComments = "Entry note" });
                sub.Declarations.Add(decl);
            }
            return sub;
        }

        [Fact]
        public void SavedSettingsAreReadByANewManager()
        {
            // The settings are written to files in the temp directory, so the second Initialize
            // can only pass if it reads them back from disk.
            SettingsManager.Initialize(_dir);
            SettingsManager.Current.GeneralSettings.ContributorMode = true;
            SettingsManager.Current.GeneralSettings.ContributorUsername = "inspector";
            SettingsManager.Current.GeneralSettings.DefaultEIFDate = new DateTime(2004, 4, 30);
            SettingsManager.Current.SaveChanges();

            SettingsManager.Initialize(_dir);
            Assert.True(SettingsManager.Current.GeneralSettings.ContributorMode);
            Assert.Equal("inspector", SettingsManager.Current.GeneralSettings.ContributorUsername);
            Assert.Equal(new DateTime(2004, 4, 30), SettingsManager.Current.GeneralSettings.DefaultEIFDate);
        }

        [Fact]
        public void TransferPackageReadsBackTheDeclarableFieldsOfTheSubmission()
        {
            var sub = NewSubmission();
            var file = Path.Combine(_dir, "export.pr3");
            // Create is given a path and an export level, and the writer's DataManager adds items
            // to that file.
            var writer = PR3TransferPackage.Create(file, ExportLevel.Declarable, DataRepository.Current, DataRepository.Current, null);
            // A package opened meanwhile keeps to its own file and level.
            var other = PR3TransferPackage.Create(Path.Combine(_dir, "other.pr3"), ExportLevel.Internal, DataRepository.Current, DataRepository.Current, null);
            writer.DataManager.AddSubmissionToPackage(sub);
            // Adding to the writer must leave the other package's item list untouched, so packages
            // share no item state.
            Assert.Empty(other.Items);

            // Calling Create again on the same path is expected to yield the item the writer
            // added, so Create opens an existing package instead of starting an empty one.
            var package = PR3TransferPackage.Create(file, ExportLevel.Declarable, DataRepository.Current, DataRepository.Current, null);
            var item = Assert.Single(package.Items);
            Assert.Equal(sub.InternalID, item.InternalID);
            var errors = new List<XmlImportMessage>();
            // RetrieveAllSubmissions reports problems into the errors list rather than throwing,
            // and a clean round trip leaves that list empty.
            var back = Assert.Single(package.DataReader.RetrieveAllSubmissions(package.Items, errors));
            Assert.Empty(errors);

            Assert.Equal(new object[] { sub.InternalID, sub.State, sub.Status, sub.SubmissionDate, sub.DeclarableComments },
                new object[] { back.InternalID, back.State, back.Status, back.SubmissionDate, back.DeclarableComments });
            Assert.Equal(sub.Declarations.Select(d => (d.InternalID, d.INFCIRC, d.ReportingPeriodEnd, d.DeclarableComments)), back.Declarations.Select(d => (d.InternalID, d.INFCIRC, d.ReportingPeriodEnd, d.DeclarableComments)));
            // These numbers come from the package in declaration order, since NewSubmission never
            // sets them.
            Assert.Equal(new int?[] { 1, 2 }, back.Declarations.Select(d => d.DeclarationNumber));
            Assert.Equal(sub.Declarations.Select(d => (d.Entries[0].InternalID, d.Entries[0].LocalID, d.Entries[0].ObjectTitle, d.Entries[0].EntryType)),
                back.Declarations.Select(d => (Assert.Single(d.Entries).InternalID, d.Entries[0].LocalID, d.Entries[0].ObjectTitle, d.Entries[0].EntryType)));
            // Internal-only fields stay home at Declarable level.
            Assert.Null(back.InternalComments);
            // ObjectTitle counts as internal-only here, like the comments fields.
            Assert.Null(back.ObjectTitle);
            Assert.All(back.Declarations.SelectMany(d => d.Entries), e => Assert.Null(e.InternalComments));

            // An item the package does not hold is reported as an error.
            Assert.Null(package.DataReader.RetrieveEntry(Guid.NewGuid().ToString(), errors));
            // The errors list was empty before this call, so exactly one message means the unknown
            // ID produced a single error along with the null result.
            Assert.Single(errors);
        }

        [Fact]
        public void EntryWithoutDocumentsCarriesTheAttachmentOfItsPreviousEntryIntoThePackage()
        {
            string id;
            // The returned ID is the attachment's key and later serves as the document's
            // AttachedDataID.
            using (var manager = new AttachmentManager(DataRepository.Current)) id = manager.SaveAttachment(new MemoryStream(new byte[] { 1, 2, 3 }));
            var entry = NewSubmission().Declarations[0].Entries[0];
            // The entry has no document list of its own, while its PreviousEntry holds a document
            // pointing at the saved attachment.
            entry.DocumentReferences = null;
            entry.PreviousEntry = new PR3Entry { InternalID = Guid.NewGuid().ToString(), DataTemplateCode = TestTemplatePlugin.Code, APArticle = "2.a.(i)" };
            entry.PreviousEntry.DocumentReferences.Add(new PR3Document { AttachedDataID = id, Title = "Report" });
            var file = Path.Combine(_dir, "export.pr3");
            PR3TransferPackage.Create(file, ExportLevel.Internal, DataRepository.Current, DataRepository.Current, null).DataManager.AddEntryToPackage(entry);
            // The package is a zip archive; a zip entry name that starts with the attachment ID
            // shows that the previous entry's attachment was written in.
            using (var zip = Ionic.Zip.ZipFile.Read(file)) Assert.Contains(zip.EntryFileNames, n => n.StartsWith(id));
        }

        [Fact]
        public void PackageXmlWithAFlawedDeclarationIsReadInItsDeclaredEncoding()
        {
            // The declaration says standalone="true", which XML 1.0 does not allow (only yes or
            // no), so a strict parser would reject it. LoadWithFixes must still honour ISO-8859-1,
            // or the single-byte é would be misread.
            var latin = Encoding.Latin1.GetBytes("<?xml version=\"1.0\" encoding=\"ISO-8859-1\" standalone=\"true\"?><a>Café</a>");
            Assert.Equal("Café", XmlHelpers.LoadWithFixes(new MemoryStream(latin)).Root.Value);
            // Code page 1252 is obtained from CodePagesEncodingProvider because .NET does not
            // include it by default, and € has no Latin-1 form, so this case tells windows-1252
            // apart from Latin-1.
            var cp1252 = CodePagesEncodingProvider.Instance.GetEncoding(1252).GetBytes("<?xml version=\"1.0\" encoding=\"windows-1252\" standalone=\"true\"?><a>5 €</a>");
            Assert.Equal("5 €", XmlHelpers.LoadWithFixes(new MemoryStream(cp1252)).Root.Value);
        }

        [Fact]
        public void ChecksumIsStableAndFollowsOnlyExportableFields()
        {
            var sub = NewSubmission();
            // Two checksums of the same unchanged submission must match, so the value depends on
            // content alone and not on time or chance.
            var value = new PR3Checksum(sub).Value;
            Assert.False(string.IsNullOrEmpty(value));
            Assert.Equal(value, new PR3Checksum(sub).Value);

            sub.InternalComments = "Changed internally";
            sub.Declarations[1].Entries[0].InternalComments = "Changed internally";
            // Changing internal comments on the submission and on an entry leaves the checksum
            // unchanged, so internal-only fields are excluded from it.
            Assert.Equal(value, new PR3Checksum(sub).Value);

            sub.Declarations[1].Entries[0].LocalID = "E-2b";
            // Changing an entry's LocalID, an exportable field, must change the checksum.
            Assert.NotEqual(value, new PR3Checksum(sub).Value);
        }

        [Fact]
        public void LookupFileInAppDataIsLoadedAndQueried()
        {
            SettingsManager.Initialize(_dir);
            LookupManager.Initialize();
            // The States table is registered before loading, so the file's rows have a table
            // structure to go into.
            LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateStates());
            var file = new LookupFile
            {
                Header = new LookupFileHeader { Author = "Agency", ReleaseDate = new DateTime(2024, 1, 1) },
                LookupLists = new[] { new LookupFileTable { ID = "States", LookupData = new[] {
                    new Dictionary<string, string> { { "TELTERACode", "RU" }, { "Name", "Ruritania" } },
                    new Dictionary<string, string> { { "TELTERACode", "FR" }, { "Name", "Freedonia" } } } } }
            };
            Directory.CreateDirectory(Path.Combine(_dir, LookupLoader.LOOKUPS_DIRECTORY));
            // The file is written as JSON into the lookups folder, and the setting below names it
            // as the state file, which is how the loader finds it.
            File.WriteAllText(Path.Combine(_dir, LookupLoader.LOOKUPS_DIRECTORY, "States.pr3l"), new JsonLookupSerializer().Serialize(file, true));
            SettingsManager.Current.LookupFileSettings.StateFile = "States.pr3l";

            // The loader receives the same directory and manager as the settings, which mirrors
            // startup wiring.
            LookupLoader.Initialize(_dir, LookupManager.Current, SettingsManager.Current);
            LookupLoader.Current.Load();

            Assert.True(LookupLoader.Current.WasStateFileLoaded);
            // A query by Name returns the whole row, so the code column can be read from it.
            Assert.Equal("FR", LookupHelpers.GetRowByQuery("States", new Dictionary<string, object> { { "Name", "Freedonia" } })["TELTERACode"]);
            Assert.Equal("Ruritania", LookupHelpers.GetStringValueForQuery("States", "Name", new Dictionary<string, object> { { "TELTERACode", "RU" } }));
            // A query that matches no row returns null rather than throwing.
            Assert.Null(LookupHelpers.GetRowByQuery("States", new Dictionary<string, object> { { "Name", "Atlantis" } }));
        }

        [Fact]
        public void LookupFileInstalledAsTheSettingsInstallItIsLoadedAndOnceRemovedItsRowsAreGone()
        {
            SettingsManager.Initialize(_dir);
            LookupManager.Initialize();
            LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateStates());
            LookupLoader.Initialize(_dir, LookupManager.Current, SettingsManager.Current);
            // The test creates LookupDataPath itself before anything is installed into it.
            Directory.CreateDirectory(LookupLoader.Current.LookupDataPath);
            // The picked file has a different name and extension from its target, so the test
            // shows the install renames it.
            var picked = Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "picked")).FullName, "Atlantis.txt");
            File.WriteAllText(picked, new JsonLookupSerializer().Serialize(new LookupFile { LookupLists = new[] { new LookupFileTable { ID = "States", LookupData = new[] {
                new Dictionary<string, string> { { "TELTERACode", "AT" }, { "Name", "Atlantis" } } } } } }, true));
            var settings = SettingsManager.Current.LookupFileSettings;
            var atlantis = new Dictionary<string, object> { { "Name", "Atlantis" } };

            // As LookupFilesSettings saves a file picked for the state slot: installed under its target name, then reloaded.
            settings.StateFile = LookupManager.Current.InstallNewLookupFile(picked, "Atlantis.pr3l");
            LookupLoader.Current.Reload();
            // After the reload, exactly one lookup file is loaded, and it carries the target name
            // rather than the picked file's name.
            Assert.Equal("Atlantis.pr3l", Assert.Single(LookupManager.Current.LookupFileData).Filename);
            Assert.Equal("AT", LookupHelpers.GetRowByQuery("States", atlantis)["TELTERACode"]);

            // And as it saves the slot removed: the file uninstalled, the setting cleared, reloaded.
            LookupManager.Current.UninstallLookupFile("Atlantis.pr3l");
            settings.StateFile = null;
            LookupLoader.Current.Reload();
            // Uninstalling renames the file with an ".uninstalled" suffix rather than deleting it,
            // and that file is then the only one in the folder.
            Assert.Equal(new[] { "Atlantis.pr3l.uninstalled" }, Directory.GetFiles(LookupLoader.Current.LookupDataPath).Select(Path.GetFileName));
            Assert.Empty(LookupManager.Current.LookupFileData);
            // After the reload the removed file's rows are gone, so the query finds nothing.
            Assert.Null(LookupHelpers.GetRowByQuery("States", atlantis));
        }

        [Fact]
        public void LookupRowSavedToTheInternalDataOverridesTheFilesRowAndIsLoadedAtTheNextStart()
        {
            var file = new LookupFile { Filename = "Institutes.pr3l", LookupLists = new[] { new LookupFileTable { ID = "Contributors", LookupData = new[] {
                new Dictionary<string, string> { { "Organization", "Institute of Physics" }, { "Address", "Old Street 1" } } } } } };
            // Start repeats startup from scratch: new settings and lookup managers, the
            // Contributors table, the file loaded in memory, then the loader reading from disk.
            void Start()
            {
                SettingsManager.Initialize(_dir);
                LookupManager.Initialize();
                LookupManager.Current.RegisterLookupTable(LookupStructureFactory.CreateContributors());
                LookupManager.Current.LoadLookupFile(file, -1);
                LookupLoader.Initialize(_dir, LookupManager.Current, SettingsManager.Current);
                LookupLoader.Current.Load();
            }
            var query = new Dictionary<string, object> { { "Organization", "Institute of Physics" } };
            Start();
            Assert.Equal("Old Street 1", LookupHelpers.GetStringValueForQuery("Contributors", "Address", query));

            // As the lookup data settings save an edited row: into the internal data, rebuilt and written to the internal file.
            var internalTable = LookupManager.Current.InternalData["Contributors"].Data;
            var row = internalTable.NewRow();
            (row["Organization"], row["Address"]) = ("Institute of Physics", "New Street 2");
            internalTable.Rows.Add(row);
            // Rebuild lets queries see the new row at once, and SaveInternalLookupFile writes it
            // to disk for the next start.
            LookupManager.Current.Rebuild();
            LookupManager.Current.SaveInternalLookupFile();
            Assert.Equal("New Street 2", LookupHelpers.GetStringValueForQuery("Contributors", "Address", query));

            // The second Start rebuilds everything, so "New Street 2" can only come from the saved
            // internal file.
            Start();
            Assert.True(LookupLoader.Current.WasInternalFileLoaded);
            var merged = LookupHelpers.GetRowByQuery("Contributors", query);
            // The merged row names the lookup file whose row it overrides in the
            // __PREVIOUS_SOURCE__ column.
            Assert.Equal(("New Street 2", "Institutes.pr3l"), (merged["Address"], merged["__PREVIOUS_SOURCE__"]));
        }

        [Fact]
        public void EntryValidationGivesTheMessagesOfBlankRequiredFields()
        {
            var entry = NewSubmission().Declarations[0].Entries[0];
            // A title of only whitespace counts as blank and produces a Warning, not an error.
            entry.ObjectTitle = " ";
            ValidationResultSet results;
            using (var manager = new ValidationManager(DataRepository.Current)) results = manager.ValidateEntry(entry);

            Assert.Contains(results, r => r.FieldPath == "ObjectTitle" && r.MessageType == ValidationMessageType.Warning && r.MessageText == "Entry title is blank.");
            // The fixture entry never sets State or Contributor, so both are reported blank, while
            // LocalID is set and draws no message.
            Assert.Contains(results, r => r.FieldPath == "State" && r.MessageText == "State is blank.");
            Assert.Contains(results, r => r.FieldPath == "Contributor" && r.MessageText == ValidationMessages.ContributorIsBlank);
            Assert.DoesNotContain(results, r => r.FieldPath == "LocalID");

            // A submission without a declaration list gets the no-declarations error.
            var sub = NewSubmission();
            // A null declaration list, not just an empty one, must still produce the
            // no-declarations error.
            sub.Declarations = null;
            using (var manager = new ValidationManager(DataRepository.Current)) results = manager.ValidateSubmission(sub);
            Assert.Contains(results, r => r.MessageText == ValidationMessages.SubmissionContainsNoDeclarations);
        }
    }
}
