using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls.Commands
{
    /// <summary>This command renumbers all <see cref="PR3Declaration"/> objects in the current submission.</summary>
    public class RenumberDeclarationsCommand: ICommand
    {
        public RenumberDeclarationsCommand(PR3Submission submission)
        {
            _submission = submission;
        }

        private PR3Submission _submission;

        /// <summary>Occurs after the declarations in the submission have been renumbered</summary>
        public event Action<PR3Submission> OnDeclarationsRenumbered;

        public bool CanExecute(object parameter)
        {
            return (_submission != null);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object initialNumber)
        {
            _submission.InitialDeclarationNumber = initialNumber as int?;
            _submission.RenumberDeclarations();

            if (OnDeclarationsRenumbered != null)
                OnDeclarationsRenumbered(_submission);
        }
    }
}
