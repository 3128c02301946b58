/*
 * Adapts a typed delegate to WPF's ICommand: Execute casts the parameter to T and calls the
 * action, CanExecute calls the optional predicate, and change notification is handed to
 * CommandManager.
 */
using System;
using System.Windows.Input;

namespace M2UIControl.Utilities
{
    /// <summary>
    /// version:20161026
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        #region Fields

        private readonly Action<T> m_funExecute;
        private readonly Func<bool> m_funCanExecute;
        #endregion Fields

        #region Constructors

        public DelegateCommand(Action<T> funExecute)
            : this(funExecute, null)
        {
        }

        public DelegateCommand(Action<T> funExecute, Func<bool> funCanExecute)
        {
            m_funExecute = funExecute;
            m_funCanExecute = funCanExecute;
        }
        #endregion Constructors

        /// <summary>
        /// 執行指令
        /// </summary>
        /// <param name="objParameter">參數</param>
        public void Execute(object objParameter)
        {
            // A parameter of another type throws InvalidCastException, and null throws when T is a
            // non-nullable value type.
            m_funExecute((T)objParameter);
        }

        /// <summary>
        /// 是否可執行
        /// </summary>
        /// <param name="objParameter">參數</param>
        /// <returns>是否可執行</returns>
        public bool CanExecute(object objParameter)
        {
            // The command parameter is not passed to the predicate; with no predicate the command
            // is always executable.
            return m_funCanExecute == null || m_funCanExecute();
        }

        /// <summary>
        /// 是否可執行狀態改變時引發
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers are attached to CommandManager.RequerySuggested, so WPF re-evaluates
            // CanExecute on its own triggers or after CommandManager.InvalidateRequerySuggested.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
