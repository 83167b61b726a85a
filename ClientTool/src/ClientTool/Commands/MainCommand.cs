/*
 * Adapts a delegate to ICommand: CanExecute always returns true, the parameter goes straight to
 * the delegate, and CanExecuteChanged is never raised.
 */
using System;
using System.Windows.Input;

namespace ClientTool.Commands
{
    public class MainCommand : ICommand
    {
        private readonly Action<object> execute;

        public MainCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
