/*
 * ICommand that wraps a parameterless Action: it is always executable, drops CanExecuteChanged
 * handlers, and ignores the command parameter.
 */
using System;
using System.Windows.Input;

namespace CyriLia.Framework.ViewModels.Commands
{
    public class VMCommand : ICommand
    {
        Action method;

        public VMCommand(Action method)
        {
            this.method = method;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            method();
        }
    }
}
