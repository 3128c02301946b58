/*
 * Wraps a pair of delegates as a WPF ICommand, so a bound control can run an action with a typed
 * parameter and, if a predicate is given, ask whether the action is allowed.
 */
using System;
using System.Windows.Input;

namespace SellAndBuyDev.Commands
{
    public class RelayCommand<T> : ICommand where T : class
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command is always enabled. A parameter of any other type
            // reaches the delegates as null, because `as` gives null rather than throwing.
            return _canExecute == null || _canExecute(parameter as T);
        }

        public void Execute(object parameter)
        {
            _execute(parameter as T);
        }

        public event EventHandler CanExecuteChanged;
    }
}
