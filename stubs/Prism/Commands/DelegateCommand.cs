// Stand-in for Prism: Prism.Commands.DelegateCommand and DelegateCommand<T>, ICommands that run a delegate. The parts
// give no can-execute delegate, so a command can always run.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        bool ICommand.CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => Execute(parameter);

        protected abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        protected override void Execute(object parameter) => _executeMethod();

        /// <summary>Runs the command's action (SymbolSearch calls it from code).</summary>
        public void Execute() => _executeMethod();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        /// <summary>A bound CommandParameter comes as object; null gives default(T).</summary>
        protected override void Execute(object parameter) => _executeMethod(parameter == null ? default(T) : (T)parameter);
    }
}
