using System;
using System.Windows.Input;

namespace QUALERIO
{
    /// <summary>
    /// A command that runs an action.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;

        /// <summary>Creates the command for <paramref name="execute"/>.</summary>
        public RelayCommand(Action execute)
        {
            this.execute = execute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            this.execute();
        }
    }

    /// <summary>
    /// A command that runs an action on its parameter.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        /// <summary>Creates the command for <paramref name="execute"/>.</summary>
        public RelayCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return parameter is T;
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            this.execute((T)parameter);
        }
    }
}
