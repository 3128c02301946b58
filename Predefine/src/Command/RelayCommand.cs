/*
 * Wraps delegates as ICommand objects: Execute forwards the parameter to the stored action, and
 * CanExecute asks the optional predicate, reporting enabled when none was given. The generic form
 * casts the untyped parameter to T before either call. Neither class raises CanExecuteChanged by
 * itself, so callers invoke RaiseCanExecuteChanged after state that the predicate reads changes.
 */
using System;
using System.Windows.Input;

namespace Puzzle.Predefine.Command
{
    /// <summary>
    /// A command that runs a delegate; CanExecute asks the optional predicate.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Adapts a parameterless action by wrapping it in a lambda that discards the command
        /// parameter.
        /// </summary>
        public RelayCommand(Action execute) : this(o => execute())
        {
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Puzzle.Predefine.Command
{
    /// <summary>
    /// A command with a typed parameter; the parameter is cast to T.
    /// </summary>
    public class RelayCommand<T> : System.Windows.Input.ICommand
    {
        private readonly System.Action<T> _execute;
        private readonly System.Func<T, bool> _canExecute;

        public RelayCommand(System.Action<T> execute, System.Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new System.ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event System.EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The cast throws InvalidCastException when the parameter is not a T, and
            // NullReferenceException for a null parameter when T is a non-nullable value type.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
