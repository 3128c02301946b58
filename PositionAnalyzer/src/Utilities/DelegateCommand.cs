/*
 * Adapts a typed execute delegate and an optional parameterless can-execute delegate to WPF's
 * ICommand, casting the command parameter to T on execute and letting
 * CommandManager.RequerySuggested drive re-checks of whether the command is enabled.
 */
using System;
using System.Windows.Input;

namespace PositionAnalyzer.Utilities
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> m_funExecute = null;
        private readonly Func<bool> m_funCanExecute = null;


        public DelegateCommand(Action<T> funExecute) : this(funExecute, null)
        {

        }

        public DelegateCommand(Action<T> funExecute, Func<bool> funCanExecute)
        {
            m_funExecute = funExecute;
            m_funCanExecute = funCanExecute;
        }

        public bool CanExecute(object objParameter)
        {
            if (m_funCanExecute == null) return true;
            return m_funCanExecute.Invoke();
        }

        public void Execute(object objParameter)
        {
            // A parameter that is not a T makes this cast throw, and so does a null parameter when
            // T is a value type.
            m_funExecute.Invoke((T)objParameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
