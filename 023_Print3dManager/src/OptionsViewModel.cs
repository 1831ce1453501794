/*
 * Keeps the option values in a dictionary keyed by property name; each option property reads and
 * writes it through Get and Set, which take the name from CallerMemberName. InitializeAsync
 * snapshots the dictionary as the original values, so it must run after the options have been
 * filled in. GetChangedValues compares against that snapshot, and IsElevationRequired checks
 * whether any changed name is one of the machine options. Storage location and size load on a
 * background task and are set on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using Print3dService;
using Print3dViewModel;

namespace Print3dManager
{
    /// <summary>
    /// The options of the manager: telemetry, tray notifications, hidden jobs, monitor auto-recovery and the storage.
    /// </summary>
    public sealed class OptionsViewModel : ViewModelBase
    {
        // Options that the service or all users share: changing them needs elevation.
        private static readonly string[] MachineOptions = { "IsTelemetryEnabled", "IsLiveMetricsEnabled", "RestartMonitor", "RestartMonitorAttempts", "RestartMonitorInterval" };

        private readonly IView _view;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        /// <summary>
        /// Null until InitializeAsync runs; while it is null, every stored value counts as changed.
        /// </summary>
        private Dictionary<string, object> _originalValues;
        private string _storageLocation;
        private long? _storageSize;

        public OptionsViewModel(IView view)
        {
            _view = view;
        }

        public bool IsTelemetryEnabled { get => Get<bool>(); set => Set(value); }
        public bool IsLiveMetricsEnabled { get => Get<bool>(); set => Set(value); }
        public bool ShowTrayIcon { get => Get<bool>(); set => Set(value); }
        public int NotificationLevel { get => Get<int>(); set => Set(value); }
        public bool ShowPrinterNotifications { get => Get<bool>(); set => Set(value); }
        public bool ShowJobNotifications { get => Get<bool>(); set => Set(value); }
        public bool ShowHiddenJobs { get => Get<bool>(); set => Set(value); }
        public bool RestartMonitor { get => Get<bool>(); set => Set(value); }
        public int RestartMonitorAttempts { get => Get<int>(); set => Set(value); }
        public int RestartMonitorInterval { get => Get<int>(); set => Set(value); }

        public string StorageLocation
        {
            get { return _storageLocation; }
            private set
            {
                _storageLocation = value;
                RaisePropertyChanged("StorageLocation");
            }
        }

        public long? StorageSize
        {
            get { return _storageSize; }
            private set
            {
                _storageSize = value;
                RaisePropertyChanged("StorageSize");
            }
        }

        /// <summary>
        /// Gets whether applying the changed options needs elevation.
        /// </summary>
        public bool IsElevationRequired => GetChangedValues().Any(v => MachineOptions.Contains(v.Name));

        /// <summary>
        /// Remembers the options as shown, then loads the storage information.
        /// </summary>
        public void InitializeAsync()
        {
            _originalValues = new Dictionary<string, object>(_values);
            RefreshStorageInformationAsync();
        }

        public void RefreshStorageInformationAsync()
        {
            _view.TaskScheduler.Run(cancel =>
            {
                var storage = ConfigurationService.GetStorageInformation(cancel);
                // The size is read only for a valid location; otherwise StorageSize becomes null.
                var size = storage.IsLocationValid ? storage.Size.Result : (long?)null;
                _view.RunAsync(() =>
                {
                    StorageLocation = storage.Location;
                    StorageSize = size;
                });
            });
        }

        /// <summary>
        /// Gets the options changed since <see cref="InitializeAsync"/>.
        /// </summary>
        public IEnumerable<(string Name, object Value)> GetChangedValues()
        {
            // A value counts as changed when there is no snapshot, its key was absent at snapshot
            // time, or Equals finds it different; e.g. NotificationLevel snapshotted as 1, set to
            // 2 and back to 1 is not changed. ToArray fixes the result at call time.
            return _values.Where(v => _originalValues == null || !_originalValues.TryGetValue(v.Key, out var original) || !Equals(original, v.Value))
                .Select(v => (v.Key, v.Value)).ToArray();
        }

        private T Get<T>([CallerMemberName] string name = null)
        {
            // Options never set read as their default (false or 0); a stored value of another type
            // makes the cast throw.
            return _values.TryGetValue(name, out var value) ? (T)value : default(T);
        }

        private void Set<T>(T value, [CallerMemberName] string name = null)
        {
            _values[name] = value;
            RaisePropertyChanged(name);
            // Any option change can alter whether elevation is needed, so that derived property is
            // raised too.
            RaisePropertyChanged("IsElevationRequired");
        }
    }
}
