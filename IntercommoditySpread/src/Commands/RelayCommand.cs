/*
 * Wraps delegates as a WPF ICommand. Both Execute and CanExecute hand the command parameter to the
 * stored delegates through an "as T" cast, so a parameter of any other type arrives as null.
 */
using System;
using System.Windows.Input;

namespace IntercommoditySpread.Commands
{
    public class RelayCommand<T>: ICommand where T:class
    {
        private readonly Action<T> _execute;
        private readonly Func<T,bool> _canExecute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public RelayCommand(Action<T> execute, Func<T,bool> canExecute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate, from the one-argument constructor, the command is always
            // executable.
            return _canExecute == null || _canExecute(parameter as T);
        }

        public void Execute(object parameter)
        {
            _execute(parameter as T);
        }

        public event EventHandler CanExecuteChanged;
    }
}
