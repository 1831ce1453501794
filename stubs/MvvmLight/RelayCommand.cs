// Stand-in for GalaSoft.MvvmLight (MvvmLightLibs, which NuGet does not serve): a small replacement written from its callers.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    /// <summary>
    /// A command that relays Execute and CanExecute to delegates.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly WeakDelegate<Action> _execute;
        private readonly WeakDelegate<Func<bool>> _canExecute;
        private EventHandler _canExecuteChanged;

        public RelayCommand(Action execute, bool keepTargetAlive = false)
            : this(execute, null, keepTargetAlive)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute, bool keepTargetAlive = false)
        {
            _execute = new WeakDelegate<Action>(execute ?? throw new ArgumentNullException(nameof(execute)), keepTargetAlive);
            if (canExecute != null)
            {
                _canExecute = new WeakDelegate<Func<bool>>(canExecute, keepTargetAlive);
            }
        }

        /// <summary>
        /// Raised by <see cref="RaiseCanExecuteChanged"/>, and when WPF requeries the commands.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                }
            }
            remove
            {
                _canExecuteChanged -= value;
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                }
            }
        }

        public void RaiseCanExecuteChanged()
        {
            _canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || (_canExecute.Get()?.Invoke() ?? false);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute.Get()?.Invoke();
            }
        }
    }
}
