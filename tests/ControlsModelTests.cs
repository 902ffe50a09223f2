using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Controls.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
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
            using (var unit = new UnitOfWork(DataRepository.Current))
            {
                unit.InjectSearchManager(SearchManager.Current);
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
        public void NewEntryWizardsFinalReportAnswerGivesFinalReportTrue()
        {
            // The wizard's combo box gives the model the chosen answer's IsFinalReport (its SelectedValuePath).
            var model = new NewEntryWizardModel();
            model.IsFinalReport = model.FinalReportAnswers.Single(a => a.AnswerText == Controls.FormLabels.EntryWizardActivityFinalReportAnswerIsFinal).IsFinalReport;
            Assert.True(model.IsFinalReport);
        }
    }
}
