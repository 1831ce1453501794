using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Print3dManager
{
    /// <summary>
    /// This type provides an <see cref="ExtensionInformation"/> wrapper.
    /// </summary>
    public sealed class ExtensionViewModel : ViewModelBase
    {
        private readonly ExtensionManagerViewModel _parent;

        public ExtensionViewModel(ExtensionManagerViewModel parent, ExtensionInformation model)
        {
            _parent = parent;
            Model = model;

            // The command is created only when the extension can be assigned. Assigned must be set
            // before it runs.
            Assign = model.CanAssign
                ? Print3dViewModel.ViewModelHelper.CreateCommand(this, () => Assigned(), CanAssign)
                : Print3dViewModel.ViewModelHelper.DisabledCommand;

            Configure = model.CanConfigure
                ? Print3dViewModel.ViewModelHelper.CreateCommand(this, ConfigureAsync, CanConfigure)
                : Print3dViewModel.ViewModelHelper.DisabledCommand;

            // Update the CanExecute state of the commands by listening to State updates
            // of the view model base (parent).
            Print3dViewModel.ViewModelHelper.ExecuteOnPropertyChanged(parent, "AreExtensionsUsed", () =>
            {
                // The parent's global switch changes this item's command availability, and
                // IsEnabled is raised again so bindings refresh.
                RaisePropertyChanged("IsEnabled");
                Assign.RaiseCanExecuteChanged();
                Configure.RaiseCanExecuteChanged();
            });

            // Update the CanExecute state of the commands by listening to State updates
            // of this viewmodel.
            Print3dViewModel.ViewModelHelper.ExecuteOnPropertyChanged(this, "IsEnabled", () =>
            {
                Assign.RaiseCanExecuteChanged();
                Configure.RaiseCanExecuteChanged();
            });
        }

        public ExtensionInformation Model { get; }

        public string Description
        {
            get => Model.Description;
        }

        public bool IsEnabled
        {
            get => Model.IsEnabledCurrent;
            set
            {
                Model.IsEnabledCurrent = value;
                RaisePropertyChanged("IsEnabled");
                // Adds 1 when the value differs from the original and subtracts 1 when it is set
                // back.
                _parent.TrackChanges((Model.IsEnabledCurrent != Model.IsEnabledOriginal) ? 1 : -1);
            }
        }

        public string Name
        {
            get => Model.Name;
        }

        public string Version
        {
            get => Model.Version;
        }

        public RelayCommand Assign { get; }

        /// <summary>
        /// Requires both this extension and the global switch to be enabled.
        /// </summary>
        private bool CanAssign()
        {
            return (IsEnabled && _parent.AreExtensionsUsed);
        }

        public System.Action Assigned { get; set; }

        /// <summary>
        /// Gets a command that allows a user to trigger the configuration of this extension.
        /// </summary>
        public RelayCommand Configure { get;  }

        /// <summary>
        /// Uses the same rule as CanAssign: this extension and the global switch must both be
        /// enabled.
        /// </summary>
        private bool CanConfigure()
        {
            return (IsEnabled && _parent.AreExtensionsUsed);
        }

        /// <summary>
        /// Runs in global scope, because DriverId and QueueId stay empty.
        /// </summary>
        private void ConfigureAsync()
        {
            var configurator = new ExtensionConfigurator(_parent.View, Model.Id);
            configurator.RunAsync();
        }
    }
}
