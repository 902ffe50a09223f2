/*
 * Hosts the settings sections as tab contents and saves or discards them as a group. OK and Apply
 * ask every section to save, then persist the shared settings manager, and show a restart prompt
 * if any section reported that one is needed. OK also closes the window through OnChangesApplied
 * once that prompt is done. When the window closes, OnClosing checks every section for unsaved
 * edits and offers to save, discard or stay open. The three flags carry state between the
 * handlers, and _forceClose lets a deferred close skip the unsaved-edits check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        #region Fields


        /// <summary>
        /// Set only by the OK button, so that OnChangesApplied closes the window after a save.
        /// </summary>
        private bool _closeOnApply;
        /// <summary>
        /// True when at least one section's SaveChanges returned true during the last ApplyChanges;
        /// DoRestartPrompt clears it.
        /// </summary>
        private bool _restartRequired;
        /// <summary>
        /// Set just before a deferred Close, so that OnClosing skips the unsaved-edits prompt it
        /// has already handled.
        /// </summary>
        private bool _forceClose;

        #endregion //Fields


        #region Constructor

        public SettingsWindow()
        {           
            this.InitializeComponent();

            //after all the UI is loaded and the OneWayToSource properties have been updated, 
            //we can then give each settings control a list of all sibling settings 
            //controls so that they may reference these siblings during save 
            this.Loaded += (object sender, RoutedEventArgs args) =>
            { 
                foreach (ISettingsWindowSection section in this.AllSettingsSections)
                { section.AllSections = this.AllSettingsSections; }
            }; 
        }

        #endregion //Constructor


        #region Event Handlers

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _closeOnApply = true;
            if (this.ApplyButton.IsEnabled)
                //this is done so descendents that are also listening to the
                //OKButton_Click event can check if changes have been saved
                //by calling the SaveChanges method and checking the HasChanges property
                this.ApplyChanges();

            // Called even when Apply is disabled and nothing was saved, because this call ends in
            // OnChangesApplied, which closes the window.
            DoRestartPrompt();
            //the rest is done in OnChangesApplied
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyChanges();
            DoRestartPrompt();
        }

	    #endregion //Event Handlers


        #region Private Methods

        private void ApplyChanges()
        {
            _restartRequired = false;
            // The |= operator does not short-circuit, so every section saves even after one has
            // asked for a restart; for example, results false, true, false give true.
            foreach (ISettingsWindowSection section in this.AllSettingsSections)
            { this._restartRequired |= section.SaveChanges(); }

            // Runs after all sections, so the values they pushed into the shared settings are
            // written together.
            SettingsManager.Current.SaveChanges();
            
        }

        private void DoRestartPrompt()
        {
            if (_restartRequired)
            {
                // The window is passed as owner only while it is shown; otherwise the prompt gets
                // no owner.
                EditorWindowManager.PromptForRestart(this.IsVisible ? this : null);                    
            }
            // Cleared so that a later call does not prompt a second time for the same save.
            _restartRequired = false;
            OnChangesApplied();
        }

        /// <summary>
        /// sometimes window will not close when prompting to restart the app;
        /// from the Extensions.ControlEx, the WaitForDataBindingUpdateAsync method is
        /// giving the UI thread a chance to catch up to events so the window will
        /// close when we call Close.
        /// </summary>
        private void CloseAfterApplyChanges()
        {
            DoRestartPrompt();
            
            _forceClose = true;
            this.Close();
        }

        private void OnChangesApplied()
        {
            // An Apply alone leaves this false, so the window stays open.
            if (this._closeOnApply)
                this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Moving focus to the OK button takes it away from any field being edited, so bindings
            // that update on lost focus can push their value before HasChanges is read.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), this.OKButton);
            if (!this._forceClose)
            {
                // Any single section with edits is enough to trigger the question.
                if (this.AllSettingsSections.Any(ss => ss.HasChanges))
                {
                    MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(SaveSettingsChangesMessageText(),
                                                    FormLabels.SettingsManagement,
                                                    MessageBoxButton.YesNoCancel,
                                                    MessageBoxImage.Question);

                    // With Yes, the sections are saved; if no restart is needed, the close simply
                    // goes on. With No, it goes on without saving. With Cancel, it is stopped.
                    if (result == MessageBoxResult.Yes)
                    {
                        this.ApplyChanges();
                        if (_restartRequired)
                        {
                            //ugbly hack to work around a bug I do not yet understand
                            //where resart the app when a display language change is made
                            //causes the SettingsWindow to not close in response to Close
                            //being called. This happens because the settings window is opened
                            //from within the context of a form load, and when the data template
                            //that is loading the settings window is invalidated, the WPF window
                            //for some reason swallows the Close command
                            //waiting for all ui updates to complete delays the Close long enough
                            //for the current update events to complete at which point close
                            //can succeeed.
                            this.WaitForDataBindingUpdateAsync(this, new Action(CloseAfterApplyChanges));
                            // The current close is cancelled, and CloseAfterApplyChanges closes
                            // again later with _forceClose set, so this prompt is not shown twice.
                            e.Cancel = true;
                            return;
                        }
                        
                    }
                    else if (result == MessageBoxResult.Cancel)
                        e.Cancel = true;

                }            
            }    
        }

        /// <summary>
        /// Joins two labels with a blank line between them to form the question shown when closing
        /// with unsaved edits.
        /// </summary>
        private static string SaveSettingsChangesMessageText()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(FormLabels.SaveSettingsChangesMessage);
            text.AppendLine();
            text.AppendLine(FormLabels.WouldYouLikeToSaveBeforeClosing);
            return text.ToString();
        }

        #endregion //Private Methods


        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion //INotifyPropertyChanged members


        protected void OnPropertyChanged(string property)
        {
            // Raised only when at least one handler is attached.
            if (this.PropertyChanged != null)
            { this.PropertyChanged(this, new PropertyChangedEventArgs(property)); }
        }

        private void SettingsReportButton_Click(object sender, RoutedEventArgs e)
        {
            // The settings report is built when the button is clicked and shown in a child window
            // of this dialog.
            WindowHelpers.ShowWindowAsChild(new Controls.Reports.ReportWindow(Controls.Reports.ReportBuilder.CreateSettingsReport()), this);
        }

        /// <summary>
        /// Lazy query over the tab items, so it is evaluated again on every enumeration. Tabs with
        /// no content are skipped, and any other content must implement ISettingsWindowSection or
        /// the cast throws.
        /// </summary>
        private IEnumerable<ISettingsWindowSection> AllSettingsSections
        { get { return this.SettingsTabControl.Items.Cast<TabItem>().Where(ti => ti.Content != null).Select(ti => ti.Content).Cast<ISettingsWindowSection>(); } }


        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            //if the active tabitem has a hostedcontrol then the content
            //of the hostedcontrol we need to open help for that instead
            //of the general settings window help
            if (this.SettingsTabControl != null &&
                this.SettingsTabControl.SelectedItem != null)
            {
                // Any selected item that is not a TabItem falls through to the window-level help
                // below.
                TabItem activeItem = this.SettingsTabControl.SelectedItem as TabItem;

                if (activeItem != null)
                {
                    UserControl hostedControl = activeItem.Content as UserControl;

                    if (hostedControl != null)
                    {
                        string f1HelpTopic = HelpUI.GetF1HelpTopic(hostedControl);

                        // A null result, meaning no usable topic on the hosted control, also leads
                        // to the window-level help.
                        HelpIdentifier? identifier = HelpUI.ParseRelativeHelpIdentifier(f1HelpTopic, hostedControl);

                        if (identifier != null)
                        {
                            HelpViewer.Open(this, identifier.Value.TemplateCode, identifier.Value.TopicID, identifier.Value.Anchor);
                            return;
                        }
                    }
                }
            }

            // Fallback that uses the help topic attached to the window itself; if that cannot be
            // parsed either, no help opens.
            string helpTopic = HelpUI.GetF1HelpTopic(this);

            HelpIdentifier? id = HelpUI.ParseRelativeHelpIdentifier(helpTopic, this);

            if (id != null)
            {
                HelpViewer.Open(this, id.Value.TemplateCode, id.Value.TopicID, id.Value.Anchor);
            }
        }

        private void SettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

    }
}
