/*
 * Always reports itself as executable, and its Execute takes no action, so binding it to a control
 * only enables that control.
 */
using System;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls.Commands
{
    public class OpenWorkspaceCommand : ICommand
    {
        public OpenWorkspaceCommand()
        {
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {

        }
    }
}
