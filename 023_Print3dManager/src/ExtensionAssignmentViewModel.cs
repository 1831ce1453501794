/*
 * Tree-node view models for one extension's assignment to drivers and to their queues. Each node
 * wraps the model entry at the extension's index in the driver's or queue's ExtensionAssignments
 * list. Toggling IsEnabled writes straight to that model and reports to the owning
 * ExtensionAssignmentManagerViewModel whether the value now differs from the loaded one. A driver
 * node holds queue nodes as children and configures only through the first child whose Configure
 * command can execute; each queue toggle makes the parent re-check that command.
 * TryGetPendingChanges turns a changed node into an ExtensionAssignmentData keyed by the driver or
 * queue id.
 */
using System.Linq;
using GalaSoft.MvvmLight.Command;

namespace Print3dManager
{
    /// <summary>
    /// This class provides a wrapper around the model type <see cref="DriverExtensionAssignment"/>.
    /// This type exposes properties that allow the view to show the item, and it provides the capability
    /// of configuring a particular extension.
    /// </summary>
    public sealed class DriverExtensionAssignmentViewModel : ExtensionAssignmentViewModel
    {
        public DriverExtensionAssignmentViewModel(ExtensionAssignmentManagerViewModel owner, ExtensionInformation extension, DriverInformation driver)
        {
            _owner = owner;
            _extension = extension;
            _driver = driver;
            // The extension's Index selects its slot, so the driver's list needs an entry at that
            // index; the model object comes from the owner's ExtensionManagerModel and is shared
            // with it.
            _model = _driver.ExtensionAssignments[_extension.Index];

            // Whether a real command exists is decided once, here, from the driver assignment
            // model's CanConfigure; otherwise the helper's disabled command is used.
            Configure = _model.CanConfigure
                ? Print3dViewModel.ViewModelHelper.CreateCommand(this, ConfigureAsync, CanConfigure)
                : Print3dViewModel.ViewModelHelper.DisabledCommand;
        }

        public override bool IsEnabled
        {
            get => _model.IsEnabledCurrent;
            set
            {
                _model.IsEnabledCurrent = value;
                OnPropertyChanged("IsEnabled");
                // Adds one when the value moves away from the original and subtracts one when it
                // returns, so a toggle and its undo cancel out: false to true gives +1, then true
                // to false gives -1.
                _owner.TrackChanges((_model.IsEnabledCurrent != _model.IsEnabledOriginal) ? 1 : -1);
            }
        }

        public override string Name
        {
            get => _model.Name;
        }

        public string Version
        {
            get => _model.Version;
        }

        /// <summary>
        /// Restores the loaded state directly in the model; the manager calls this for every node
        /// in its Cleanup.
        /// </summary>
        public override void DiscardChanges()
        {
            _model.IsEnabledCurrent = _model.IsEnabledOriginal;
        }

        public override bool TryGetPendingChanges(out ExtensionAssignmentData data)
        {
            // Unchanged nodes yield no data. The Id written below is the driver's id, not the
            // extension's; ExtensionChange.Apply pairs it with the extension id of the enclosing
            // ExtensionApplyData.
            if (IsEnabled == _model.IsEnabledOriginal)
            {
                data = default;
                return false;
            }

            data = new ExtensionAssignmentData
            {
                Id = _driver.Id,
                IsEnabled = IsEnabled
            };

            return true;
        }

        public override RelayCommand Configure { get; }

        private bool TryGetConfigurableQueue(out QueueExtensionAssignmentViewModel queue)
        {
            // Children are queue nodes added in GetExtensionAssignments; the first one whose own
            // Configure can execute is chosen.
            queue = Children.Cast<QueueExtensionAssignmentViewModel>()
                        .FirstOrDefault(q => q.Configure.CanExecute(null));

            return queue != null;
        }

        private bool CanConfigure()
        {
            // Requires the driver node to be enabled and at least one child queue whose Configure
            // command can execute.
            return (IsEnabled && TryGetConfigurableQueue(out _));
        }

        private void ConfigureAsync()
        {
            // CanConfigure has already required such a queue, so the result is used without a
            // check.
            TryGetConfigurableQueue(out var queue);
            queue.Configure.Execute(null);
        }

        private readonly ExtensionAssignmentManagerViewModel _owner;
        private readonly ExtensionInformation _extension;
        private readonly DriverInformation _driver;
        private readonly DriverExtensionAssignment _model;
    }

    /// <summary>
    /// This class provides a wrapper around the model type <see cref="QueueExtensionAssignment"/>.
    /// This type exposes properties that allow the view to show the item, and it provides the capability
    /// of configuring a particular extension.
    /// </summary>
    public sealed class QueueExtensionAssignmentViewModel : ExtensionAssignmentViewModel
    {
        public QueueExtensionAssignmentViewModel(ExtensionAssignmentManagerViewModel owner, ExtensionInformation extension, QueueInformation queue, DriverInformation driver)
        {
            _owner = owner;
            _extension = extension;
            _queue = queue;
            _driver = driver;
            // Same index lookup as the driver node, but in the queue's own assignment list.
            _model = _queue.ExtensionAssignments[_extension.Index];

            // Unlike the driver node, availability here follows the extension's CanConfigure
            // rather than the assignment model's.
            Configure = extension.CanConfigure
                ? Print3dViewModel.ViewModelHelper.CreateCommand(this, ConfigureAsync, CanConfigure)
                : Print3dViewModel.ViewModelHelper.DisabledCommand;
        }

        public override bool IsEnabled
        {
            get => _model.IsEnabledCurrent;
            // Besides tracking the change, the setter makes the parent driver node re-evaluate its
            // Configure command, because that command's CanConfigure depends on which child queues
            // are enabled.
            set
            {
                _model.IsEnabledCurrent = value;
                OnPropertyChanged("IsEnabled");
                _owner.TrackChanges((_model.IsEnabledCurrent != _model.IsEnabledOriginal) ? 1 : -1);
                ((DriverExtensionAssignmentViewModel)Parent).Configure.RaiseCanExecuteChanged();
            }
        }

        public override string Name
        {
            get => _model.Name;
        }

        public override void DiscardChanges()
        {
            _model.IsEnabledCurrent = _model.IsEnabledOriginal;
        }

        /// <summary>
        /// Keyed by the queue id; unchanged queues yield no data.
        /// </summary>
        public override bool TryGetPendingChanges(out ExtensionAssignmentData data)
        {
            if (IsEnabled == _model.IsEnabledOriginal)
            {
                data = default;
                return false;
            }

            data = new ExtensionAssignmentData
            {
                Id = _queue.Id,
                IsEnabled = IsEnabled
            };

            return true;
        }

        public override RelayCommand Configure { get; }

        private bool CanConfigure()
        {
            return IsEnabled;
        }

        private void ConfigureAsync()
        {
            // Both ids are set, so ExtensionConfigurator takes its driver-scope branch and loads
            // the extension for this queue and driver; the work runs through the view's task
            // scheduler.
            new ExtensionConfigurator(_owner.View, _extension.Id)
            {
                DriverId = _driver.Id,
                QueueId = _queue.Id
            }.RunAsync();
        }

        private readonly ExtensionAssignmentManagerViewModel _owner;
        private readonly ExtensionInformation _extension;
        private readonly QueueInformation _queue;
        private readonly DriverInformation _driver;
        private readonly QueueExtensionAssignment _model;
    }
}
