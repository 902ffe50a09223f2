/*
 * Shows the entries that refer to one entry. On load, a background worker queries them by the
 * entry's ID, state, state code, declaration number and entry number, packed in an
 * EntryHistory.HistoryParameter. Results without a Referrer are dropped, and the list goes into
 * the model's References for the grid. A row double-click or EditSelectedCommand opens the
 * referring entries. A query error is shown in a message box and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Lists the entries that reference an entry (by its ID or by its state, declaration and entry
    /// numbers) and opens the selected ones. Built like EntryHistory.
    /// </summary>
    public partial class ReferencesToEntry : Window
    {
        private ReferencesToEntryModel _model;
        public static readonly RoutedCommand EditSelectedCommand = new RoutedCommand();

        public ReferencesToEntry(PR3Entry entry, String title)
        {
            this.InitializeComponent();

            // With no entry the window closes at once and _model stays null, which the Loaded
            // handler checks before starting the query.
            if (entry == null)
            {
                Close();
                return;
            }

            _model = new ReferencesToEntryModel(entry, title);
            this.DataContext = _model;
        }

        private void ReferencesToEntry_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_model != null)
            {
                // The model's parameter is the worker's input, read back in
                // ReferencesWorker_DoWork.
                ReferencesWorker.StartBackgroundWorker(_model.Parameter);
            }
        }

        private object ReferencesWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            // Any other parameter type makes the result null, so References is set to null.
            EntryHistory.HistoryParameter param = parameter as EntryHistory.HistoryParameter;
            if (param == null)
            {
                return null;
            }

            using (EntryReader reader = new EntryReader(DataRepository.Current))
            {
                // ToList builds the list before the using block disposes the reader.
                return reader.GetEntriesThatReference(param.EntryID, param.EntryState, param.EntryStateCode,
                    param.EntryDeclarationNumber, param.EntryNumber).Where(r => r.Referrer != null).ToList();
            }
        }

        private void ReferencesWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            // A result that is not a ReferenceQueryResult sequence becomes null here.
            _model.References = result as IEnumerable<ReferenceQueryResult>;
        }

        private void ReferencesWorker_Error(BackgroundWorkerWindowCover worker, Exception ex)
        {
            // The model's window title is used as the caption of the error box.
            Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, _model.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }

        private void ReferenceRow_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = sender as DataGridRow;
            var result = row == null ? null : row.Item as ReferenceQueryResult;
            if (result != null)
            {
                EditorWindowManager.OpenEntryWindow(this, result.ReferrerID, false);
            }
        }

        private void CanExecuteEditSelectedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            // Enabled only when at least one selected row is a ReferenceQueryResult.
            e.CanExecute = ReferencesGrid != null && ReferencesGrid.SelectedItems.OfType<ReferenceQueryResult>().Any();
        }

        private void ExecuteEditSelectedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Distinct opens an entry once even if several of its references are selected, and
            // ToList takes the selection before any window opens.
            foreach (var id in ReferencesGrid.SelectedItems.OfType<ReferenceQueryResult>().Select(r => r.ReferrerID).Distinct().ToList())
            {
                EditorWindowManager.OpenEntryWindow(this, id, false);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public class ReferencesToEntryModel : PropertyChangeBase
        {
            private String _entryTitle;
            private IEnumerable<ReferenceQueryResult> _references;

            public EntryHistory.HistoryParameter Parameter { get; private set; }

            public String WindowTitle
            {
                // For example a title of "Pump A" gives "References To Entry - Pump A", and a
                // blank title gives "[NoTitle]".
                get { return String.Format("References To Entry - {0}", String.IsNullOrWhiteSpace(_entryTitle) ? "[NoTitle]" : _entryTitle); }
            }

            public IEnumerable<ReferenceQueryResult> References
            {
                get { return _references; }
                set
                {
                    _references = value;
                    OnPropertyChanged("References");
                }
            }

            public ReferencesToEntryModel(PR3Entry entry, string title)
            {
                // The entry's identifying values are copied here, so later changes to the entry do
                // not change the query.
                Parameter = new EntryHistory.HistoryParameter()
                {
                    EntryID = entry.InternalID,
                    EntryState = entry.State,
                    EntryStateCode = entry.StateCode,
                    EntryDeclarationNumber = entry.DeclarationNumber,
                    EntryNumber = entry.EntryNumber
                };
                _entryTitle = title;
            }
        }
    }
}
