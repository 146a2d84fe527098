/*
 * Wraps a delegate pair as an ICommand for bindings: Execute calls the required action, and
 * CanExecute is true unless an optional predicate returns false for the parameter.
 */
using System;
using System.Windows.Input;

namespace FENLARIA.MVVM
{
    public class RelayCommand : ICommand
    {
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        /// <summary>
        /// Subscribers are handed to CommandManager.RequerySuggested, so WPF re-queries CanExecute
        /// after input and focus changes instead of waiting for a signal from this class.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
    }
}
