/*
 * Runs the editor window for one PR3Submission through a SubmissionEditorModel: the plugin of the
 * submission supplies the editor configuration, the declaration articles, the plugin tabs and the
 * entry articles of each declaration. Selecting a declaration rebuilds its tabs: the plugin's
 * declaration editors and one SubmissionEntryGrid per entry article. Those tabs carry the
 * validation path "Declarations.[id]" and each grid "Declarations.[id].Entries", so the paths
 * below them (the rows' "[id]") match the submission's validation results. Saving, save-and-close, status changes and the
 * close prompt run the SaveWorker, which ends in UnitOfWork.SaveSubmission, tells other windows
 * and resets the model's saved baseline. The ribbon opens the declaration dialogs, the reference
 * check, the report, the agency export and the checksum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Controls.Reports;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for SubmissionEditor.xaml
    /// </summary>
    public partial class SubmissionEditor : Window, IValidatableEditor
    {
        public static RoutedCommand SaveSubmissionCommand = new RoutedCommand();
        public static readonly RoutedCommand SaveAndCloseCommand = new RoutedCommand();
        public static RoutedCommand ValidateSubmissionCommand = new RoutedCommand();

        /// <summary>
        /// Takes the new PR3SubmissionStatus as its parameter (the model's status menu items).
        /// </summary>
        public static RoutedCommand SetStatusCommand = new RoutedCommand();

        private const string DEFAULT_HELP_TOPIC = "SubmissionEditorGeneral";

        private SubmissionEditorModel _model;
        private DataTemplatePluginBase _plugin;
        private ValidationResultsWindow _validationWindow;
        private PR3Declaration _tabsDeclaration;

        private bool IsSaving { get; set; }

        /// <summary>
        /// False only for a new submission that has never been saved; closing a writable window
        /// then offers to save it.
        /// </summary>
        public bool WasSaved { get; private set; }

        public SubmissionEditor(string openerName, PR3Submission submission, bool newSubmission, bool readOnlyMode)
        {
            WasSaved = !newSubmission;
            InitializeComponent();
            if (PluginManager.IsInitialized && PluginManager.Current.IsPluginAvailable(submission.DataTemplateCode))
            {
                _plugin = PluginManager.Current.GetPlugin(submission.DataTemplateCode);
            }
            // Subfields are filled in before the baseline is taken, so they never count as a change.
            DataObjectInitializer.InstantiateSubfields(submission);
            InitializeModel(openerName, submission, readOnlyMode);
            DataContext = _model;
            SetSubmissionTabs();
            SetHelpTopic();
            _model.RememberSavedValue();
        }

        /// <summary>
        /// Opens the submission for viewing only.
        /// </summary>
        public SubmissionEditor(string openerName, PR3Submission submission)
            : this(openerName, submission, false, true)
        {
        }

        private void InitializeModel(string openerName, PR3Submission submission, bool readOnlyMode)
        {
            _model = new SubmissionEditorModel();
            _model.OpenerName = openerName;
            // Set before the submission, whose assignment computes ControlsEnabled and IsReadOnly.
            _model.ReadOnlyMode = readOnlyMode;
            DeclarationArticleInfo[] articles = null;
            if (_plugin != null)
            {
                var config = _plugin.ComponentConfiguration.GetSubmissionEditorConfiguration(submission.APArticle);
                if (config.HasValue)
                {
                    _model.SetReportingPeriodType(config.Value.ReportingPeriod);
                    _model.SetDefaultAllowedDeclarationTypes(config.Value.AllowedDeclarationTypes);
                    _model.SetDeclarationEditorConfigurations(config.Value.DeclarationSpecificConfigurations);
                }
                _model.SubmissionArticleInfo = _plugin.ObjectFactory.GetArticleInformation(submission.APArticle);
                _model.DataTemplateName = _plugin.Info != null ? _plugin.Info.DisplayName : submission.DataTemplateCode;
                articles = _plugin.ObjectFactory.GetDeclarationArticlesForSubmission(submission.APArticle);
            }
            _model.SetSubmission(submission);
            _model.SetDeclarationArticles(articles ?? new DeclarationArticleInfo[0]);
            _model.SetEntryCount();
            _model.PropertyChanged += ModelOnPropertyChanged;
            _model.DeclarationListChanged += () => DeclarationList.Items.Refresh();
            _model.SelectFirstDeclaration();
        }

        private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "AllowedDeclarationTypes":
                    // An empty or missing list allows every declaration type.
                    var allowed = _model.AllowedDeclarationTypes;
                    DeclarationTypeBox.AllowableValues = allowed != null && allowed.Any() ? allowed : null;
                    break;
                case "SelectedDeclaration":
                    SetDeclarationTabs();
                    break;
            }
        }

        #region tabs

        private void SetSubmissionTabs()
        {
            if (_plugin == null || _plugin.InterfaceComponentFactory == null) return;
            var tabs = _plugin.InterfaceComponentFactory.EditorsForSubmissionArticle(_model.Submission.APArticle);
            if (tabs == null) return;
            foreach (var tab in tabs)
            {
                AddPluginTab(SubmissionTabs, tab);
            }
        }

        /// <summary>
        /// Rebuilds the tabs of the selected declaration: plugin editors first, then one entry grid
        /// per entry article.
        /// </summary>
        private void SetDeclarationTabs()
        {
            var declaration = _model.SelectedDeclaration;
            // The model also raises SelectedDeclaration after entry updates; the open tab is kept then.
            var tabIndex = declaration == _tabsDeclaration ? DeclarationTabs.SelectedIndex : 0;
            _tabsDeclaration = declaration;
            DeclarationTabs.Items.Clear();
            if (declaration == null || _plugin == null) return;
            var validationPath = string.Format("Declarations.[{0}]", declaration.InternalID);

            var tabs = _plugin.InterfaceComponentFactory != null
                ? _plugin.InterfaceComponentFactory.EditorsForDeclarationArticle(declaration.APArticle, _model.Submission.APArticle)
                : null;
            foreach (var tab in tabs ?? new TabItem[0])
            {
                PR3ValidationUI.SetValidationPath(tab, validationPath);
                AddPluginTab(DeclarationTabs, tab);
            }

            var entryArticles = _plugin.ObjectFactory.GetEntryArticlesForDeclaration(declaration.APArticle, _model.Submission.APArticle) ?? new ArticleInfo[0];
            foreach (var article in entryArticles)
            {
                var grid = new SubmissionEntryGrid(_model, article, entryArticles);
                PR3ValidationUI.SetValidationPath(grid, validationPath + ".Entries");
                // Renumbering touches every article of the declaration, so the other grids reload;
                // the grid that changed keeps its own rows and selection.
                grid.EntriesChanged += () =>
                {
                    _model.SetEntryCount();
                    foreach (var other in DeclarationTabs.Items.OfType<TabItem>().Select(t => t.Content).OfType<SubmissionEntryGrid>().Where(g => g != grid))
                        other.RefreshFromSubmission();
                };
                DeclarationTabs.Items.Add(new TabItem { Header = article.ToString(), Content = grid });
            }
            DeclarationTabs.Items.Add(Resources["DeclarationDocumentsTab"]);
            DeclarationTabs.SelectedIndex = Math.Max(0, Math.Min(tabIndex, DeclarationTabs.Items.Count - 1));
        }

        /// <summary>
        /// Plugin editors bind to the model, like the entry editor's tabs, and are enabled while the
        /// model's ControlsEnabled is true.
        /// </summary>
        private void AddPluginTab(TabControl tabControl, TabItem tab)
        {
            tab.DataContext = _model;
            var content = tab.Content as FrameworkElement;
            if (content != null)
            {
                content.SetBinding(IsEnabledProperty, "ControlsEnabled");
            }
            tabControl.Items.Add(tab);
        }

        #endregion

        #region members called by other windows

        public void SelectDeclarationIfExists(string declarationId)
        {
            _model.SelectDeclaration(declarationId);
        }

        /// <summary>
        /// Reads the given entries, adds them to the declaration and then runs the callback of the
        /// entry grid (renumbering and selection).
        /// </summary>
        public void AddExistingEntries(string[] entryIds, PR3Declaration declaration, Action callback)
        {
            EditorWindowManager.AddPendingEntryAddition(entryIds);
            AddEntriesWorker.StartBackgroundWorker(new AddEntriesWork { EntryIds = entryIds, Declaration = declaration, Callback = callback });
        }

        public void GoToFieldForValidationPath(string path)
        {
            new ControlFocusHelper(this, Dispatcher).FindAdorner(path);
        }

        public void UpdateInWindowValidationResults(IEnumerable<PR3ValidationResult> results)
        {
            PR3ValidationUI.UpdateInWindowValidationResults(this, results);
        }

        /// <summary>
        /// Saves without asking when the main window closes and there are changes.
        /// </summary>
        public void SavePendingChangesOnMainWindowClosing()
        {
            if (_model.HasChanges())
            {
                _model.IsEditingComplete = false;
                SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(SaveButton, null, null);
            }
        }

        #endregion

        #region add existing entries

        private class AddEntriesWork
        {
            public string[] EntryIds;
            public PR3Declaration Declaration;
            public Action Callback;
            public IList<PR3Entry> Entries;
        }

        private object AddEntriesWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            var work = (AddEntriesWork)parameter;
            using (var reader = new EntryReader(DataRepository.Current))
            {
                work.Entries = reader.GetEntryById(work.EntryIds);
            }
            return work;
        }

        private void AddEntriesWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            var work = (AddEntriesWork)result;
            foreach (var entry in work.Entries)
            {
                DataObjectInitializer.InstantiateSubfields(entry);
                work.Declaration.Entries.Add(entry);
            }
            work.Declaration.RefreshChildObjectData(_model.Submission);
            if (work.Callback != null)
            {
                work.Callback();
            }
        }

        #endregion

        #region save

        private void CanExecuteSaveSubmissionCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsSaving && _model != null && _model.ReadWrite && SaveWorker != null && !SaveWorker.IsWorking;
            e.Handled = true;
        }

        private void ExecuteSaveSubmissionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Save(false, false);
            e.Handled = true;
        }

        private void ExecuteSaveAndCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Save(true, true);
            e.Handled = true;
        }

        /// <summary>
        /// Starts the save; isEditingComplete tells the other windows that the editor is closing.
        /// </summary>
        private void Save(bool isEditingComplete, bool closeAfterwards, Action afterwards = null)
        {
            IsSaving = true;
            _model.IsEditingComplete = isEditingComplete;
            SaveWorker.StartBackgroundWorkerAfterDataBindingUpdate(SaveButton, null, (worker, result) =>
            {
                IsSaving = false;
                if (closeAfterwards)
                {
                    this.SafeClose();
                }
                if (afterwards != null)
                {
                    afterwards();
                }
            });
        }

        private object SaveWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            using (UnitOfWork uow = new UnitOfWork(DataRepository.Current))
            {
                uow.InjectSearchManager(SearchManager.Current);
                uow.SaveSubmission(_model.Submission);
            }
            return null;
        }

        private void SaveWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            EditorWindowManager.TriggerSubmissionUpdated2(_model.OpenerName, _model.IsEditingComplete, _model.Submission);
            _model.RememberSavedValue();
            IsSaving = false;
            WasSaved = true;
        }

        private void Worker_Error(BackgroundWorkerWindowCover worker, Exception ex)
        {
            IsSaving = false;
            Xceed.Wpf.Toolkit.MessageBox.Show(this, ex.Message, FormLabels.SubmissionEditor, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion

        #region status

        private void CanExecuteSetStatusCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _model != null && !_model.ReadOnlyMode && e.Parameter is PR3SubmissionStatus && !IsSaving;
            e.Handled = true;
        }

        /// <summary>
        /// A status change is saved at once.
        /// </summary>
        private void ExecuteSetStatusCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var status = e.Parameter as PR3SubmissionStatus?;
            if (status == null) return;
            _model.SetSubmissionStatus(status.Value);
            Save(false, false);
            e.Handled = true;
        }

        #endregion

        #region validation

        public void TriggerValidation()
        {
            this.WaitForDataBindingUpdateAsync(ValidateButton, new Action(() => ValidateWorker.StartBackgroundWorker(null, null)));
        }

        private void CanExecuteValidateSubmissionCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExecuteValidateSubmissionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            TriggerValidation();
            e.Handled = true;
        }

        private object ValidateWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            using (ValidationManager manager = new ValidationManager(DataRepository.Current))
            {
                return manager.ValidateSubmission(_model.Submission);
            }
        }

        /// <summary>
        /// A visible results window is reused; the results are also shown in this window.
        /// </summary>
        private void ValidateWorker_WorkComplete(BackgroundWorkerWindowCover worker, object r)
        {
            var results = r as ValidationResultSet;
            if (results == null) return;
            if (_validationWindow != null && _validationWindow.IsVisible)
            {
                _validationWindow.ResetValidation(_model.Submission.ToString(), results, null, new[] { _model.Submission });
                _validationWindow.Activate();
            }
            else
            {
                _validationWindow = new ValidationResultsWindow(_model.Submission.ToString(), results, null, new[] { _model.Submission }, this);
                WindowHelpers.ShowWindow(_validationWindow);
            }
            UpdateInWindowValidationResults(results);
        }

        #endregion

        #region ribbon handlers

        private void AddDeclarationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var article = ((FrameworkElement)sender).DataContext as ArticleMenuItem;
            if (article != null && article.CanBeAdded)
            {
                _model.AddDeclarationCommand.Execute(article.ID);
            }
        }

        /// <summary>
        /// Adds declarations until every article has its required minimum.
        /// </summary>
        private void AddRequiredButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (var article in _model.DeclarationArticles)
            {
                while (!article.IsOptional && article.CanBeAdded)
                {
                    _model.AddDeclarationCommand.Execute(article.ID);
                }
            }
        }

        private void RenumberButton_Click(object sender, RoutedEventArgs e)
        {
            new SubmissionRenumberDeclarations(_model).ShowDialog(this);
        }

        private void EditAllDeclarationsButton_Click(object sender, RoutedEventArgs e)
        {
            new SubmissionEditAllDeclarations(_model).ShowDialog(this);
            _model.Submission.RefreshChildObjectData();
            SetDeclarationTabs();
        }

        private void ReferenceCheckButton_Click(object sender, RoutedEventArgs e)
        {
            new ReferenceCheckTool(_model.Submission).ShowDialog(this);
        }

        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            var config = ReportBuilder.CreateSubmissionDetailsReport(new[] { _model.Submission }, false);
            if (config != null)
            {
                WindowHelpers.ShowWindow(new ReportWindow(config));
            }
        }

        /// <summary>
        /// The export saves statuses to the database, so pending changes are saved first.
        /// </summary>
        private void AgencyExportButton_Click(object sender, RoutedEventArgs e)
        {
            Action export = () => new AgencyExport2(_model.Submission).ShowDialog(this);
            if (_model.HasChanges())
                Save(false, false, export);
            else
                export();
        }

        private void ChecksumButton_Click(object sender, RoutedEventArgs e)
        {
            var checksum = new PR3Checksum(_model.Submission, DataRepository.Current, ReferenceDataCache.Current);
            new SubmissionChecksum(checksum.Value).ShowDialog(this);
        }

        private void SetHelpTopic()
        {
            HelpIdentifier? help = _plugin != null && _plugin.HelpService != null
                ? _plugin.HelpService.GetSubmissionEditorHelpTopic(_model.Submission.APArticle)
                : null;
            HelpUI.SetF1HelpTopic(this, help != null ? help.ToString() : DEFAULT_HELP_TOPIC);
            HelpUI.SetSupportsF1Help(this, true);
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpIdentifier? help = _plugin != null && _plugin.HelpService != null
                ? _plugin.HelpService.GetSubmissionEditorHelpTopic(_model.Submission.APArticle)
                : null;
            if (help.HasValue)
                HelpViewer.Open(this, help.Value.TemplateCode, help.Value.TopicID, help.Value.Anchor);
            else
                HelpViewer.Open(this, null, DEFAULT_HELP_TOPIC);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.SafeClose();
        }

        #endregion

        #region closing

        /// <summary>
        /// With changes (or a never saved writable submission) Yes saves and closes afterwards, No
        /// closes without saving and Cancel keeps the window open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // The main window has already asked about pending changes.
            if (EditorWindowManager.IsApplicationClosing) return;
            if (!_model.HasChanges() && (_model.ReadOnlyMode || WasSaved)) return;

            var result = Xceed.Wpf.Toolkit.MessageBox.Show(this, FormLabels.WouldYouLikeToSaveBeforeClosing,
                FormLabels.SubmissionEditor, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning,
                MessageBoxResult.Yes, MessageBoxStyleHelper.YesNoToSaveDontSave());
            if (result == MessageBoxResult.Yes)
            {
                e.Cancel = true;
                Save(true, true);
            }
            else if (result == MessageBoxResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (_model == null) return;
            if (_validationWindow != null)
            {
                _validationWindow.SafeClose();
            }
            // Entries added but never saved are free to be added elsewhere again.
            EditorWindowManager.CancelPendingEntryAddition(_model.Submission.Declarations.SelectMany(d => d.Entries).Select(en => en.InternalID).ToArray());
            _model.Dispose();
            PR3ValidationUI.GetContainedValidationTriggers(this).Clear();
            _model = null;
            DataContext = null;
        }

        #endregion
    }
}
