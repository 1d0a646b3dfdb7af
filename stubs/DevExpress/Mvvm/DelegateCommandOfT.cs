// Stand-in for DevExpress.Mvvm.DelegateCommand<T>: an ICommand over an action taking the command parameter.
using System;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            execute = executeMethod;
            canExecute = canExecuteMethod;
        }

        /// <summary>
        /// In this stub, subscribed handlers are discarded and the event is never raised. In
        /// DevExpress, the command raises CanExecuteChanged (for example through
        /// RaiseCanExecuteChanged), so bound controls query CanExecute again.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(Convert(parameter));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute(Convert(parameter));
        }

        private static T Convert(object parameter)
        {
            return parameter == null ? default(T) : (T)parameter;
        }
    }
}
