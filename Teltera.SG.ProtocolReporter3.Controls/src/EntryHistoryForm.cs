/*
 * Shows the update history of one entry in a window. The constructor builds an EntryHistoryModel
 * from the entry and title and makes it the DataContext. On load, the model's Parameter is passed
 * to HistoryWorker. DoWork reads the history through an EntryReader and returns it in a
 * HistoryResult, which WorkComplete stores in the model. Double-clicking a row, or running
 * EditSelectedCommand, opens entries in editor windows. The command skips rows that belong to the
 * entry whose history is shown, and a worker error shows a message box and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System.Windows.Shell;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class EntryHistory : Window
    {
        /// <summary>
        /// Stays null when the constructor closes early, so the handlers below check it before use.
        /// </summary>
        private EntryHistoryModel _model;
        public static readonly RoutedCommand EditSelectedCommand = new RoutedCommand();

        #region Constructors
        /// <summary>
        /// Constructs a new instance of EntryHistory.
        /// </summary>
        public EntryHistory(PR3Entry entry, String title)
        {
            this.InitializeComponent();

            // With no entry there is nothing to query, so the window closes and no model is
            // created.
            if (entry == null)
            {
                Close();
                return;
            }

            _model = new EntryHistoryModel(entry, title);
            this.DataContext = _model;
            
        }
        #endregion

        #region Event Handlers
        private void EntryHistory_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Skipped when the constructor closed early without building a model.
            if (_model != null)
            {
                HistoryWorker.StartBackgroundWorker(_model.Parameter);
            }
        }

        private object HistoryWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            // Any other argument type yields a null result, which WorkComplete treats as a reason
            // to close.
            HistoryParameter param = parameter as HistoryParameter;
            if (param == null)
            {
                return null;
            }

            HistoryResult result = new HistoryResult();

            // The reader is disposed as soon as the history has been read.
            using (EntryReader reader = new EntryReader(DataRepository.Current))

            {
                // Reverses the order in which the reader returns the updates before they are
                // bound.
                result.Updates = reader.GetEntryUpdateHistory(param.EntryID).Reverse();
            }

            return result;
        }

        private void HistoryWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            HistoryResult r = result as HistoryResult;
            // A null or unexpected result closes the window instead of leaving an empty grid.
            if (r == null)
            {
                Close();
                return;
            }

            // The setter raises change notifications for both Updates and ShowUpdates.
            _model.Updates = r.Updates;
        }

        private void HistoryWorker_Error(BackgroundWorkerWindowCover worker, Exception ex)
        {
            Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, FormLabels.EntryHistory, MessageBoxButton.OK,
                MessageBoxImage.Error);
            Close();
        }

        private void UpdateRow_DoubleClick(object sender, EventArgs e)
        {
            DataGridRow row = sender as DataGridRow;
            if (row == null)
            {
                return;
            }

            UpdateQueryResult result = row.Item as UpdateQueryResult;
            if (result == null)
            {
                return;
            }

            // EntryHeader is cast to PR3Entry, so a row carrying another header type throws here.
            EditEntry(((PR3Entry)result.EntryHeader).InternalID);
        }

        private void EditEntry(String entryId)
        {
            EditorWindowManager.OpenEntryWindow(this, entryId, false);
        }

        private void CanExecuteEditSelectedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            // Enabled only when at least one selected row belongs to an entry other than the one
            // shown; selecting only rows of the shown entry disables it.
            e.CanExecute = UpdatesGrid != null && UpdatesGrid.SelectedItems != null &&
                           _model != null && _model.Parameter != null &&
                           UpdatesGrid.SelectedItems.OfType<UpdateQueryResult>()
                               .Any(u => ((PR3Entry)u.EntryHeader).InternalID != _model.Parameter.EntryID);
        }

        private void ExecuteEditSelectedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            // Opens one editor per matching selected row, using the same filter as the CanExecute
            // check; repeated InternalIDs are not merged, so each one is opened again.
            foreach (
                UpdateQueryResult item in
                    UpdatesGrid.SelectedItems.OfType<UpdateQueryResult>()
                        .Where(u => ((PR3Entry)u.EntryHeader).InternalID != _model.Parameter.EntryID))
            {
                EditEntry(((PR3Entry)item.EntryHeader).InternalID);
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds the help identifier from the window's F1 topic and opens the viewer only if
            // parsing succeeds.
            HelpIdentifier? helpId = HelpUI.ParseRelativeHelpIdentifier(HelpUI.GetF1HelpTopic(this), this);
            if (helpId.HasValue)
            {
                HelpViewer.Open(this, helpId.Value.TemplateCode, helpId.Value.TopicID, helpId.Value.Anchor);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        /// <summary>
        /// Holds the query parameter, the window title and the loaded updates that the XAML binds
        /// to.
        /// </summary>
        public class EntryHistoryModel : PropertyChangeBase
        {
            #region Fields
            private String _entryTitle;
            private IEnumerable<UpdateQueryResult> _updates;
            #endregion

            #region Properties
            public HistoryParameter Parameter { get; set; }
            public String WindowTitle
            {
                get
                {
                    // A null, empty or whitespace title falls back to the "[NoTitle]" placeholder,
                    // for example "<EntryHistory label> - [NoTitle]".
                    if (String.IsNullOrWhiteSpace(_entryTitle))
                    {
                        return String.Format("{0} - [NoTitle]", FormLabels.EntryHistory);
                    }
                    else
                    {
                        return String.Format("{0} - {1}", FormLabels.EntryHistory, _entryTitle);
                    }
                }
            }
            public IEnumerable<UpdateQueryResult> Updates
            {
                get { return _updates; }
                set
                {
                    _updates = value;
                    OnPropertyChanged("Updates");
                    OnPropertyChanged("ShowUpdates");
                }
            }
            public Boolean ShowUpdates
            {
                get
                {
                    // False while the updates are null or hold no items; Any() enumerates the
                    // sequence to check this.
                    return _updates != null && _updates.Any();
                }
            }
            #endregion
            #region Constructors
            /// <summary>
            /// Constructs a new instance of EntryHistoryModel.
            /// </summary>
            public EntryHistoryModel(PR3Entry entry, string title)
            {
                // Copies the entry's identifying values into the parameter; the caller guarantees
                // that entry is not null.
                Parameter = new HistoryParameter();
                Parameter.EntryID = entry.InternalID;
                Parameter.EntryState = entry.State;
                Parameter.EntryStateCode = entry.StateCode;
                Parameter.EntryDeclarationNumber = entry.DeclarationNumber;
                Parameter.EntryNumber = entry.EntryNumber;

                _entryTitle = title;
            }
            #endregion
        }

        #region Helper Classes
        /// <summary>
        /// Parameter for retrieving the entry update history
        /// </summary>
        public class HistoryParameter
        {
            /// <summary>
            /// Used both as the history query key and to exclude the shown entry from editing.
            /// </summary>
            public string EntryID { get; set; }
            public string EntryState { get; set; }
            public string EntryStateCode { get; set; }
            public int? EntryDeclarationNumber { get; set; }
            public int? EntryNumber { get; set; }
        }

        public class HistoryResult
        {
            /// <summary>
            /// Carries the reversed update sequence from DoWork to WorkComplete.
            /// </summary>
            public IEnumerable<UpdateQueryResult> Updates { get; set; }
        }
        #endregion

    }
}
