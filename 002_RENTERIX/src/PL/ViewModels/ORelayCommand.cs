/*
 * Adapts delegates to WPF's ICommand so that view models can expose actions to bindings. Each
 * class keeps an execute action and an optional predicate, and without a predicate the command can
 * always run. Neither raises its own change event: subscribers are attached to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute when its input manager suggests
 * it. The generic form casts the command parameter to T before calling either delegate.
 */
#pragma warning disable CS8618
#pragma warning disable CS0067

using System;
using System.Windows;
using System.Windows.Input;


namespace RENTERIX.PL.ViewModels
{
    #region Relay commanad
    public class ORelayCommand : ICommand
    {
        #region Fields

        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        #endregion

        #region Constructors

        public ORelayCommand(Action<object> execute)
            : this(execute, null)
        {

        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public ORelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A missing action fails here at construction rather than at the first Execute.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand Members

        
        public bool CanExecute(object parameter)
        {
            //Return True if our _canExecute method is null, otherwise return the method's result.
            return _canExecute == null || _canExecute.Invoke(parameter);
        }

        /// <summary>
        /// Through RequerySuggested, a bound control refreshes its enabled state only when WPF
        /// requeries, not when the predicate's inputs change.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        #endregion
    }

    public class ORelayCommand<T> : ICommand
    {
        #region Fields

        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        #endregion // Fields

        #region Constructors

        public ORelayCommand(Action<T> execute)
            : this(execute, null)
        {

        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public ORelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion // Constructors

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The cast throws when the parameter is not a T, and also throws on a null parameter
            // when T is a value type.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The parameter follows the same cast rule as in CanExecute.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        #endregion // ICommand Members 
    }
    #endregion
}
