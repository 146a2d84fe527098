/*
 * Adapts typed delegates to the WPF ICommand interface. Execute and CanExecute cast the bound
 * parameter to T and pass it on, and a missing predicate leaves the command always enabled.
 * Re-evaluation is driven by CommandManager.RequerySuggested rather than by the command itself.
 */
using System;
using System.Windows.Input;

namespace RENTERIX.PL.ViewModels
{
    public class ORelayCommand<T> : ICommand
    { 
        readonly Action<T> mExecute;
        readonly Predicate<T> mCanExecute;

        public ORelayCommand(Action<T> execute) : this(execute, null)
        {
        }

        public ORelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // Only execute is mandatory, and canExecute may be null.
            if (execute == null)
                throw new ArgumentNullException("execute");

            mExecute = execute;
            mCanExecute = canExecute;
        }
        
        /// <summary>
        /// The debugger steps over this method, which WPF calls often.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return mCanExecute == null ? true : mCanExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            // A parameter that is not a T makes the cast throw InvalidCastException.
            mExecute((T)parameter);
        }
    }
}
