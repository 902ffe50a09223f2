using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Teltera.SG.ProtocolReporter3.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Controls.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Xunit;

namespace Teltera.SG.ProtocolReporter3.Tests
{
    /// <summary>The view models and helpers of Controls (002) that run without a WPF dispatcher, on the ModelAP plug-in as ModelAPPluginTests wires it.</summary>
    [Collection("Singletons")]
    public class ControlsModelTests : IDisposable
    {
        const string ModelAP = "ModelAP";
        readonly ModelAPPluginTests _wiring = new ModelAPPluginTests();
        readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        readonly DataTemplatePluginBase _plugin = PluginManager.Current.GetPlugin(ModelAP);

        public ControlsModelTests()
        {
            SettingsManager.Initialize(_dir);
            ReferenceDataCache.Initialize(DataRepository.Current);
        }

        public void Dispose() => _wiring.Dispose();

        static void Save(PR3Submission sub = null, params PR3Entry[] entries)
        {
            using (var unit = DataStorageTests.NewUnitOfWork())
            {
                if (sub != null) unit.SaveSubmission(sub);
                if (entries.Any()) unit.SaveEntries(entries);
            }
        }

        PR3Entry NewEntry(string localId)
        {
            var entry = DataObjectInitializer.InitializeEntry(_plugin, "2.a.(i)");
            entry.LocalID = localId;
            return entry;
        }

        PR3Submission NewSubmission(params PR3Entry[] entries)
        {
            var sub = DataObjectInitializer.InitializeSubmission(_plugin, "3.b", true);
            DataObjectInitializer.AddEntriesToSubmission(sub, entries);
            return sub;
        }

        /// <summary>What the report window hands the viewer must hold each data set the template names, with the fields it reads.</summary>
        static void AssertSupplies(ReportFile report, IEnumerable<ReportData> data)
        {
            XDocument rdlc;
            using (var stream = report.GetReportRdlc()) rdlc = XDocument.Load(stream);
            foreach (var set in rdlc.Descendants().Where(e => e.Name.LocalName == "DataSet"))
            {
                var value = Assert.Single(data, d => d.Name == (string)set.Attribute("Name")).Value;
                var row = (value is DataTable table ? table.DefaultView : (IEnumerable)value).Cast<object>().FirstOrDefault();
                if (row != null)
                    Assert.All(set.Descendants().Where(e => e.Name.LocalName == "DataField"), f => Assert.NotNull(TypeDescriptor.GetProperties(row).Find(f.Value, false)));
            }
        }

        // The export wizard's model is internal: reached by reflection.
        static object Get(object o, string name) => o.GetType().GetProperty(name).GetValue(o);

        [Fact]
        public void ExportWizardLoadsTheSelectedHeadersInFullValidatesThemAndTheyArePackaged()
        {
            var sub = NewSubmission(NewEntry("S-1"));
            var loose = NewEntry("L-1");
            Save(sub, loose);
            var model = Activator.CreateInstance(typeof(ImportTransferPackageWizardModel3).Assembly.GetType("Teltera.SG.ProtocolReporter3.Controls.Models.ExportTransferPackageWizardModel"));
            var headers = (ObservableCollection<IDeclarationData>)Get(model, "SelectedItemHeaders");
            using (var reader = new SubmissionReader(DataRepository.Current)) headers.Add(reader.GetAllSubmissionHeaders().Single());
            using (var reader = new EntryReader(DataRepository.Current)) headers.Add(reader.GetEntryHeadersNotInSubmissions().Single());
            model.GetType().GetProperty("NeedsRefresh").SetValue(model, true);

            model.GetType().GetMethod("RefreshValidationResults", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, null);

            var full = (ObservableCollection<IDeclarationData>)Get(model, "FullItemsForExport");
            var fullSub = Assert.Single(full.OfType<PR3Submission>());
            Assert.IsNotType<PR3SubmissionHeader>(fullSub);
            Assert.Equal("S-1", fullSub.Declarations.SelectMany(d => d.Entries).Single().LocalID);
            Assert.Equal(loose.InternalID, Assert.Single(full.OfType<PR3Entry>()).InternalID);
            Assert.Equal((true, true, false), ((bool)Get(model, "HasEntries"), (bool)Get(model, "HasSubmissions"), (bool)Get(model, "NeedsRefresh")));
            var results = ((System.Collections.IEnumerable)Get(Get(model, "ValidationResultsModel"), "Results")).Cast<object>();
            Assert.Equal(results.Any(), (bool)Get(model, "LeaveValidationRequiresConfirmation"));
            Assert.Equal(!results.Any(), (bool)Get(model, "CanLeaveValidationPage"));

            // As the wizard's export step writes them.
            var file = Path.Combine(_dir, "export.pr3t");
            PR3TransferPackage.Overwrite(file, ExportLevel.Internal, DataRepository.Current, DataRepository.Current, ReferenceDataCache.Current).DataManager.SaveData(full.OfType<PR3Entry>(), full.OfType<PR3Submission>());
            var package = PR3TransferPackage.Create(file, ExportLevel.Internal, DataRepository.Current, DataRepository.Current, ReferenceDataCache.Current);
            Assert.Equal(new[] { sub.InternalID, loose.InternalID }.OrderBy(i => i), package.Items.Select(i => i.InternalID).OrderBy(i => i));
        }

        [Fact]
        public void ImportWizardListsThePackageItemsAndWarnsOfItemsAlreadyInTheDatabase()
        {
            var inSub = NewEntry("S-1");
            var sub = NewSubmission(inSub);
            var loose = NewEntry("L-1");
            var file = Path.Combine(_dir, "import.pr3t");
            PR3TransferPackage.Overwrite(file, ExportLevel.Internal, DataRepository.Current, DataRepository.Current, ReferenceDataCache.Current).DataManager.SaveData(new[] { loose }, new[] { sub });
            Save(null, loose);

            var model = new ImportTransferPackageWizardModel3 { FileName = file };
            model.LoadTransferPackage();
            Assert.Equal((true, false), (model.CanImportAnyItems, model.HasErrors));
            var subItem = Assert.Single(model.Submissions);
            Assert.Equal((sub.InternalID, SubmissionImportType.FullSubmission), (subItem.Item.InternalID, subItem.ImportType));
            Assert.Empty(subItem.Warnings);

            model.UpdateEntries();
            var entryItem = Assert.Single(model.Entries);
            Assert.Equal(loose.InternalID, entryItem.Item.InternalID);
            Assert.Equal(Controls.FormLabels.TransferPackageImportEntryExists, Assert.Single(entryItem.Warnings).Warning);

            subItem.ImportType = SubmissionImportType.EntriesOnly;
            model.UpdateEntries();
            Assert.Equal(new[] { loose.InternalID, inSub.InternalID }, model.Entries.Select(e => e.Item.InternalID));
            Assert.Equal((false, true), (model.Entries[0].FromSubmission, model.Entries[1].FromSubmission));
            model.Entries[0].IsChecked = false;
            Assert.Empty(model.Entries[0].Warnings);
            model.PopulateItemsToImport();
            Assert.Equal(inSub.InternalID, Assert.Single(model.ItemsToImport).Item.InternalID);
        }

        [Fact]
        public void BulkStatusChangeSavesOnlyEntriesWhosePluginIsLoadedAndNamesTheOthers()
        {
            var ok = NewEntry("OK-1");
            var orphan = new PR3Entry { InternalID = Guid.NewGuid().ToString(), DataTemplateCode = "GONE", APArticle = "2.a.(i)", LocalID = "X-1" };
            Save(null, ok, orphan);
            var selected = new object[] { new PR3EntryHeader { InternalID = ok.InternalID, DataTemplateCode = ModelAP }, new PR3EntryHeader { InternalID = orphan.InternalID, DataTemplateCode = "GONE" } };

            var changed = BulkStatusChangeHelper.ChangeEntryStatus(PR3EntryStatus.ReadyForSRA, selected, out var message);

            Assert.Equal(ok.InternalID, Assert.Single(changed).InternalID);
            Assert.Contains("GONE", message);
            Assert.Equal(new[] { PR3EntryStatus.ReadyForSRA, orphan.Status }, selected.Cast<PR3Entry>().Select(e => e.Status));
            using (var reader = new EntryReader(DataRepository.Current))
                Assert.Equal((PR3EntryStatus.ReadyForSRA, orphan.Status), (reader.GetEntryById(ok.InternalID).Status, reader.GetEntryById(orphan.InternalID).Status));
            Assert.Null(BulkStatusChangeHelper.ChangeEntryStatus(PR3EntryStatus.ReadyForSRA, new[] { new PR3Submission() }, out message));
        }

        [Fact]
        public void RenumberCommandNumbersTheDeclarationsFromTheChosenStartOrFromOne()
        {
            // SubmissionEditorModel (which gives the dialog its lowest number) holds WPF types: its command is tested alone.
            var sub = NewSubmission(NewEntry("A"), DataObjectInitializer.InitializeEntry(_plugin, "2.b.(i)"));
            (sub.Declarations[0].DeclarationNumber, sub.Declarations[1].DeclarationNumber) = (7, 4);
            var command = new Controls.Commands.RenumberDeclarationsCommand(sub);
            PR3Submission renumbered = null;
            command.OnDeclarationsRenumbered += s => renumbered = s;

            command.Execute((int?)10);
            Assert.Equal((10, sub), (sub.InitialDeclarationNumber, renumbered));
            Assert.Equal(new int?[] { 10, 11 }, sub.Declarations.Select(d => d.DeclarationNumber));
            command.Execute(null);
            Assert.Null(sub.InitialDeclarationNumber);
            Assert.Equal(new int?[] { 1, 2 }, sub.Declarations.Select(d => d.DeclarationNumber));
            Assert.False(new Controls.Commands.RenumberDeclarationsCommand(null).CanExecute(null));
        }

        [Fact]
        public void DueDateReportDefaultsToThePluginAndListsDueDatesAfterASentSubmission()
        {
            var sent = NewSubmission(NewEntry("A"));
            sent.Status = PR3SubmissionStatus.SubmittedToAgency;
            sent.SubmissionDate = new DateTime(2024, 2, 20);
            (sent.Declarations[0].ReportingPeriodStart, sent.Declarations[0].ReportingPeriodEnd) = (new DateTime(2023, 1, 1), new DateTime(2023, 12, 31));
            Save(sent);

            var config = ReportBuilder.CreateDueDatesReport();
            var template = config.Parameters.Single(p => p.Name == "DataTemplate");
            Assert.Equal(ModelAP, template.Value);
            Assert.Contains(template.Options, o => o.Value == ModelAP);
            void Set(string name, DateTime? value) => config.Parameters.Single(p => p.Name == name).Value = value;
            Set("StartDate", new DateTime(2024, 1, 1)); Set("EndDate", new DateTime(2025, 12, 31)); Set("EIFDate", new DateTime(2015, 3, 10)); Set("AsOfDate", new DateTime(2015, 3, 10));
            Assert.Null(config.ValidateParameters());

            config.UpdateMainDataSources();
            var dueDates = ((IEnumerable<DueDate>)config.Data.Single(d => d.Name == "DueDates").Value).Where(d => d.APArticle == "3.b");
            Assert.Equal(new DateTime?[] { new DateTime(2024, 5, 15), new DateTime(2025, 5, 15) }, dueDates.Select(d => d.Date));
            Assert.Single(config.Data, d => d.Name == "DueDateWarnings");

            Set("EndDate", new DateTime(2023, 1, 1));
            Assert.NotNull(config.ValidateParameters());
        }

        [Fact]
        public void AgencyExportValidationGivesTheChecksumWithoutErrorsAndAsksToConfirmWarnings()
        {
            // The wizard (a window) hands its model the copy to send and later saves and writes it; the model is internal.
            var entry = NewEntry("RD-1");
            dynamic project = entry;
            project.Description = "Neutron scattering studies";
            project.FuelCycleStages.Add("Reactor");
            project.Locations.Add(new PR3Location { Name = "Institute of Physics" });
            var sub = DataObjectInitializer.InitializeSubmission(_plugin, "General", true);
            DataObjectInitializer.AddEntriesToSubmission(sub, new[] { entry });
            (sub.State, sub.StateCode) = ("Ruritania", "RU");
            (sub.Declarations[0].INFCIRC, sub.Declarations[0].ReportingPeriodStart, sub.Declarations[0].ReportingPeriodEnd) = ("540", new DateTime(2023, 1, 1), new DateTime(2023, 12, 31));
            var model = Activator.CreateInstance(typeof(ImportTransferPackageWizardModel3).Assembly.GetType("Teltera.SG.ProtocolReporter3.Controls.Models.AgencyExportModel2"));
            void Set(string name, object value) => model.GetType().GetProperty(name).SetValue(model, value);
            void Refresh() => model.GetType().GetMethod("RefreshValidationResults").Invoke(model, null);
            Set("Submission", sub);

            Refresh();
            Assert.Equal((true, true, false), ((bool)Get(model, "PassedValidation"), (bool)Get(model, "LeaveValidationRequiresConfirmation"), (bool)Get(model, "CanLeaveValidationPage")));
            Assert.Equal(new PR3Checksum(sub, DataRepository.Current, ReferenceDataCache.Current).Value, Get(model, "ChecksumValue"));
            Assert.Equal(Get(model, "ChecksumValue"), sub.REPORT_ChecksumValue);
            Set("ConfirmLeaveValidationPage", true);
            Assert.True((bool)Get(model, "CanLeaveValidationPage"));

            project.Description = " ";
            Refresh();
            Assert.Equal((false, false, ""), ((bool)Get(model, "PassedValidation"), (bool)Get(model, "CanLeaveValidationPage"), (string)Get(model, "ChecksumValue")));
        }

        [Fact]
        public void BulkEntryTypeChangeRevertsAnUpdateToItsPreviousEntryAsNoChangeAndBackToUpdate()
        {
            var sent = NewEntry("RD-1");
            ((dynamic)sent).Description = "Neutron scattering studies";
            sent.Status = PR3EntryStatus.SubmittedToAgency;
            var update = DataObjectInitializer.InitializeUpdateEntry(sent, _plugin);
            update.LocalID = "RD-1b";
            ((dynamic)update).Description = "Neutron imaging";
            Save(null, sent, update);
            PR3Entry Read() { using (var reader = new EntryReader(DataRepository.Current)) return reader.GetEntryById(update.InternalID); }

            var changed = BulkTypeChangeHelper.ExecuteDirectUpdates(PR3EntryType.NoChange, new[] { update });
            Assert.Equal(update.InternalID, Assert.Single(changed).InternalID);
            dynamic reverted = Read();
            Assert.Equal((PR3EntryType.NoChange, "RD-1", "Neutron scattering studies", sent.InternalID, PR3EntryStatus.UpdateRequired),
                ((PR3EntryType)reverted.EntryType, (string)reverted.LocalID, (string)reverted.Description, (string)reverted.PreviousEntryID, (PR3EntryStatus)reverted.Status));

            BulkTypeChangeHelper.ExecuteDirectUpdates(PR3EntryType.Update, new[] { update });
            Assert.Equal(PR3EntryType.Update, Read().EntryType);
        }

        [Fact]
        public void PrepareUpdateOffersTheSentEntriesOfTheStateUntilAnUpdateOfThemIsSaved()
        {
            PR3Entry Entry(string localId, PR3EntryStatus status)
            {
                var entry = NewEntry(localId);
                (entry.State, entry.StateCode, entry.Status) = ("Ruritania", "RU", status);
                return entry;
            }
            var sent = Entry("RD-1", PR3EntryStatus.SubmittedToAgency);
            Save(null, sent, Entry("RD-2", PR3EntryStatus.Draft));
            var model = new PrepareUpdateEntriesWizardModel();
            model.SelectedTemplate = Assert.Single(model.TemplateQuestionAnswers);
            model.SelectedUpdateType = model.UpdateTypeAnswers.First();
            model.LoadStateOptions();
            (model.SelectedState, model.SelectedStateCode) = (Assert.Single(model.StateOptions).Description, model.StateOptions[0].Key);
            IList<PR3EntryHeader> headers;
            using (var reader = new EntryReader(DataRepository.Current)) headers = reader.GetAllEntryHeaders();
            Assert.Equal(sent.InternalID, Assert.Single(headers, h => model.DeclarationDataPredicate(h)).InternalID);

            // As the wizard's processing page makes and saves each update.
            var update = DataObjectInitializer.InitializeUpdateEntry(sent, _plugin);
            Save(null, update);
            Assert.Equal((PR3EntryType.Update, PR3EntryStatus.UpdateRequired, sent.InternalID), (update.EntryType, update.Status, update.PreviousEntryID));
            Assert.Equal(sent.InternalID, Assert.Single(update.References, r => r.ReferenceType == PR3ReferenceType.Update).InternalID);
            Assert.DoesNotContain(headers, h => model.DeclarationDataPredicate(h));
        }

        [Fact]
        public void ReferenceCheckDescribesEachReferenceByTheEntryItFinds()
        {
            var target = NewEntry("T-1");
            var saved = NewSubmission(target);
            (saved.State, saved.StateCode) = ("Ruritania", "RU");
            Save(saved);
            var referring = NewEntry("R-1");
            referring.References.Add(new PR3Reference { ReferenceType = PR3ReferenceType.Update, InternalID = target.InternalID });
            referring.References.Add(new PR3Reference { ReferenceType = PR3ReferenceType.Related, InternalID = Guid.NewGuid().ToString() });
            referring.References.Add(new PR3Reference { ReferenceType = PR3ReferenceType.Related, StateCode = "RU", Declaration = 1, Entry = 1 });

            var rows = ReferenceHelpers.GetReferenceSummary(NewSubmission(referring), ReferenceDataCache.Current).Rows.Cast<DataRow>().ToList();

            Assert.Equal(new object[] { "ID", "ID", "Number" }, rows.Select(r => r["Method"]));
            Assert.Equal((true, target.ToString()), ((bool)rows[0]["TargetIDExists"], (string)rows[0]["Description"]));
            Assert.Equal((false, "Could not find target Entry."), ((bool)rows[1]["TargetIDExists"], (string)rows[1]["Description"]));
            Assert.Equal(target.InternalID, Assert.Single((ReferenceHelpers.ResolvedReference[])rows[2]["Matches"]).TargetID);
        }

        [Fact]
        public void NewEntryWizardsFinalReportAnswerGivesFinalReportTrue()
        {
            // The wizard's combo box gives the model the chosen answer's IsFinalReport (its SelectedValuePath).
            var model = new NewEntryWizardModel();
            model.IsFinalReport = model.FinalReportAnswers.Single(a => a.AnswerText == Controls.FormLabels.EntryWizardActivityFinalReportAnswerIsFinal).IsFinalReport;
            Assert.True(model.IsFinalReport);
        }

        [Fact]
        public void SubmissionHistoryReportListsTheSubmittedAndAcceptedSubmissionsOrAllOfThem()
        {
            PR3Submission Sent(PR3SubmissionStatus status, int daysAgo)
            {
                var sub = NewSubmission(NewEntry("H-" + daysAgo));
                (sub.State, sub.StateCode, sub.Status, sub.SubmissionDate) = ("Ruritania", "RU", status, DateTime.Today.AddDays(-daysAgo));
                Save(sub);
                return sub;
            }
            var accepted = Sent(PR3SubmissionStatus.AcceptedByAgency, 30);
            var exported = Sent(PR3SubmissionStatus.SubmittedToAgency, 20);
            Sent(PR3SubmissionStatus.Draft, 10);

            var config = ReportBuilder.CreateSubmissionHistoryReport();
            Assert.Equal("Ruritania", Assert.Single(config.Parameters.Single(p => p.Name == "States").Options).Value);
            config.UpdateMainDataSources();
            AssertSupplies(config.MainReport, config.Data);
            IEnumerable<PastSubmission> Rows() => (IEnumerable<PastSubmission>)config.Data.Single(d => d.Name == "SubmissionHistory").Value;
            Assert.Equal(new[] { accepted.SubmissionDate, exported.SubmissionDate }, Rows().Select(r => r.SubmissionDate).OrderBy(d => d));
            Assert.All(Rows(), r => Assert.Equal(("3.b", "2.a.(i)"), (r.APArticle, r.IncludedArticles)));

            config.Parameters.Single(p => p.Name == "Statuses").Value = "";
            config.UpdateMainDataSources();
            Assert.Equal(3, Rows().Count());
        }

        [Fact]
        public void SettingsReportSuppliesEverySectionAndLookupTableOfItsTemplate()
        {
            var file = new LookupFile { Filename = "State.pr3l", Header = new LookupFileHeader { Author = "Agency" }, LookupLists = new[] { new LookupFileTable { ID = "Model AnnexI",
                LookupData = new[] { new Dictionary<string, string> { { "Value", "a" }, { "Description", "Fuel fabrication" } } } } } };
            LookupManager.Current.LoadLookupFile(file, -1);
            SettingsManager.Current.LookupFileSettings.StateFile = "State.pr3l";

            var config = ReportBuilder.CreateSettingsReport();
            AssertSupplies(config.MainReport, config.Data);
            object Rows(string name) => config.Data.Single(d => d.Name == name).Value;
            Assert.Equal(ModelAP, Assert.Single((IEnumerable<TemplateReportRow>)Rows("Templates")).ID);
            var lookupFile = Assert.Single((IEnumerable<LookupFileReportRow>)Rows("LookupFiles"));
            Assert.Equal(("State", "Agency"), (lookupFile.Slot, lookupFile.Author));
            Assert.Contains((IEnumerable<SettingsArticlesReportData>)Rows("Articles"), a => (a.ArticleCode, a.DataType) == ("3.b", "Submission"));
            var annex = ((DataTable)Rows("Dynamic__ALL_TEMPLATES__Model_AnnexI")).Rows[0];
            Assert.Equal(("Fuel fabrication", "State.pr3l"), (annex["Description"], annex["Lookup File"]));
        }

        [Fact]
        public void DetailReportsSupplyTheDataSetsOfTheirContainersAndOfTheEntryArticlesDetails()
        {
            dynamic project = NewEntry("RD-1");
            project.Locations.Add(new PR3Location { Name = "Institute of Physics" });
            var saved = NewSubmission((PR3Entry)project);
            Save(saved);
            // As the data manager's report commands read the selected items (ReportHelpers, whose messages are WPF).
            PR3Submission sub;
            using (var reader = new SubmissionReader(DataRepository.Current)) sub = reader.GetSubmissionById(new[] { saved.InternalID }).Single();
            DataObjectInitializer.InstantiateSubfields(sub);
            var (declaration, entry) = (sub.Declarations.Single(), sub.Declarations.Single().Entries.Single());

            var config = ReportBuilder.CreateSubmissionDetailsReport(new[] { sub }, false);
            config.UpdateMainDataSources();
            AssertSupplies(config.MainReport, config.Data);
            // Each subreport as the viewer meets it, with the ID its container passes.
            void Subreport(string name, string parameter, string id) =>
                AssertSupplies(config.Subreports.First(s => s.Name == name), config.GetDataSourcesForSubreport(name, new Dictionary<string, object> { { parameter, id } }));
            Subreport("SubmissionDeclarationSummary", "SubmissionID", sub.InternalID);
            Subreport("DeclarationContainer", "SubmissionID", sub.InternalID);
            Subreport("EntryContainer", "DeclarationID", declaration.InternalID);
            foreach (var name in new[] { "ModelAPEntry2a1Detail", "ModelAPEntry2a1Locations", "EntryContributor", "EntryReferencesSubreport" })
                Subreport(name, "EntryID", entry.InternalID);

            config = ReportBuilder.CreateEntryDetailsReport(new[] { entry });
            AssertSupplies(config.MainReport, config.Data);
            Subreport("ModelAPEntry2a1Detail", "EntryID", entry.InternalID);
        }

        [Fact]
        public void BulkLegacyImportReadsAFileByItsExtensionIntoASubmissionTitledWithItsName()
        {
            File.WriteAllText(Path.Combine(_dir, "pr2.txt"), @"Protocol Article\Declaration Number\Entry\INFCIRC Number\Start Date\End (as of) Date\General Description
2.a.(i)\7\0\540\2023-01-01\2023-12-31\
2.a.(i)\7\1\540\\\Neutron scattering studies
");
            var model = new BulkImportLegacyDataWizardModel { FolderName = _dir, NewSubmissionStatus = PR3SubmissionStatus.SubmittedToAgency };
            model.SetSubmissionTitle();

            model.ImportFile(_plugin.LegacyDataObjectFactory, "pr2.txt");

            Assert.Equal((LegacyImportBase.LegacyTxtFileDescription, Path.Combine(_dir, "pr2.txt")), (model.SelectedImportFileSpec.Description, model.FileName));
            var sub = model.TransformedSubmission;
            Assert.StartsWith("Import of pr2.txt (", sub.ObjectTitle);
            Assert.Equal((PR3SubmissionStatus.SubmittedToAgency, 7), (sub.Status, sub.InitialDeclarationNumber));
            var entry = Assert.Single(Assert.Single(sub.Declarations).Entries);
            Assert.Equal(("Neutron scattering studies", PR3EntryStatus.SubmittedToAgency), ((string)((dynamic)entry).Description, entry.Status));
        }
    }
}
