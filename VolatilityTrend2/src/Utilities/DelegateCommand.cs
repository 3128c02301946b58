/*
 * Wraps an Action<T> and an optional parameterless predicate as a WPF ICommand; Execute casts the
 * bound parameter to T, while CanExecute ignores its parameter.
 */
using System;
using System.Windows.Input;

namespace VolatilityTrend2.Utilities
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> m_funExecute = null;
        private readonly Func<bool> m_funCanExecute = null;

        public DelegateCommand(Action<T> funExecute) : this(funExecute, null) { }

        public DelegateCommand(Action<T> funExecute, Func<bool> funCanExecute)
        {
            m_funExecute = funExecute;
            m_funCanExecute = funCanExecute;
        }

        public bool CanExecute(object objParameter)
        {
            return m_funCanExecute == null || m_funCanExecute();
        }

        public void Execute(object objParameter)
        {
            // A parameter of another type throws InvalidCastException here, and so does a null
            // parameter when T is a non-nullable value type.
            m_funExecute((T)objParameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute on
                // its own cues instead of this class raising the event.
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }
}
