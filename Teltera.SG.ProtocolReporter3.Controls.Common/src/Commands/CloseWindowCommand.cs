/*
 * Provides a reusable command that closes the Window passed as its parameter; any other parameter,
 * including null, is ignored.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls.Common.Commands
{
    public class CloseWindowCommand : ICommand
    {
        /// <summary>
        /// One shared instance serves every binding because the command keeps no state.
        /// </summary>
        public static readonly ICommand Instance = new CloseWindowCommand();

        public bool CanExecute(object parameter)
        {
            return parameter is Window;
        }

        /// <summary>
        /// This event is never raised, so bindings re-check CanExecute only on their own.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Window wnd = parameter as Window;
                if (wnd != null)
                {
                    wnd.Close();
                }
            }
        }
    }
}
