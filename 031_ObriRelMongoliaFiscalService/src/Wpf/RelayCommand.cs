/*
 * Adapts a delegate pair to WPF's ICommand: Execute calls the action, and CanExecute calls the
 * optional predicate.
 */
using System;
using System.Windows.Input;

namespace ObriRel.MongoliaFiscalService.Wpf
{
    /// <summary>A command running an action, enabled while its condition (if any) holds.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            // A null action is refused at construction, so Execute never meets a null delegate.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A null predicate makes the command always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        /// <summary>
        /// WPF re-queries CanExecute only when CanExecuteChanged fires, so callers call this after
        /// the condition's inputs change.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
