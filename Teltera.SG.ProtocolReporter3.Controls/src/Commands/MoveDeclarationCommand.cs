/*
 * Moves a declaration one place up or down in its submission's list and then renumbers the list.
 * The values of the MoveDirection enum are the index offsets, -1 and +1, stored as an int at
 * construction. CanExecute and Execute both add this offset to the declaration's current index and
 * refuse any position outside the list.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls.Commands
{
    /// <summary>This command changes the position of a declaration in a submission, by moving it
    /// up or down in the list of declarations.</summary>
    public class MoveDeclarationCommand: ICommand
    {
        public enum MoveDirection { Up = -1, Down = 1 };

        public MoveDeclarationCommand(PR3Submission submission, MoveDirection direction)
        {
            _submission = submission;
            _direction = (int)direction;
        }

        private PR3Submission _submission;
        private int _direction;

        /// <summary>Occurs after the declarations in the submission have been renumbered</summary>
        public event Action<PR3Submission> OnDeclarationsRenumbered;

        public bool CanExecute(object declaration)
        {
            var declarat = declaration as PR3Declaration;
            if ((_submission == null) || (declarat == null) || (_submission.Status.IsReadOnly()))
                return false;
            // Example: with three declarations, moving the first one Up gives index -1, which is
            // refused; moving it Down gives index 1, which is allowed.
            var newIndex = _submission.Declarations.IndexOf(declarat) + _direction;
            return ((newIndex >= 0) && (newIndex < _submission.Declarations.Count));
        }

        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested makes WPF re-evaluate CanExecute on its
        /// own after input and focus changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object declaration)
        {
            var declarat = declaration as PR3Declaration;
            if (declarat != null)
            {
                var oldIndex = _submission.Declarations.IndexOf(declarat);
                var newIndex = oldIndex + _direction;
                // The bounds check is repeated because Execute may be invoked without a prior call
                // to CanExecute.
                if ((newIndex < 0) || (newIndex >= _submission.Declarations.Count))
                    return;
                _submission.Declarations.Move(oldIndex, newIndex);
                _submission.RenumberDeclarations();

                if (OnDeclarationsRenumbered != null)
                    OnDeclarationsRenumbered(_submission);
            }
        }
    }
}
