/*
 * Turns a required action and an optional predicate into an ICommand for WPF bindings. Execute
 * runs the action, CanExecute asks the predicate, and change notification is left to the WPF
 * CommandManager.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace ZalveRex.MVVM
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null) { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                // A null action is rejected here, so Execute never needs its own null check.
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Handlers join CommandManager.RequerySuggested, so WPF re-queries CanExecute on
                // its own input and focus events, not on a call from this class.
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
