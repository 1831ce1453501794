/*
 * Backs the monitor's main window for one print queue. A background refresh connects through a
 * QueueConnection, takes a snapshot of queue, device, driver and printer data as a QueueProperties
 * value, and splits the queue's jobs into a build list and a preprocess list. Queue events from
 * the connection become view-model updates posted to the UI dispatcher, where the shared snapshot
 * field is replaced and change notifications are raised. Job commands from both lists run one
 * after another on a single AsyncUserTask, and a refresh requested while that task is busy runs
 * again once it goes idle. Extension operations are composed with MEF on a queue update that has a
 * driver, then offered as selection-filtered menu entries and as icon buttons whose enabled state
 * is re-checked after a delay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Nordeno.BuildProcessor.Client;
using Nordeno.BuildProcessor.Monitor.Extensibility;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Nordeno.Linq;
using Nordeno.Reflection;
using Nordeno.Threading;
using Zendeno;
using Zendeno.ControlLibrary;
using Print3d.Reporting;
using Print3dManager;
using Print3dViewModel;
using Cfg = Print3dMonitor.Properties.Settings;
using JobTaskType = Print3dViewModel.JobTaskType;
using Utilities = Print3dViewModel.Utilities;

namespace Print3dMonitor
{
    public sealed class MainWindowViewModel : MainWindowViewModelBase, IDisposable
    {
        /// <summary>
        /// The single background worker behind ExecuteAsync. Its BusyStateChanged event keeps
        /// _asyncTaskRunning in step and replays pending refreshes.
        /// </summary>
        private readonly AsyncUserTask _asyncTask = new AsyncUserTask();
        private readonly IView _view;
        private readonly QueueConnection _connection;
        /// <summary>
        /// Written only inside the UI-dispatched BusyStateChanged handler. It gates CanExecuteAsync
        /// and makes Refresh return early while work is running.
        /// </summary>
        private bool _asyncTaskRunning;
        /// <summary>
        /// Set by every Refresh call and cleared only after a full successful reload. If it is
        /// still set when the worker goes idle, Refresh runs again, so a refresh requested during a
        /// purge or job command is not lost.
        /// </summary>
        private bool _refreshPending;
        /// <summary>
        /// A job view model sits in one of these two lists, chosen per job by
        /// Utilities.BelongsToBuildQueue.
        /// </summary>
        private readonly JobCollectionViewModel _buildJobs;
        private readonly JobCollectionViewModel _preprocessJobs;

        /// <summary>
        /// Created lazily by their properties. Each one re-evaluates CanExecute when the job
        /// collections it depends on change.
        /// </summary>
        private RelayCommand _purgeQueues, _purgeBuildQueue, _purgePreprocessQueue;

        private RelayCommand _configureDriver;
        private RelayCommand _configureDevice;
        private RelayCommand _showPrinterSettings;
        private RelayCommand _refreshQueues;
        private RelayCommand _resumeQueues;
        private RelayCommand _copyPrinterPropertiesToClipboard;
        private RelayCommand<IEnumerable<JobViewModel>> _showSecurity;

        /// <summary>
        /// Current snapshot of the connected queue, replaced as a whole on the UI thread by
        /// QueueUpdated and ConnectionLost. Before the first connection it is the default struct,
        /// whose null Queue makes Connected false. DeviceStateChanged writes into its fields in
        /// place.
        /// </summary>
        private QueueProperties _queueProperties;

        /// <summary>
        /// Filled by container.ComposeParts(this) in LoadExtensions. It stays null until then, and
        /// LoadExtensions treats null as "not loaded yet".
        /// </summary>
        [ImportMany(typeof (IJobOperation), RequiredCreationPolicy = CreationPolicy.Shared)]
        [SuppressMessage("Microsoft.Performance", "CS0649")]
        private IEnumerable<Lazy<IJobOperation, IJobOperationMetadata>> _jobOperations;

        /// <summary>
        /// Created on the first LoadManagerSettings call. Each reported settings change triggers
        /// Refresh on the UI thread. Released in Dispose.
        /// </summary>
        private IDisposable _managerSettingsMonitor;

        /// <summary>
        /// Icon-button operations for the build list. They are reset by
        /// LoadCustomPrintQueueOperations and exposed through CustomPrintQueueOperations.
        /// </summary>
        private readonly ObservableCollection<CustomOperationViewModel> _customPrintQueueOperations =
            new ObservableCollection<CustomOperationViewModel>();
        private readonly ObservableCollection<CustomOperationViewModel> _customProcessQueueOperations =
            new ObservableCollection<CustomOperationViewModel>();
        /// <summary>
        /// Read from the manager's user settings on every refresh. While false, jobs flagged
        /// NonBrowsable are filtered out before they reach either list.
        /// </summary>
        private bool _showHiddenJobs;

        /// <summary>
        /// Group bursts of selection or job-state changes into one CanExecute pass over the custom
        /// operation buttons, run 500 ms after scheduling.
        /// </summary>
        private readonly DefferedViewModelUpdater _customPrintQueueOperationUpdater;
        private readonly DefferedViewModelUpdater _customProcessQueueOperationUpdater;

        /// <summary>
        /// Called by ShowSecurity with the only selected job.
        /// </summary>
        internal Action<JobViewModel> EditJobSecurity;

        /// <summary>
        /// Only wires events here; the queue is not contacted until Refresh is called. The updaters
        /// are created first because the custom-operation loaders later schedule them.
        /// </summary>
        public MainWindowViewModel(IView view)
        {
            _view = view;
            _customPrintQueueOperationUpdater = CreateCustomPrintQueueOperationUpdater();
            _customProcessQueueOperationUpdater = CreateCustomProcessQueueOperationUpdater();

            // BusyStateChanged may fire on the worker thread, so the state change is moved to the
            // UI thread. Going idle with a refresh pending starts that refresh. Otherwise all
            // properties are re-raised so commands that use CanExecuteAsync update.
            _asyncTask.BusyStateChanged += busy =>
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _asyncTaskRunning = busy;

                    if (_refreshPending && !busy)
                        Refresh();
                    else
                        ViewModelHelper.RaisePropertiesChanged(this, PropertyChangedHandler);
                });
            };

            // Job events pass the live _queueProperties field by reference, wrapping the single
            // job in an array. A lost connection posts Refresh, which tries to reconnect.
            _connection = new QueueConnection(_view);
            _connection.ConnectionLost += () => DispatcherHelper.RunAsync(Refresh);
            _connection.JobAdded += job => JobCollectionChanged(ref _queueProperties, new[] {job}, JobCollectionChangeType.Added);
            _connection.JobRemoved += job => JobCollectionChanged(ref _queueProperties, new[] {job}, JobCollectionChangeType.Removed);
            _connection.JobUpdated += job => JobCollectionChanged(ref _queueProperties, new[] {job}, JobCollectionChangeType.Modified);
            _connection.DeviceStateChanged += DeviceStateChanged;
            // The snapshot returned by QueueUpdated is not needed here; QueueUpdated already posts
            // it into _queueProperties.
            _connection.QueueUpdated += queue => QueueUpdated(queue);
            _connection.QueueRemoved += () => DispatcherHelper.RunAsync(() => PrinterRemoved());

            // Both lists send their user actions to the same handlers. The handlers act on each
            // JobViewModel's SystemJob through ExecuteAsync.
            _buildJobs = new JobCollectionViewModel();
            _buildJobs.Paused += PauseJobs;
            _buildJobs.Resumed += ResumeJobs;
            _buildJobs.Canceled += CancelJobs;
            _buildJobs.Removed += RemoveJobs;

            _preprocessJobs = new JobCollectionViewModel();
            _preprocessJobs.Paused += PauseJobs;
            _preprocessJobs.Resumed += ResumeJobs;
            _preprocessJobs.Canceled += CancelJobs;
            _preprocessJobs.Removed += RemoveJobs;

            // Priority or Name edited in either list is written back to the underlying job.
            UpdateJobWhenViewModelChanges(_buildJobs);
            UpdateJobWhenViewModelChanges(_preprocessJobs);
        }

        /// <summary>
        /// Compares the dispatcher DispatcherHelper recorded for the UI with the current thread's
        /// dispatcher.
        /// </summary>
        [Obsolete("use ViewModelHelper.EnsureUIThread instead")]
        private static bool IsUIThread
        {
            get { return DispatcherHelper.UIDispatcher == Dispatcher.CurrentDispatcher; }
        }

        /// <summary>
        /// Depends only on the snapshot. ConnectionLost installs a snapshot with a null Queue,
        /// which disables every command that checks this.
        /// </summary>
        private bool Connected
        {
            get { return _queueProperties.Queue != null; }
        }

        private bool CanExecuteAsync
        {
            get { return Connected && !_asyncTaskRunning; }
        }

        /// <summary>
        /// Exceptions thrown on the worker are caught and raised through Error on the UI thread. A
        /// failing job command therefore ends without breaking the worker. Refresh catches
        /// communication and timeout errors itself; other exceptions reach Error.
        /// </summary>
        private void ExecuteAsync(Action action)
        {
            _asyncTask.Execute(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => Error(e));
                }
            });
        }

        /// <summary>
        /// _refreshPending is set before the busy check, so a call made while the worker runs is
        /// remembered and replayed by the BusyStateChanged handler.
        /// </summary>
        public void Refresh()
        {
            _refreshPending = true;

            if (_asyncTaskRunning)
                return;

            ExecuteAsync(() =>
            {
                try
                {
                    // A null queue is reported through ConnectionLost with a "no printer" message.
                    // ConnectionLost calls Refresh again, so reconnection keeps being attempted
                    // while _refreshPending stays set.
                    var queue = _connection.TryConnect();
                    if (queue != null)
                    {
                        queue.Refresh();

                        // Must run before the JobCollection is built, because it sets
                        // _showHiddenJobs, which IncludeNonBrowsable reads.
                        LoadManagerSettings();

                        // The returned local snapshot is used from here on, because
                        // _queueProperties is only replaced later on the UI dispatcher.
                        var queueProperties = QueueUpdated(queue);
                        // Print control is allowed only when a matching printer was found and its
                        // driver reports CanControlPrint.
                        _buildJobs.CanControlPrint = queueProperties.Printer != null &&
                                                     queueProperties.Printer.DriverCapabilities.CanControlPrint;

                        var jobs = new JobCollection(queue);
                        jobs.IncludeDetails = true;
                        jobs.IncludeNonBrowsable = _showHiddenJobs;
                        jobs.Refresh();
                        JobCollectionChanged(ref queueProperties, jobs, JobCollectionChangeType.Reset);

                        // Posted after the job reset, so the status pass in DeviceStateChanged
                        // runs over the freshly loaded build jobs.
                        DeviceStateChanged(queue.GetDeviceMonitor().GetDeviceState());

                        // Cleared on the UI thread, where the BusyStateChanged handler reads it.
                        // This point is reached only when everything above succeeded.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => _refreshPending = false);
                    }
                    else
                    {
                        ConnectionLost(Resources.App.NoPrinterFound);
                    }
                }
                catch (CommunicationException e)
                {
                    ConnectionLost(TaskHelper.GetBaseException(e).Message);
                }
                catch (TimeoutException e)
                {
                    ConnectionLost(TaskHelper.GetBaseException(e).Message);
                }
            });
        }

        /// <summary>
        /// Stops the settings monitor, the connection and both deferred updaters. The monitor field
        /// is nulled so a later LoadManagerSettings would create a new one.
        /// </summary>
        public void Dispose()
        {
            if (_managerSettingsMonitor != null)
            {
                _managerSettingsMonitor.Dispose();
                _managerSettingsMonitor = null;
            }

            _connection.Dispose();
            _customPrintQueueOperationUpdater?.Dispose();
            _customProcessQueueOperationUpdater?.Dispose();
        }

        private enum JobCollectionChangeType
        {
            Added,
            Removed,
            Modified,
            Reset
        }

        /// <summary>
        /// Runs on whichever thread raised the change, either a connection event or the refresh
        /// worker. View models are built there, and the list changes are posted to the UI thread.
        /// queueProperties is only read: connection events pass the live field, while Refresh
        /// passes its fresh local snapshot.
        /// </summary>
        private void JobCollectionChanged(ref QueueProperties queueProperties, IEnumerable<Job> jobs, JobCollectionChangeType changeType)
        {
            // Removal needs only job ids, so it skips filtering and view-model creation. It
            // removes from both lists because the job could be in either.
            if (changeType == JobCollectionChangeType.Removed)
            {
                DispatcherHelper.RunAsync(() =>
                {
                    _buildJobs.Remove(jobs.Select(j => j.Id));
                    _preprocessJobs.Remove(jobs.Select(j => j.Id));
                    PurgeQueues.RaiseCanExecuteChanged();
                });

                return;
            }

            if (!_showHiddenJobs)
                jobs = jobs.Where(j => !j.Flags.HasFlag(JobFlag.NonBrowsable));

            var queue = queueProperties.Queue;
            var jobSensors = queueProperties.JobSensors;
            // Without a queue or job sensor descriptions the change is dropped. JobSensors stays
            // null when Sensors.LoadDescriptions threw FileNotFoundException in QueueUpdated.
            if (queue == null || jobSensors == null)
                return;

            var buildJobs = new List<JobViewModel>(jobs.Count());
            var preprocessJobs = new List<JobViewModel>(jobs.Count());
            foreach (var job in jobs)
            {
                // Each job is classified once: a build-queue job goes to buildJobs, anything else
                // to preprocessJobs.
                var jobView = JobViewModelFactory.CreateJobViewModel(queue, queueProperties.PrinterStatusId, job, jobSensors);

                if (Utilities.BelongsToBuildQueue(job))
                    buildJobs.Add(jobView);
                else
                    preprocessJobs.Add(jobView);
            }
            // ObservableCollection-backed lists bound to the view are changed only on the UI
            // thread.
            DispatcherHelper.RunAsync(() =>
            {
                switch (changeType)
                {
                    case JobCollectionChangeType.Added:
                        _buildJobs.Add(buildJobs);
                        _preprocessJobs.Add(preprocessJobs);
                        break;

                    // A modified job may now belong to the other list. For example, job 7
                    // currently shown in _preprocessJobs but now classified as build is removed
                    // there by id and added to _buildJobs, and the Update calls below then apply
                    // the new state.
                    case JobCollectionChangeType.Modified:
                        // move if required
                        var mustNowBeBuild = buildJobs.Where(i => _preprocessJobs.Any(j => i.SystemJob.Id == j.SystemJob.Id)).ToArray();
                        if (mustNowBeBuild.Any())
                        {
                            _preprocessJobs.Remove(mustNowBeBuild.Select(j => j.SystemJob.Id));
                            _buildJobs.Add(mustNowBeBuild);
                        }

                        var mustNowBePreprocess = preprocessJobs.Where(i => _buildJobs.Any(j => i.SystemJob.Id == j.SystemJob.Id)).ToArray();
                        if (mustNowBePreprocess.Any())
                        {
                            _buildJobs.Remove(mustNowBePreprocess.Select(j => j.SystemJob.Id));
                            _preprocessJobs.Add(mustNowBePreprocess);
                        }

                        // update
                        _preprocessJobs.Update(preprocessJobs);
                        _buildJobs.Update(buildJobs);
                        break;

                    case JobCollectionChangeType.Reset:
                        _buildJobs.Reset(buildJobs);
                        _preprocessJobs.Reset(preprocessJobs);
                        break;

                    default:
                        throw new NotSupportedException("Unexpected change type.");
                }
                
                // Modified only moves or updates jobs, so the combined job count, and with it
                // PurgeQueues' enabled state, cannot change.
                if (changeType != JobCollectionChangeType.Modified)
                    PurgeQueues.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Runs off the UI thread, from Refresh and from the connection's QueueUpdated event. It
        /// builds a complete new snapshot rather than editing the current one. First throws if the
        /// driver lists no printer with the device's model id.
        /// </summary>
        private QueueProperties QueueUpdated(Queue queue)
        {
            var p = new QueueProperties();
            p.Queue = queue;

            p.Device = p.Queue.Device;
            p.Device.Refresh();
            p.Driver = p.Queue.Driver;
            if (p.Driver != null)
            {
                p.Driver.Refresh();
                p.Printer = p.Driver.GetSupportedPrinters().First(x => x.ModelId == p.Device.ModelId);

                // Composes extensions only on the first update that has a driver. After that the
                // non-null _jobOperations makes the call return at once.
                LoadExtensions(p);
            }

            // A missing sensor description file is only traced. JobSensors then stays null, so
            // JobCollectionChanged ignores job changes until a later update loads it.
            try
            {
                p.JobSensors = Sensors.LoadDescriptions(p.Queue).ToDictionary(d => d.Id, d => d);
            }
            catch (FileNotFoundException e)
            {
                Trace.TraceWarning(e.ToString());
            }

            // Each snapshot gets its own ConfigureUIManager. Its activation events re-evaluate the
            // configure commands. DisplayDashboard records whether the device UI could be
            // activated at snapshot time.
            p.ConfigureUI = new ConfigureUIManager(queue);
            p.ConfigureUI.DeviceUIActivation += _ => ConfigureDevice.RaiseCanExecuteChanged();
            p.ConfigureUI.DriverUIActivation += _ => ConfigureDriver.RaiseCanExecuteChanged();
            p.DisplayDashboard = p.ConfigureUI.CanActivateDeviceUI;

            p.PrinterName = queue.Name;
            p.PrinterDescription = queue.Comment;
            p.PrinterLocation = queue.Location;
            p.PrinterAddress = Utilities.GetNetworkLocation(queue, false);
            p.PrinterStatusId = queue.DeviceStatus;
            p.PrinterStatusMessage = queue.DeviceStatusDescription;
            if (p.Printer != null)
                p.PrinterType = p.Printer.Name;
            p.IsQueuePaused = queue.IsPaused;
            p.IsQueueOffline = queue.IsOffline;
            // The offline reason and the error reason are both taken from the queue's
            // ErrorMessage.
            p.QueueOfflineReason = queue.ErrorMessage;
            p.IsQueueError = queue.IsInError;
            p.QueueErrorReason = queue.ErrorMessage;

            // The icon is loaded on the UI thread, where it will be displayed. The snapshot swap
            // and notifications happen together there. p is returned at once, before this runs.
            DispatcherHelper.RunAsync(() =>
            {
                p.PrinterIcon = Utilities.TryLoadDriverImage(p.Printer?.IconFile);
                _queueProperties = p;
                JobSensorsChanged();
                ViewModelHelper.RaisePropertiesChanged(this, PropertyChangedHandler);
            });

            return p;
        }

        /// <summary>
        /// Installs a snapshot that holds only the unavailable flag and reason. Its Queue is null,
        /// so Connected becomes false. Both lists are emptied, and Refresh is requested to try
        /// again.
        /// </summary>
        private void ConnectionLost(string reason)
        {
            var p = new QueueProperties();
            p.IsQueueUnavailable = true;
            p.QueueUnavailableReason = reason;

            DispatcherHelper.RunAsync(() =>
            {
                _queueProperties = p;
                _buildJobs.Reset(Enumerable.Empty<JobViewModel>());
                _preprocessJobs.Reset(Enumerable.Empty<JobViewModel>());
                ViewModelHelper.RaisePropertiesChanged(this, PropertyChangedHandler);

                Refresh();
            });
        }

        /// <summary>
        /// Pairs sensors with values by index, so GetSensorValues must return one value per
        /// requested id, in the same order. For example, sensors [A, B] with values [v0, v1] give
        /// properties A=v0.ToString() and B=v1.ToString(). A null state gives an empty sequence.
        /// </summary>
        private static IEnumerable<PrinterProperty> ExtractPrinterProperties(DeviceState deviceState)
        {
            if (deviceState != null)
            {
                var sensors = deviceState.GetSensors().ToArray();
                var values = deviceState.GetSensorValues(sensors.Select(s => s.Id)).ToArray();

                var result = new List<PrinterProperty>(sensors.Length);
                for (var i = 0; i < sensors.Length; i++)
                {
                    result.Add(new PrinterProperty
                    {
                        Name = sensors[i].Name,
                        Value = values[i].ToString()
                    });
                }

                return result;
            }

            return Enumerable.Empty<PrinterProperty>();
        }

        /// <summary>
        /// Reads sensors on the calling thread and applies the result on the UI thread. The fields
        /// of the current _queueProperties are written in place, so they last until the next
        /// snapshot replaces it. A null state resets the status to default(DeviceStatus) with no
        /// message.
        /// </summary>
        private void DeviceStateChanged(DeviceState deviceState)
        {
            var properties = ExtractPrinterProperties(deviceState);

            DispatcherHelper.RunAsync(() =>
            {
                _queueProperties.PrinterProperties = properties;

                if (deviceState != null)
                {
                    _queueProperties.PrinterStatusId = deviceState.Status;
                    _queueProperties.PrinterStatusMessage = deviceState.StatusDescription;
                }
                else
                {
                    _queueProperties.PrinterStatusId = default(DeviceStatus);
                    _queueProperties.PrinterStatusMessage = null;
                }

                RaisePropertyChanged(nameof(PrinterProperties));
                RaisePropertyChanged(nameof(CopyPrinterPropertiesToClipboard));
                RaisePropertyChanged(nameof(PrinterStatus));
                RaisePropertyChanged(nameof(PrinterStatusId));
                RaisePropertyChanged(nameof(PrinterStatusMessage));

                // Only build jobs are refreshed against the new printer status; preprocess jobs
                // are left as they are.
                foreach (var job in (JobCollectionViewModel)BuildJobs)
                    job.Update(_queueProperties.PrinterStatusId);
            });
        }

        public override JobCollectionViewModelBase BuildJobs
        {
            get { return _buildJobs; }
        }

        public override JobCollectionViewModelBase PreprocessJobs
        {
            get { return _preprocessJobs; }
        }

        /// <summary>
        /// Empty rather than null when no sensor descriptions were loaded.
        /// </summary>
        internal IEnumerable<SensorDescription> JobSensors
        {
            get
            {
                return _queueProperties.JobSensors != null
                    ? _queueProperties.JobSensors.Values
                    : Enumerable.Empty<SensorDescription>();
            }
        }

        /// <summary>
        /// Raised on the UI thread after each new snapshot from QueueUpdated.
        /// </summary>
        internal event Action JobSensorsChanged;

        #region Printer information

        public override string PrinterName
        {
            get { return _queueProperties.PrinterName; }
        }

        public override string PrinterDescription
        {
            get { return _queueProperties.PrinterDescription; }
        }

        public override string PrinterLocation
        {
            get { return _queueProperties.PrinterLocation; }
        }

        public override string PrinterType
        {
            get { return _queueProperties.PrinterType; }
        }

        public override string PrinterAddress
        {
            get { return _queueProperties.PrinterAddress; }
        }

        public override string PrinterStatus
        {
            get { return _queueProperties.PrinterStatusId.ToPrinterStatusString(); }
        }

        public override DeviceStatus PrinterStatusId
        {
            get { return _queueProperties.PrinterStatusId; }
        }

        public override string PrinterStatusMessage
        {
            get { return _queueProperties.PrinterStatusMessage; }
        }

        /// <summary>
        /// Never null. Before any device state arrives, this is empty.
        /// </summary>
        public override IEnumerable<PrinterProperty> PrinterProperties
        {
            get { return _queueProperties.PrinterProperties ?? Enumerable.Empty<PrinterProperty>(); }
        }

        /// <summary>
        /// Copies one tab-separated line per property, name then value, written with the current UI
        /// culture. For example, a property "Nozzle" with value "210" becomes "Nozzle\t210" plus a
        /// newline. Enabled only while at least one property exists; DeviceStateChanged re-raises
        /// this property so the binding picks up the change.
        /// </summary>
        public ICommand CopyPrinterPropertiesToClipboard
        {
            get
            {
                return _copyPrinterPropertiesToClipboard ?? (_copyPrinterPropertiesToClipboard = new RelayCommand(() =>
                {
                    var sb = new StringWriter(ApplicationHelper.CurrentUICulture);
                    foreach (var property in PrinterProperties)
                        sb.WriteLine("{0}\t{1}", property.Name, property.Value);
                    Clipboard.SetText(sb.ToString());
                },
                    () => PrinterProperties.Any()));
            }
        }

        public override bool IsQueuePaused
        {
            get { return _queueProperties.IsQueuePaused; }
        }

        /// <summary>
        /// Built by the view rather than as a RelayCommand. It is enabled whenever a queue is
        /// connected, whether or not the queue is paused.
        /// </summary>
        public ICommand ResumeQueues
        {
            get
            {
                return _resumeQueues ?? (_resumeQueues = _view.CreateCommand(() => _queueProperties.Queue.Resume(), () => Connected));
            }
        }

        public override bool IsQueueOffline
        {
            get { return _queueProperties.IsQueueOffline; }
        }

        public override string QueueOfflineReason
        {
            get { return _queueProperties.QueueOfflineReason; }
        }

        public override bool IsQueueError
        {
            get { return _queueProperties.IsQueueError; }
        }

        public override string QueueErrorReason
        {
            get { return _queueProperties.QueueErrorReason; }
        }

        public override bool IsQueueUnavailable
        {
            get { return _queueProperties.IsQueueUnavailable; }
        }

        public override string QueueUnavailableReason
        {
            get { return _queueProperties.QueueUnavailableReason; }
        }

        private enum PurgeTarget
        {
            BothQueues,
            BuildQueue,
            PreprocessQueue
        }

        /// <summary>
        /// CanPurgeQueue is consulted first, and a false answer cancels the purge. Purging both
        /// lists uses queue.Purge. Purging one list reloads every job, including hidden ones and
        /// local-only jobs when the queue is offline, then deletes the matching jobs in parallel.
        /// Per-job failures are traced and do not stop the others.
        /// </summary>
        private void PurgeQueueAsync(Queue queue, PurgeTarget purgeTarget)
        {
            if (!CanPurgeQueue())
                return;

            ExecuteAsync(() =>
            {
                if (purgeTarget == PurgeTarget.BothQueues)
                    queue.Purge();
                else
                {
                    var jobs = new JobCollection(queue);
                    jobs.IncludeNonBrowsable = true;
                    jobs.LocalOnly = queue.IsOffline;
                    jobs.IncludeDetails = true;
                    jobs.Refresh();

                    // The build target keeps jobs for which BelongsToBuildQueue is true; the
                    // preprocess target keeps the rest.
                    jobs.AsParallel().Where(job => Utilities.BelongsToBuildQueue(job) == (purgeTarget == PurgeTarget.BuildQueue)).ForAll(job =>
                    {
                        try
                        {
                            job.Delete();
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError("Error deleting job {0}: {1}", job.Id, e);
                        }
                    });
                }
            });
        }

        public RelayCommand PurgeQueues
        {
            get
            {
                if (_purgeQueues == null)
                {
                    // Enabled only when connected, the worker is idle and either list holds a job.
                    // Collection changes in both lists re-evaluate it.
                    _purgeQueues = new RelayCommand(
                        () => PurgeQueueAsync(_queueProperties.Queue, PurgeTarget.BothQueues),
                        () => CanExecuteAsync && (_buildJobs.Any() || _preprocessJobs.Any()));

                    _purgeQueues.UpdateOnCollectionChanged(_buildJobs);
                    _purgeQueues.UpdateOnCollectionChanged(_preprocessJobs);
                }

                return _purgeQueues;
            }
        }

        public RelayCommand PurgeBuildQueue
        {
            get
            {
                if (_purgeBuildQueue == null)
                {
                    // Like PurgeQueues, but limited to the build list, so only that list's changes
                    // re-evaluate it.
                    _purgeBuildQueue = new RelayCommand(
                         () => PurgeQueueAsync(_queueProperties.Queue, PurgeTarget.BuildQueue),
                         () => CanExecuteAsync && _buildJobs.Any());

                    _purgeBuildQueue.UpdateOnCollectionChanged(_buildJobs);
                }

                return _purgeBuildQueue;
            }
        }

        public RelayCommand PurgePreprocessQueue
        {
            get
            {
                if (_purgePreprocessQueue == null)
                {
                    // Like PurgeQueues, but limited to the preprocess list, so only that list's
                    // changes re-evaluate it.
                    _purgePreprocessQueue = new RelayCommand(
                        () => PurgeQueueAsync(_queueProperties.Queue, PurgeTarget.PreprocessQueue),
                        () => CanExecuteAsync && _preprocessJobs.Any());

                    _purgePreprocessQueue.UpdateOnCollectionChanged(_preprocessJobs);
                }

                return _purgePreprocessQueue;
            }
        }

        public event Func<bool> CanPurgeQueue;

        /// <summary>
        /// Copies the view's selection into the list's Selection. Job operations and custom
        /// operation contexts read the selection from there.
        /// </summary>
        internal void BuildJobsSelectionChanged(IEnumerable<JobViewModel> selectedJobs)
        {
            _buildJobs.Selection.ResetObservableCollection(selectedJobs);
        }

        internal void PreprocessJobsSelectionChanged(IEnumerable<JobViewModel> selectedJobs)
        {
            _preprocessJobs.Selection.ResetObservableCollection(selectedJobs);
        }

        public ImageSource PrinterIcon
        {
            get { return _queueProperties.PrinterIcon; }
        }

        public RelayCommand ConfigureDriver
        {
            get
            {
                // Enabled only when connected and the current ConfigureUIManager allows the driver
                // UI. Its DriverUIActivation event re-evaluates this.
                return _configureDriver ?? (_configureDriver = new RelayCommand(
                    () => _queueProperties.ConfigureUI.ActivateDriverUIAsync(),
                    () => Connected && _queueProperties.ConfigureUI.CanActivateDriverUI));
            }
        }

        public RelayCommand ConfigureDevice
        {
            get
            {
                // Same pattern as ConfigureDriver, for the device UI.
                return _configureDevice ?? (_configureDevice = new RelayCommand(
                    () => _queueProperties.ConfigureUI.ActivateDeviceUIAsync(),
                    () => Connected && _queueProperties.ConfigureUI.CanActivateDeviceUI));
            }
        }

        public event Action<Exception> Error;

        public event Action PrinterRemoved;

        public event Action<Queue> ShowPrinterSettingsExecuted;

        public RelayCommand ShowPrinterSettings
        {
            // Hands the current snapshot's queue to the subscriber. Enabled whenever connected.
            get { return _showPrinterSettings ?? (_showPrinterSettings = new RelayCommand(() => ShowPrinterSettingsExecuted(_queueProperties.Queue), () => Connected)); }
        }

        public RelayCommand RefreshQueues
        {
            // Disabled while the worker is busy. Refresh itself also returns early in that case,
            // leaving the request pending.
            get { return _refreshQueues ?? (_refreshQueues = new RelayCommand(Refresh, () => CanExecuteAsync)); }
        }

        public bool DisplayDashboard
        {
            get { return _queueProperties.DisplayDashboard; }
        }

        #endregion

        #region Job operations

        /// <summary>
        /// An operation qualifies when its target bits overlap operationTargets and its selection
        /// mode fits. None always fits, Multiple needs at least one job, Single exactly one. With
        /// two selected jobs, None and Multiple operations qualify and Single ones do not. With no
        /// extensions loaded or no match, the default value is returned.
        /// </summary>
        private SuitableJobOperations GetSuitableJobOperations(IEnumerable<JobViewModel> selectedJobs, OperationTargets operationTargets)
        {
            if (_jobOperations == null)
                return default(SuitableJobOperations);

            var suitableJobOperations = _jobOperations
                .Where(o => (o.Metadata.Targets & operationTargets) != 0)
                .Where(o => o.Metadata.SelectionMode == SelectionMode.None
                            || o.Metadata.SelectionMode == SelectionMode.Multiple && selectedJobs.Any()
                            || o.Metadata.SelectionMode == SelectionMode.Single && selectedJobs.Count() == 1);

            if (suitableJobOperations.Any())
            {
                // The context captures the selected job ids at this moment, together with the
                // owner window handle.
                var ctx = new Print3dMonitor.Extensibility.JobOperationContext();
                ctx.JobIds = selectedJobs.Select(j => j.SystemJob.Id).ToArray();
                ctx.OwnerWindowHandle = _view.WindowHandle;

                return new SuitableJobOperations()
                {
                    Context = ctx,
                    Operations = suitableJobOperations,
                    View = _view
                };
            }

            return default(SuitableJobOperations);
        }

        public System.Collections.IEnumerable PrintQueueOperations
        {
            // Passing an empty selection leaves only SelectionMode.None operations for the
            // queue-level menus.
            get { return GetSuitableJobOperations(Enumerable.Empty<JobViewModel>(), OperationTargets.PrintQueue); }
        }

        public System.Collections.IEnumerable ProcessQueueOperations
        {
            get { return GetSuitableJobOperations(Enumerable.Empty<JobViewModel>(), OperationTargets.ProcessQueue); }
        }

        public System.Collections.IEnumerable PrintJobOperations
        {
            get { return GetSuitableJobOperations(_buildJobs.Selection, OperationTargets.PrintQueue); }
        }

        public System.Collections.IEnumerable ProcessJobOperations
        {
            get { return GetSuitableJobOperations(_preprocessJobs.Selection, OperationTargets.ProcessQueue); }
        }

        /// <summary>
        /// Built fresh on each call, so button operations always see the current build-list
        /// selection.
        /// </summary>
        private IJobOperationContext CreateCustomPrintQueueOperationContext()
        {
            return new Print3dMonitor.Extensibility.JobOperationContext
            {
                JobIds = _buildJobs.Selection.Select(j => j.SystemJob.Id).ToArray(),
                OwnerWindowHandle = _view.WindowHandle
            };
        }

        private IJobOperationContext CreateCustomProcessQueueOperationContext()
        {
            return new Print3dMonitor.Extensibility.JobOperationContext
            {
                JobIds = _preprocessJobs.Selection.Select(j => j.SystemJob.Id).ToArray(),
                OwnerWindowHandle = _view.WindowHandle
            };
        }

        /// <summary>
        /// Must run on the view's thread, which VerifyAccess enforces. It is posted there by
        /// LoadExtensions once _jobOperations is set.
        /// </summary>
        private void LoadCustomOperations()
        {
            _view.VerifyAccess();

            LoadCustomPrintQueueOperations();
            LoadCustomProcessQueueOperations();

            CustomOperationLoaded();
        }

        private void LoadCustomPrintQueueOperations()
        {
            // Unlike GetSuitableJobOperations, an operation with Targets None counts for this
            // list. Only operations that have an icon become buttons.
            var customOperations = _jobOperations
                .Where(o => o.Metadata.Targets == OperationTargets.None || o.Metadata.Targets.HasFlag(OperationTargets.PrintQueue))
                .Select(o => new CustomOperationViewModel(_view, o.Value, o.Metadata, CreateCustomPrintQueueOperationContext))
                .Where(vm => vm.Icon != null)
                .ToArray();

            // Selection or job-state changes schedule a delayed CanExecute pass. The handler is
            // attached only when at least one button exists.
            if (customOperations.Any())
                _buildJobs.SelectionOrJobStateChanged += () => _customPrintQueueOperationUpdater.Schedule();

            _customPrintQueueOperations.ResetObservableCollection(customOperations);
        }

        private DefferedViewModelUpdater CreateCustomPrintQueueOperationUpdater()
        {
            // After the delay, builds one context from the current selection and re-evaluates
            // every build-list button with it.
            return new DefferedViewModelUpdater(() =>
            {
                var ctx = CreateCustomPrintQueueOperationContext();
                foreach (var opVM in _customPrintQueueOperations)
                    opVM.RaiseCanExecuteChanged(ctx);
            })
            {
                Delay = TimeSpan.FromMilliseconds(500)
            };
        }

        private DefferedViewModelUpdater CreateCustomProcessQueueOperationUpdater()
        {
            // Same as the build-list updater, but over the preprocess buttons and selection.
            return new DefferedViewModelUpdater(() =>
            {
                var ctx = CreateCustomProcessQueueOperationContext();
                foreach (var opVM in _customProcessQueueOperations)
                    opVM.RaiseCanExecuteChanged(ctx);
            })
            {
                Delay = TimeSpan.FromMilliseconds(500)
            };
        }

        private void LoadCustomProcessQueueOperations()
        {
            // Mirrors LoadCustomPrintQueueOperations for the preprocess list and the ProcessQueue
            // target.
            var customOperations = _jobOperations
                .Where(o => o.Metadata.Targets == OperationTargets.None || o.Metadata.Targets.HasFlag(OperationTargets.ProcessQueue))
                .Select(o => new CustomOperationViewModel(_view, o.Value, o.Metadata, CreateCustomProcessQueueOperationContext))
                .Where(vm => vm.Icon != null)
                .ToArray();

            if (customOperations.Any())
                _preprocessJobs.SelectionOrJobStateChanged += () => _customProcessQueueOperationUpdater.Schedule();

            _customProcessQueueOperations.ResetObservableCollection(customOperations);
        }

        public System.Collections.IEnumerable CustomPrintQueueOperations
        {
            get { return _customPrintQueueOperations; }
        }

        public System.Collections.IEnumerable CustomProcessQueueOperations
        {
            get { return _customProcessQueueOperations; }
        }

        internal event Action CustomOperationLoaded;

        /// <summary>
        /// Disabled extensions still produce an empty operation set and post LoadCustomOperations,
        /// so CustomOperationLoaded is raised either way. Candidate assemblies come from the
        /// printer's and the driver's "MonitorExtensions" properties plus Monitor.Extensions.dll
        /// next to this assembly. Only files that exist are kept.
        /// </summary>
        private void LoadExtensions(QueueProperties queueProperties)
        {
            if (_jobOperations != null)
                // already loaded
                return;

            if (Cfg.Default.DisableExtensions)
            {
                _jobOperations = Enumerable.Empty<Lazy<IJobOperation, IJobOperationMetadata>>();
                _view.RunAsync(LoadCustomOperations);
                return;
            }

            var extensions = new[]
            {
                Path.Combine(AssemblyHelper.GetAssemblyDirectory(GetType()), "Monitor.Extensions.dll")
            };

            var driverExtensions = queueProperties.Driver.Properties
                .Where(p => p.Name == "MonitorExtensions")
                .Select(p => p.Value)
                .Cast<string>();

            var allExtensions = queueProperties.Printer.Properties
                .Where(p => p.Name == "MonitorExtensions")
                .Select(p => p.Value)
                .Cast<string>()
                .Concat(driverExtensions)
                .Concat(extensions)
                .Where(File.Exists);

            // While composition runs, a request for an assembly whose simple name matches the one
            // defining IJobOperation gets the already-loaded assembly, whatever version was asked
            // for. Extensions therefore bind to the host's contract types. The handler is removed
            // in the finally block.
            ResolveEventHandler _resolved = (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Name))
                {
                    var requestedAssembly = typeof(IJobOperation).Assembly;
                    var name = new AssemblyName(e.Name);
                    if (string.CompareOrdinal(name.Name, requestedAssembly.GetName().Name) == 0)
                        return requestedAssembly;
                }

                return null;
            };
            AppDomain.CurrentDomain.AssemblyResolve += _resolved;
            try
            {
                CompositionContainer container;
                try
                {
                    // If catalog creation throws FileNotFoundException, the error is traced and
                    // the method returns with _jobOperations still null. The next queue update
                    // that has a driver tries again.
                    container = new CompositionContainer(
                        new AggregateCatalog(allExtensions.Select(p => new AssemblyCatalog(p))));
                }
                catch (FileNotFoundException e)
                {
                    Trace.TraceWarning(e.ToString());
                    return;
                }

                // Extensions can import IMonitorState to learn the queue id. ComposeParts then
                // fills _jobOperations.
                container.ComposeExportedValue<IMonitorState>(new Print3dMonitor.Extensibility.MonitorState() {QueueId = queueProperties.Queue.Id});
                container.ComposeParts(this);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= _resolved;
            }

            _view.RunAsync(LoadCustomOperations);
        }
        #endregion

        #region Execute jobs operations

        private void PauseJobs(IEnumerable<JobViewModel> jobs)
        {
            // Jobs are paused one by one on the worker. An exception stops the remaining jobs and
            // is reported through Error.
            ExecuteAsync(() =>
            {
                foreach (var job in jobs)
                    job.SystemJob.Pause();
            });
        }

        /// <summary>
        /// Resumes the highest-priority jobs first, and among equal priorities the later submission
        /// first. For jobs A (priority 5, submitted first), B (priority 5, submitted second) and C
        /// (priority 9), the order is C, B, A.
        /// </summary>
        private void ResumeJobs(IEnumerable<JobViewModel> jobs)
        {
            var jobPriorityComparer = JobPriorityComparer.Singleton;
            ExecuteAsync(() =>
            {
                foreach (var job in jobs.OrderByDescending(j => j, jobPriorityComparer))
                    job.SystemJob.Resume();
            });
        }

        private sealed class JobPriorityComparer : IComparer<JobViewModel>
        {
            public static IComparer<JobViewModel> Singleton { get; } = new JobPriorityComparer();
            private JobPriorityComparer() { }

            /// <summary>
            /// Ascending order by Priority, then by SubmitTime. ResumeJobs uses it in descending
            /// order.
            /// </summary>
            public int Compare(JobViewModel x, JobViewModel y)
            {
                var prWise = x.Priority.CompareTo(y.Priority);
                if (prWise != 0)
                    return prWise;

                return x.SubmitTime.CompareTo(y.SubmitTime);
            }
        }

        /// <summary>
        /// Optional confirmation hook. With no subscriber, cancellation proceeds.
        /// </summary>
        internal event Func<IEnumerable<JobViewModel>, bool> CanCancelJobs;

        /// <summary>
        /// Asks for confirmation on the calling thread, then aborts each job on the worker.
        /// </summary>
        private void CancelJobs(IEnumerable<JobViewModel> jobs)
        {
            if (CanCancelJobs != null && !CanCancelJobs(jobs))
                return;

            ExecuteAsync(() =>
            {
                foreach (var job in jobs)
                    job.SystemJob.Abort();
            });
        }

        /// <summary>
        /// For RemoveJobAndMcsData, one CleanDevice call covering all jobs goes to the queue of the
        /// first job, and each job is then deleted with CleanDevice set. RemoveJobForcibly deletes
        /// with Force. A mode that is not listed deletes nothing.
        /// </summary>
        private void RemoveJobs(IEnumerable<JobViewModel> jobs, RemoveJobMode mode)
        {
            ExecuteAsync(() =>
            {
                if(mode == RemoveJobMode.RemoveJobAndMcsData)
                    jobs.First().SystemJob.Queue.CleanDevice(
                        new CleanDeviceOptions() { Jobs = jobs.Select(j => j.SystemJob) });

                foreach (var job in jobs)
                {
                    switch (mode)
                    {
                        case RemoveJobMode.RemoveJob:
                            job.SystemJob.Delete();
                            break;
                        case RemoveJobMode.RemoveJobAndMcsData:
                            job.SystemJob.Delete(new DeleteJobOptions() { CleanDevice = true });
                            break;
                        case RemoveJobMode.RemoveJobForcibly:
                            job.SystemJob.Delete(new DeleteJobOptions { Force = true });
                            break;
                    }
                }
            });
        }

        #endregion

        #region Apply job settings from view models

        private void UpdateJobWhenViewModelChanges(JobCollectionViewModel jobCollection)
        {
            // Each item's Priority and Name changes are watched in both lists and pushed to the
            // underlying job.
            ViewModelHelper.ExecuteOnItemPropertyChanged<JobViewModel>(
                ApplyJobPriority,
                jobCollection,
                nameof(JobViewModel.Priority));

            ViewModelHelper.ExecuteOnItemPropertyChanged<JobViewModel>(
                ApplyJobName,
                jobCollection,
                nameof(JobViewModel.Name));
        }

        private void ApplyJobPriority(JobViewModel jobViewModel)
        {
            // Values are read on the UI thread before dispatch. If the job already has this
            // priority, nothing is committed, so view models built from job data cause no extra
            // commits.
            var priority = jobViewModel.Priority;
            var job = jobViewModel.SystemJob;
            if (job.Priority == priority)
                return;

            ExecuteAsync(() =>
            {
                job.Priority = priority;
                job.Commit();
            });
        }

        private void ApplyJobName(JobViewModel jobViewModel)
        {
            // Same pattern as ApplyJobPriority, for the job name.
            var name = jobViewModel.Name;
            var job = jobViewModel.SystemJob;
            if (job.Name == name)
                return;

            ExecuteAsync(() =>
            {
                job.Name = name;
                job.Commit();
            });
        }
        #endregion

        #region Manager settings

        private void LoadManagerSettings()
        {
            // The monitor is created once; the settings themselves are reloaded on every refresh.
            if (_managerSettingsMonitor == null)
                _managerSettingsMonitor = ManagerControl.CreateUserSettingsMonitor(() => DispatcherHelper.CheckBeginInvokeOnUI(Refresh));

            var managerSetting = ManagerControl.LoadUserSettings();
            _showHiddenJobs = managerSetting.ShowHiddenJobs;
        }

        public ICommand ShowSecurity
        {
            get
            {
                // Enabled only when exactly one job is passed, which is then handed to
                // EditJobSecurity.
                return _showSecurity ?? (_showSecurity = new RelayCommand<IEnumerable<JobViewModel>>(
                    jobs => EditJobSecurity(jobs.Single()),
                    jobs => jobs.HasExactly(1)));
            }
        }
        #endregion

        /// <summary>
        /// Maps each of the four JobTaskType values to its localized display string.
        /// </summary>
        public static ValueToStringConverter<JobTaskType> JobTaskTypeToStringConverter { get; } =
            new ValueToStringConverter<JobTaskType>(new Dictionary<JobTaskType, string>()
            {
                { JobTaskType.Build, Resources.MainWindow.JobTaskBuild },
                { JobTaskType.Preprocess, Resources.MainWindow.JobTaskPreprocess },
                { JobTaskType.Transfer , Resources.MainWindow.JobTaskTransfer },
                { JobTaskType.Upload , Resources.MainWindow.JobTaskUpload }
            });
        #region Queue properties

        /// <summary>
        /// Value type. QueueUpdated builds a new one and swaps it in whole. The default value has a
        /// null Queue, which is what Connected tests.
        /// </summary>
        struct QueueProperties
        {
            public Queue Queue;
            public Device Device;
            public Driver Driver;
            public Printer Printer;
            public ConfigureUIManager ConfigureUI;

            public string PrinterName;
            public string PrinterDescription;
            public string PrinterLocation;
            public string PrinterType;
            public string PrinterAddress;
            public DeviceStatus PrinterStatusId;
            public string PrinterStatusMessage;
            public IEnumerable<PrinterProperty> PrinterProperties;

            public ImageSource PrinterIcon;
            public IDictionary<string, SensorDescription> JobSensors;

            public bool IsQueuePaused;
            public bool IsQueueOffline;
            public string QueueOfflineReason;
            public bool IsQueueError;
            public string QueueErrorReason;
            public bool IsQueueUnavailable;
            public string QueueUnavailableReason;
            public bool DisplayDashboard;
        }
        #endregion
    }
}
