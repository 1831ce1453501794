/*
 * Wraps one job operation as a bindable entry with a display name, an optional 15×15 icon and a
 * command built by ViewModelHelper.CreateCommand for the view. Execution always gets a new context
 * from the factory. The can-execute check uses the context passed to RaiseCanExecuteChanged while
 * that call runs, and the factory's context otherwise.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Nordeno.BuildProcessor.Monitor.Extensibility;
using Print3dViewModel;
using Image = System.Windows.Controls.Image;

namespace Print3dMonitor
{
    internal sealed class CustomOperationViewModel : ViewModelBase
    {
        private readonly RelayCommand _command;
        /// <summary>
        /// Non-null only during RaiseCanExecuteChanged, so that the can-execute lambda checks
        /// against the caller's context.
        /// </summary>
        private IJobOperationContext _context;

        public CustomOperationViewModel(
            IView view,
            IJobOperation operation,
            IJobOperationMetadata metadata,
            Func<IJobOperationContext> contextFactory)
        {
            Name = operation.DisplayName;

            ImageSource icon = Utilities.TryLoadDriverImage(metadata.Icon);

            // When no image is returned, Icon stays null.
            if (icon != null)
            {
                Icon = new Image
                {
                    Height = 15,
                    Source = icon,
                    Stretch = Stretch.Uniform,
                    Width = 15
                };
            }

            _command = ViewModelHelper.CreateCommand(
                view,
                () => operation.Execute(contextFactory()),
                () => operation.CanExecute(_context ?? contextFactory()));
        }

        public string Name { get; }

        public object Icon { get; }

        public ICommand Command => _command;

        public void RaiseCanExecuteChanged(IJobOperationContext context)
        {
            _context = context;

            // Any CanExecute query made while the event is raised sees the given context. The
            // finally block clears it even if a handler throws, so later queries go back to the
            // factory.
            try
            {
                _command.RaiseCanExecuteChanged();
            }
            finally
            {
                _context = null;
            }
        }
    }
}
