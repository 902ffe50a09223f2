/*
 * Edits the general defaults through six bound properties and keeps them apart from the stored
 * settings object until they are saved. RefreshSettings copies
 * SettingsManager.Current.GeneralSettings into the properties and remembers that object in
 * _settings. After each edit, HasChanges is recomputed by comparing the properties against
 * _settings. SaveChanges writes the edited values back into that object and then reloads them,
 * which clears the dirty state. The click handlers confirm resets, and export or import .pr3s
 * files through SettingsFile. Importing only fills the properties and leaves the stored settings
 * untouched until the next save.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Linq.Expressions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.Settings;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using SettingsFile = Teltera.SG.ProtocolReporter3.Data.Common.Settings.SettingsFileProvider;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for GeneralSettings.xaml
    /// </summary>
    public partial class GeneralSettings : UserControl, ISettingsWindowSection, INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// Both calls below are needed, and InitializeComponent must run first because
        /// RefreshSettings ends in ModifyButtonsStyle, which reads SaveSettingsButton. If
        /// SettingsManager is not initialized yet, RefreshSettings returns early and _settings
        /// stays unassigned.
        /// </summary>
        public GeneralSettings()
        {
            InitializeComponent();

            RefreshSettings();
        }
        #endregion

        #region ISettingsWindowSection methods
        /// <summary>
        /// Sets the Save button's enabled state from HasChanges, so callers must update HasChanges
        /// before calling this.
        /// </summary>
        private void ModifyButtonsStyle()
        {
            // Save button
            SaveSettingsButton.IsEnabled = !HasChanges;
        }

        public IEnumerable<ISettingsWindowSection> AllSections
        {
            get;
            set;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Clears every value in the panel only. Nothing reaches SettingsManager until SaveChanges
        /// runs, so the panel stays dirty while the stored settings still hold values.
        /// </summary>
        private void ResetSettings()
        {
            ContributorMode = false;
            ContributorUsername = null;
            DefaultState = null;
            DefaultINFCIRC = null;
            DefaultAsOfDate = null;
            DefaultEIFDate = null;

            // Each setter above already recomputes HasChanges when its value changes. This line
            // repeats the check once all six values are set.
            HasChanges = IsDirty;
            ModifyButtonsStyle();
        }

        /// <summary>
        /// Clears the saved screen layout, then shows a blocking notice so the user reads it before
        /// EditorWindowManager.Restart runs.
        /// </summary>
        private void ResetUI()
        {
            UIPersistence.Reset();
            MessageBox.Show(FormLabels.RestartRequiredMessage, FormLabels.RestartRequired_Caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            EditorWindowManager.Restart();
        }

        #endregion

        #region Dependency Properties
        /// <summary>
        /// Registered as a dependency property so XAML can bind to the dirty flag. It starts false
        /// until the first refresh or edit.
        /// </summary>
        public static readonly DependencyProperty HasChangesProperty = DependencyProperty.Register("HasChanges", typeof(bool), typeof(GeneralSettings),
            new PropertyMetadata(false));

        public bool HasChanges
        {
            get { return (bool)GetValue(HasChangesProperty); }
            set { SetValue(HasChangesProperty, value); }
        }
        #endregion        

        #region SETTINGS
        #region Load/Save settings

        /// <summary>
        /// Load settings values into UI (Settings files -> UI)
        /// </summary>
        private void LoadSettings(IDictionary<string, object> data)
        {
            // A null dictionary leaves every value and the dirty flag unchanged.
            if (data != null)
            {
                // Each helper is given the property's current value as its last argument. Each
                // result goes through the setter, so a loaded value that differs from _settings
                // marks the panel dirty.
                this.ContributorMode = Data.Common.Helpers.DataTypeHelpers.GetBoolValue(data, "General_ContributorMode", this.ContributorMode);
                this.ContributorUsername = Data.Common.Helpers.DataTypeHelpers.GetStringValue(data, "General_UserName", this.ContributorUsername);
                this.DefaultState = Data.Common.Helpers.DataTypeHelpers.GetStringValue(data, "General_DefaultState", this.DefaultState);
                this.DefaultINFCIRC = Data.Common.Helpers.DataTypeHelpers.GetStringValue(data, "General_DefaultINFCIRC", this.DefaultINFCIRC);
                this.DefaultAsOfDate = Data.Common.Helpers.DataTypeHelpers.GetDateTimeValue(data, "General_DefaultAsOfDate", this.DefaultAsOfDate);
                this.DefaultEIFDate = Data.Common.Helpers.DataTypeHelpers.GetDateTimeValue(data, "General_DefaultEIFDate", this.DefaultEIFDate);

                this.HasChanges = IsDirty;
                ModifyButtonsStyle();
            }
        }

        /// <summary>
        /// With no pending edits, it returns at once. Otherwise ModifySettings pushes the values
        /// into the settings object and RefreshSettings copies them back, so IsDirty becomes false.
        /// It returns false on both paths.
        /// </summary>
        public bool SaveChanges()
        {
            if (!HasChanges)
            {
                return false;
            }

            ModifySettings();
            RefreshSettings();
            return false;
        }

        /// <summary>
        /// Save UI values into settings (UI -> SettingsManager.Current)
        /// </summary>
        private void ModifySettings()
        {
            // Writes straight into the shared settings instance that _settings also references.
            // After this, IsDirty compares the properties with their own saved copies.
            Data.Common.Settings.GeneralSettings settings = SettingsManager.Current.GeneralSettings;

            // Each field is assigned only when it differs, so unchanged settings are not written
            // back.
            if (settings.ContributorMode != this.ContributorMode)
            {
                settings.ContributorMode = this.ContributorMode;
            }
            if (settings.ContributorUsername != this.ContributorUsername)
            {
                settings.ContributorUsername = this.ContributorUsername;
            }
            if (settings.DefaultState != this.DefaultState)
            {
                settings.DefaultState = this.DefaultState;
            }
            if (settings.DefaultINFCIRC != this.DefaultINFCIRC)
            {
                settings.DefaultINFCIRC = this.DefaultINFCIRC;
            }
            if (settings.DefaultEIFDate != this.DefaultEIFDate)
            {
                settings.DefaultEIFDate = this.DefaultEIFDate;
            }
            if (settings.DefaultAsOfDate != this.DefaultAsOfDate)
            {
                settings.DefaultAsOfDate = this.DefaultAsOfDate;
            }
        }
        #endregion

        private void ResetUIButton_Click(object sender, EventArgs e)
        {
            // The reset only happens when the dialog returns OK. Cancel or closing the box keeps
            // the saved layout.
            if (MessageBox.Show(ResetUIMessageText(), FormLabels.ResetSavedUIState, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK, Common.Extensions.MessageBoxStyleHelper.OkToReset()) == MessageBoxResult.OK)
            {
                ResetUI();
            }
        }

        private bool _contributorMode;
        public bool ContributorMode
        {
            get { return _contributorMode; }
            // The equality guard stops a repeated value from recomputing the dirty flag or raising
            // PropertyChanged again. The same pattern is used in every setter below.
            set
            {
                if (_contributorMode != value)
                {
                    _contributorMode = value;
                    this.HasChanges = IsDirty;
                    this.ModifyButtonsStyle();
                    RaisePropertyChanged(() => ContributorMode);
                }
            }
        }

        private string _contributorUsername;
        public string ContributorUsername
        {
            get { return _contributorUsername; }
            set
            {
                if (_contributorUsername != value)
                {
                    _contributorUsername = value;
                    this.HasChanges = IsDirty;
                    this.ModifyButtonsStyle();
                    RaisePropertyChanged(() => ContributorUsername);
                }
            }
        }

        private string _defaultState;
        public string DefaultState
        {
            get { return _defaultState; }
            set
            {
                if (_defaultState != value)
                {
                    _defaultState = value;
                    this.HasChanges = IsDirty;
                    this.ModifyButtonsStyle();
                    RaisePropertyChanged(() => DefaultState);
                }
            }
        }

        /// <summary>
        /// This filter is shared by the open and save dialogs, so both list and default to the
        /// *.pr3s extension.
        /// </summary>
        private readonly Common.WindowHelpers.FileFilter JsonFileFilter = new Common.WindowHelpers.FileFilter("PR3 Settings Export", "*.pr3s");

        private string _defaultINFCIRC;
        public string DefaultINFCIRC
        {
            get { return _defaultINFCIRC; }
            set
            {
                if (_defaultINFCIRC != value)
                {
                    _defaultINFCIRC = value;
                    this.HasChanges = IsDirty;
                    this.ModifyButtonsStyle();
                    RaisePropertyChanged(() => DefaultINFCIRC);
                }
            }
        }
        
        private DateTime? _defaultEIFDate;
        public DateTime? DefaultEIFDate
        {
            get { return _defaultEIFDate; }
            // Besides its own notification, it also raises ShowEIFAsOfDateWarning, because that
            // value depends on both dates.
            set
            {
                if (_defaultEIFDate != value)
                {
                    _defaultEIFDate = value;

                    this.HasChanges = IsDirty;
                    this.ModifyButtonsStyle();
                    RaisePropertyChanged(() => DefaultEIFDate);
                    RaisePropertyChanged(() => ShowEIFAsOfDateWarning);
                }
            }
        }

        private DateTime? _defaultAsOfDate;
        public DateTime? DefaultAsOfDate
        {
            get { return _defaultAsOfDate; }
            // Mirrors the EIF setter. Either date changing can flip the warning, so both raise it.
            set
            {
                if (_defaultAsOfDate != value)
                {
                    _defaultAsOfDate = value;

                    this.HasChanges = IsDirty;
                    this.ModifyButtonsStyle();
                    RaisePropertyChanged(() => DefaultAsOfDate);
                    RaisePropertyChanged(() => ShowEIFAsOfDateWarning);
                }
            }
        }

        public bool ShowEIFAsOfDateWarning
        {
            get
            {
                // With either date missing there is nothing to compare, so no warning is shown.
                if ((!this.DefaultEIFDate.HasValue) || (!this.DefaultAsOfDate.HasValue))
                {
                    return false;
                }

                // Both dates are cut to midnight first, so TotalDays is a whole number and Ceiling
                // does not change it. If the as-of date is 200 days after EIF, diff is 200 and the
                // warning shows. At exactly 180 it does not. An as-of date one day before EIF
                // gives -1, which also warns.
                int diff_in_days = ((int)Math.Ceiling((this.DefaultAsOfDate.Value.Date - this.DefaultEIFDate.Value.Date).TotalDays));
                return ((diff_in_days < 0) || (diff_in_days > 180));
            }
        }

        /// <summary>
        /// Loads settings into the UI
        /// </summary>
        private void RefreshSettings()
        {
            // The early return leaves _settings null, so the property setters must not run until a
            // refresh has succeeded.
            if (!SettingsManager.IsInitialized)
            {
                return;
            }

            // _settings has to be assigned before the setters run, because every setter calls
            // IsDirty, which reads _settings.
            _settings = SettingsManager.Current.GeneralSettings;
            this.ContributorMode = _settings.ContributorMode;
            this.ContributorUsername = _settings.ContributorUsername;
            this.DefaultState = _settings.DefaultState;
            this.DefaultEIFDate = _settings.DefaultEIFDate;
            this.DefaultAsOfDate = _settings.DefaultAsOfDate;
            this.DefaultINFCIRC = _settings.DefaultINFCIRC;

            this.HasChanges = IsDirty;
            ModifyButtonsStyle();
        }

        /// <summary>
        /// Checks for differences between UI and _settings (dirty flag)
        /// </summary>
        private bool IsDirty
        {
            get
            {
                // It compares the six edited values with the stored object one by one. Strings and
                // nullable dates compare by value, and two nulls count as equal.
                return (this.ContributorMode != _settings.ContributorMode
                    || this.ContributorUsername != _settings.ContributorUsername
                    || this.DefaultState != _settings.DefaultState
                    || this.DefaultEIFDate != _settings.DefaultEIFDate
                    || this.DefaultAsOfDate != _settings.DefaultAsOfDate
                    || this.DefaultINFCIRC != _settings.DefaultINFCIRC
                    );
            }
        }

        private Data.Common.Settings.GeneralSettings _settings;
        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot leave a null to invoke.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                // The lambda passed in is converted into the event arguments by
                // CreateChangeEventArgs.
                handler(this, property.CreateChangeEventArgs());
            }
        }
        #endregion

        private void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Marking the routed event handled stops it from bubbling to parent elements.
            e.Handled = true;
            string fileName = SaveSettingsFileName();
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                // It exports SettingsManager.Current, not the panel's values, so edits that have
                // not been saved through SaveChanges are not in the file. SaveSettingsExport's
                // return value decides which message is shown.
                SettingsFile file = Data.Common.Settings.SettingsFileProvider.CreateOrLoadFile(fileName);
                if (file.SaveSettingsExport(Data.Common.Managers.SettingsManager.Current))
                {
                    MessageBox.Show(SaveSuccessMessageText(fileName), FormLabels.SettingsManagement_Save, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show(SaveFailMessageText(fileName), FormLabels.SettingsManager, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void LoadSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // An empty or whitespace name, as when the dialog is cancelled, skips loading without
            // any message.
            string fileName = LoadSettingsFileName();
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                SettingsFile file = Data.Common.Settings.SettingsFileProvider.CreateOrLoadFile(fileName);
                var data = file.GetSettings();

                #region Load settings
                // A null result from GetSettings is treated as a failed load. Otherwise the values
                // only fill the panel, which then shows as dirty wherever they differ from the
                // stored settings.
                if (data != null)
                {
                    this.LoadSettings(data);
                    MessageBox.Show(LoadSuccessMessageText(fileName), FormLabels.SettingsManagement_Load, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show(LoadFailMessageText(fileName), FormLabels.SettingsManager, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                #endregion
            }
        }

        private void ResetGeneralSettings_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Confirms before clearing, and only an OK result resets the panel values.
            if (MessageBox.Show(ResetGeneralSettingMessageText(), FormLabels.SettingsManagement_ResetSettings, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK, Common.Extensions.MessageBoxStyleHelper.OkToReset()) == MessageBoxResult.OK)
            {
                this.ResetSettings();
            }
        }

        private string LoadSettingsFileName()
        {
            // Opens the file picker limited to the .pr3s filter and returns the selected path. The
            // handlers above treat an empty or whitespace result as nothing selected.
            return Common.WindowHelpers.ShowOpenFileSelector(null, filters: new Common.WindowHelpers.FileFilter[] { JsonFileFilter }, defaultExtension: JsonFileFilter.ExtensionMask.TrimStart('*'), checkFileExists: false);
        }

        private string SaveSettingsFileName()
        {
            // Uses the same filter and extension as the open dialog, so exports and imports agree
            // on the file type.
            return Common.WindowHelpers.ShowSaveFileSelector(null, filters: new Common.WindowHelpers.FileFilter[] { this.JsonFileFilter }, defaultExtension: JsonFileFilter.ExtensionMask.TrimStart('*'));
        }

        #region Load messages
        /// <summary>
        /// Builds the description, a blank line, then the confirmation question. The reset messages
        /// below use the same layout.
        /// </summary>
        private static string LoadGeneralSettingMessageText()
        {
            StringBuilder result = new StringBuilder();

            result.AppendLine(FormLabels.SettingsManagement_Load_Description);
            result.AppendLine();
            result.AppendLine(FormLabels.AreYouSureYouWantToDoThis);

            return result.ToString();
        }

        private static string LoadSuccessMessageText(string filename)
        {
            // The file name fills the format placeholder in the localized label. The other message
            // builders work the same way.
            return string.Format(FormLabels.SettingsManagement_Load_Success, filename);
        }

        private static string LoadFailMessageText(string filename)
        {
            return string.Format(FormLabels.SettingsManagement_Load_Fail, filename);
        }

        private static string SaveSuccessMessageText(string filename)
        {
            return string.Format(FormLabels.SettingsManagement_Save_Success, filename);
        }

        private static string SaveFailMessageText(string filename)
        {
            return string.Format(FormLabels.SettingsManagement_Save_Fail, filename);
        }
        #endregion

        #region Reset messages
        /// <summary>
        /// Confirmation text for resetting the general settings, laid out as description, blank
        /// line, question.
        /// </summary>
        private static string ResetGeneralSettingMessageText()
        {
            StringBuilder result = new StringBuilder();

            result.AppendLine(FormLabels.SettingsManagement_ResetSettings_Description);
            result.AppendLine();
            result.AppendLine(FormLabels.AreYouSureYouWantToDoThis);

            return result.ToString();
        }

        /// <summary>
        /// Confirmation text for clearing the saved screen layout, with the same three-line layout.
        /// </summary>
        private static string ResetUIMessageText()
        {
            StringBuilder result = new StringBuilder();

            result.AppendLine(FormLabels.ResetUIPersistence);
            result.AppendLine();
            result.AppendLine(FormLabels.AreYouSureYouWantToDoThis);

            return result.ToString();
        }
        #endregion
    }
}
