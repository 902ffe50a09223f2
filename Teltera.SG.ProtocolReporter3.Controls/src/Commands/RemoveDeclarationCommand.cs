/*
 * Removes a declaration from a submission after the user confirms in a message box. CanExecute
 * requires a submission whose status is not read-only and a declaration as the parameter, and it
 * is requeried through CommandManager. On confirmation, entry additions still pending for the
 * declaration's entries are cancelled by internal ID. The declaration is then removed and the
 * remaining ones renumbered, and OnDeclarationRemoved and the optional model are notified, in that
 * order.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Controls.Commands
{
    public class RemoveDeclarationCommand: ICommand
    {
        public RemoveDeclarationCommand(PR3Submission submission, SubmissionEditorModel model = null)
        {
            _submission = submission;
            _model = model;
        }

        private PR3Submission _submission;
        private SubmissionEditorModel _model;

        /// <summary>Occurs when a declaration is removed from the submission</summary>
        public event Action<PR3Declaration> OnDeclarationRemoved;

        public bool CanExecute(object parameter)
        {
            return ((_submission != null) && (false == _submission.Status.IsReadOnly())
                && (parameter is PR3Declaration));
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            var declaration = parameter as PR3Declaration;
            if (declaration == null) return;

            // OK is the default button; only a Cancel result stops here, and every other result
            // goes on to the deletion.
            var result = MessageBox.Show(string.Format(FormLabels.DeleteDeclarationMessage, declaration.DisplayName)
                        , FormLabels.DeleteDeclaration, MessageBoxButton.OKCancel, MessageBoxImage.Question,
                           MessageBoxResult.OK, MessageBoxStyleHelper.OkToDelete());
            if (result == MessageBoxResult.Cancel)
                return;

            if (declaration.Entries != null)
            {
                // Pending entry additions are cancelled before the declaration leaves the
                // submission; if Entries is null, this step is skipped.
                EditorWindowManager.CancelPendingEntryAddition(declaration.Entries.Select(ent => ent.InternalID).ToArray());
            }

            _submission.Declarations.Remove(declaration);
            _submission.RenumberDeclarations();

            if (OnDeclarationRemoved != null)
                OnDeclarationRemoved(declaration);
            if (_model != null)
                _model.RefreshDeclarationArticles();
        }
    }
}
