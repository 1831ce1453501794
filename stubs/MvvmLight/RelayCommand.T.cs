// Stand-in for GalaSoft.MvvmLight (MvvmLightLibs, which NuGet does not serve): a small replacement written from its callers.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    /// <summary>
    /// A command that relays Execute and CanExecute to delegates taking the command parameter as a <typeparamref name="T"/>
    /// (none passes as default(T); with a parameter of another type it cannot execute).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly WeakDelegate<Action<T>> _execute;
        private readonly WeakDelegate<Func<T, bool>> _canExecute;
        private EventHandler _canExecuteChanged;

        public RelayCommand(Action<T> execute, bool keepTargetAlive = false)
            : this(execute, null, keepTargetAlive)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute, bool keepTargetAlive = false)
        {
            _execute = new WeakDelegate<Action<T>>(execute ?? throw new ArgumentNullException(nameof(execute)), keepTargetAlive);
            if (canExecute != null)
            {
                _canExecute = new WeakDelegate<Func<T, bool>>(canExecute, keepTargetAlive);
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
            return (parameter == null || parameter is T) && (_canExecute == null || (_canExecute.Get()?.Invoke(parameter is T value ? value : default(T)) ?? false));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute.Get()?.Invoke(parameter is T value ? value : default(T));
            }
        }
    }
}
