using System;
using System.Windows.Input;

namespace QuikVol.Commands
{
    /// <summary>
    /// Parameters are cast with "as", so an argument of another type reaches the delegates as null.
    /// </summary>
    public class RelayCommand<T> : ICommand where T : class
    {
        private readonly Func<T, bool> _canExecute;
        private readonly Action<T> _execute;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand{T}"/> class.
        /// </summary>
        /// <param name="execute"></param>
        public RelayCommand(Action<T> execute)
        {
            _execute = execute;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RelayCommand{T}"/> class.
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }


        #region IRelayCommand 成員

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always executable.
            return (_canExecute == null) || _canExecute(parameter as T);
        }

        public void Execute(object parameter)
        {
            _execute(parameter as T);
        }

        /// <summary>
        /// This class never raises the event, so bound controls do not requery CanExecute on their
        /// own.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion IRelayCommand 成員
    }
}
