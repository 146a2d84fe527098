/*
 * Adapts object-typed delegates to the WPF ICommand interface, passing the command parameter
 * through without conversion. A null predicate means the command can always execute.
 * CanExecuteChanged subscribers are attached to CommandManager.RequerySuggested, so WPF re-queries
 * CanExecute on its own input and focus triggers rather than on a call from this class.
 */
using System;
using System.Windows.Input;

namespace RENTERIX.PL.ViewModels
{
    public class ORelayCommand : ICommand
    {
        #region Fields

        private readonly Action<object> mExecute;
        private readonly Predicate<object> mCanExecute;

        #endregion

        #region Constructors

        public ORelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public ORelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // Rejecting a null execute here means Execute never has to check it.
            if (execute == null)
                throw new ArgumentNullException("execute");

            mExecute = execute;
            mCanExecute = canExecute;
        }
        #endregion

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return mCanExecute == null ? true : mCanExecute(parameter);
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

        /// <summary>
        /// Runs the delegate whether or not CanExecute would return true, leaving gating to the
        /// bound control.
        /// </summary>
        public void Execute(object parameter)
        {
            mExecute(parameter);
        }

        #endregion
    }
}
