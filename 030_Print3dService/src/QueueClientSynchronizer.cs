/*
 * Keeps one local queue in step with the matching queue on a remote print service. Start registers
 * the instance as the notification handler through the connection manager, then starts a timer
 * that calls Synchronize. Each run makes sure an online state exists, prunes cached data of jobs
 * gone remotely once per connection, then swaps changed and unchanged job information with the
 * server. Connection state lives in one RemoteInformation object, online or offline, and readers
 * get a snapshot that is rebuilt and swapped whole under a lock rather than edited. Failed runs
 * double the timer interval up to ten seconds, a successful run resets it to half a second, and
 * fatal errors replace the state with offline information and end the run with an
 * OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Common = Print3dService.Resources.Common;
using Nordeno.CodeMaintenance;
using Nordeno.Diagnostics;
using Nordeno.Threading;
using Zendeno;
using Zendeno.Telemetry;

namespace Print3dService
{
    /// <summary>
    /// Implements IServerNotificationHandler so the shared server connection can push queue, device
    /// and job notifications for this queue into it.
    /// </summary>
    internal sealed class QueueClientSynchronizer : IServerNotificationHandler
    {
        #region Fields

        /// <summary>
        /// Floor of the timer interval: the starting interval in Start and the interval after every
        /// successful run.
        /// </summary>
        static readonly TimeSpan MinSynchronizationInterval =
            TimeSpan.FromSeconds(0.5);
        /// <summary>
        /// Cap for the doubling back-off after failed runs: from 0.5 s the interval goes to 1, 2, 4
        /// and 8 s, then stays at 10 s.
        /// </summary>
        static readonly TimeSpan MaxSynchronizationInterval =
            TimeSpan.FromSeconds(10);

        /// <summary>
        /// Guards writes to _remoteInformation and _remoteInformationSnapshot and to the error
        /// fields, so a notification handler and a timer run don't interleave their updates.
        /// </summary>
        readonly object _remoteInformationLock = new object();
        LossyTimer _synchronizationTimer;
        readonly Queue _queue;
        /// <summary>
        /// Published read view. It starts as an empty snapshot (not offline, no error, no driver)
        /// so the getters work before the first run, and readers copy the reference once and read
        /// from that copy.
        /// </summary>
        RemoteInformationSnapshot _remoteInformationSnapshot =
            new RemoteInformationSnapshot();
        /// <summary>
        /// Null until the first run. After that it is either an OnlineInformation holding live
        /// server data and the device monitor, or an OfflineInformation holding only the recent
        /// error.
        /// </summary>
        RemoteInformation _remoteInformation;
        readonly ServiceInformationDto _serviceInformation;

        #endregion

        /// <summary>
        /// Raised after the published snapshot changes during a sync run or connection setup. It is
        /// invoked with no null check, so a handler has to be attached before Start.
        /// </summary>
        public event Action ConnectionStatusChanged;

        #region Constructors
        public QueueClientSynchronizer(
            Queue queue, ServiceInformationDto serviceInformation)
        {
            _queue = queue;
            _serviceInformation = serviceInformation;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Connect registers this instance as the queue's handler before the timer is created, so
        /// Connection is already set when Synchronize first runs.
        /// </summary>
        public void Start(IServerConnectionManager serverConnectionManager)
        {
            Log.Trace(
                "Synchronizing with {0}:{1}...",
                _queue.Host, _queue.Port);
            Connection = serverConnectionManager.Connect(_queue, this);
            _synchronizationTimer = new LossyTimer(Synchronize, MinSynchronizationInterval);
        }

        /// <summary>
        /// The timer is disposed first so no new run starts, then the remote state (which disposes
        /// an online device monitor), then the registration. Any failure is logged rather than
        /// thrown, and Connection is cleared only after Disconnect succeeds.
        /// </summary>
        public void Stop(IServerConnectionManager serverConnectionManager)
        {
            try
            {
                _synchronizationTimer?.Dispose();
                _remoteInformation?.Dispose();
                if (Connection != null)
                {
                    serverConnectionManager.Disconnect(_queue);
                    Connection = null;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Failed to disconnect gracefully: {e}");
            }
            Log.Trace("Stopped synchronizing with the remote queue.");
        }

        /// <summary>
        /// Overlays remote state onto a DTO built by the caller. The device state is always copied;
        /// when the snapshot carries an error, it adds the Offline or Error flag and keeps any
        /// error message the DTO already has.
        /// </summary>
        public void QueryRemoteState(ref QueueDto dto)
        {
            // A single read of the field, so every value comes from the same snapshot even if a
            // sync run swaps it meanwhile.
            var remoteInformationSnapshot = _remoteInformationSnapshot;
            dto.DeviceState = remoteInformationSnapshot.DeviceState;
            if (remoteInformationSnapshot.ErrorMessage != null)
            {
                dto.Status |= remoteInformationSnapshot.IsOffline
                    ? QueueStatus.Offline
                    : QueueStatus.Error;
                dto.ErrorMessage =
                    dto.ErrorMessage ?? remoteInformationSnapshot.ErrorMessage;
            }
        }

        /// <summary>
        /// Returns the cached service information from an online snapshot. Otherwise it asks the
        /// server directly, and that request can throw if the server can't be reached.
        /// </summary>
        public ServiceInformationDto GetRemoteServiceInformation()
        {
            var serviceInformation = _remoteInformationSnapshot.ServiceInformation;
            if (serviceInformation == null)
            {
                Connection.DoRequest(
                    service => serviceInformation = service.GetServiceInformation());
            }
            return serviceInformation;
        }

        /// <summary>
        /// True before the first sync run, because the initial empty snapshot isn't marked offline.
        /// </summary>
        public bool IsOnline => !_remoteInformationSnapshot.IsOffline;

        /// <summary>
        /// Only an online snapshot carries a driver id, so this returns false while offline or
        /// before the first run. The id may still be Guid.Empty when the remote queue has no
        /// driver.
        /// </summary>
        public bool TryGetAsyncRemoteDriverId(out Guid driverId)
        {
            var snapshot = _remoteInformationSnapshot;
            driverId = snapshot.DriverId ?? default;
            return snapshot.DriverId is { };
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Timer callback for one synchronization run. Timeouts, faults, communication errors and a
        /// missing object other than this queue are recorded and retried with back-off. A removed
        /// remote queue, a connection loop and any unexpected exception switch to offline state and
        /// are rethrown as OperationCanceledException.
        /// </summary>
        void Synchronize()
        {
            // Shared fatal path: it disposes the current state, publishes a fresh offline state
            // carrying the reason, logs it and signals the change. Callers throw the returned
            // exception, so the run ends without the interval being touched.
            Exception AbortSynchronization(
                LogLevel severity,
                Exception reason)
            {
                _remoteInformation?.Dispose();
                var offlineInformation = new OfflineInformation
                                         {
                                             RecentError = reason,
                                             RecentErrorTimestamp = DateTime.UtcNow
                                         };
                lock (_remoteInformationLock)
                {
                    _remoteInformation = offlineInformation;
                    _remoteInformationSnapshot =
                        offlineInformation.CreateSnapshot();
                }

                Log.AddRecord(
                    severity, $"Aborted synchronization: {reason}");
                ConnectionStatusChanged();
                return new OperationCanceledException(reason.Message, reason);
            }

            // Marks errors where the channel itself failed, as opposed to an error reported over a
            // working channel.
            var isCommunicationFault = false;
            Exception error = null;
            TimeSpan nextSynchronizationInterval;
            OnlineInformation onlineInformation;
            try
            {
                // Test hook that simulates a timeout when test mode returns true for this setting,
                // so the retry path can be exercised.
                if (TestHelper.IsEnabled && (bool)TestHelper.Mutate(false, "Server", "TimeoutOnSynchronize"))
                {
                    throw new TimeoutException("TimeoutOnSynchronize");
                }

                // Reuses the existing online state or builds a new one. Building one may throw
                // ConnectionLoopException or the queue-not-found exception.
                onlineInformation = EstablishConnection();

                // Stale job data is pruned once per online state, so it is checked again after
                // each reconnect. The flag is set only after pruning succeeds, so a failed prune
                // is retried on the next run.
                if (!onlineInformation.RemovedLocalDataOfRemovedRemoteJobs)
                {
                    RemoveLocalDataOfRemovedRemoteJobs();
                    onlineInformation.RemovedLocalDataOfRemovedRemoteJobs = true;
                }

                SynchronizeJobs(onlineInformation.ServiceInformation);
            }
            catch (ObjectNotFoundException e)
            {
                // Only a missing queue is fatal; a missing job or other object is retried like any
                // other error.
                if (e.ObjectId == _queue.Id)
                {
                    throw AbortSynchronization(LogLevel.Warning, e);
                }
                error = e;
            }
            catch (ConnectionLoopException e)
            {
                throw AbortSynchronization(LogLevel.Warning, e);
            }
            catch (TimeoutException e)
            {
                error = e;
            }
            catch (FaultException<NoSuchObjectFaultContract> e)
            when (e.Detail.ObjectId == _queue.Id)
            {
                // A server-side no-such-object fault naming this queue means the queue was removed
                // remotely. It is turned into the same local not-found exception used at connect
                // time.
                throw AbortSynchronization(LogLevel.Warning, CreateQueueNotFoundException());
            }
            catch (FaultException e)
            {
                // Any other fault is reported over a live channel, so the online state is kept.
                error = e;
            }
            catch (CommunicationException e)
            {
                // Channel-level failure: the online state is dropped below, so the next run
                // reconnects.
                isCommunicationFault = true;
                error = e;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown as is, without recording an error or changing the
                // interval.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is treated as fatal and logged at error level.
                throw AbortSynchronization(LogLevel.Error, e);
            }

            // Set only when the published snapshot is replaced. It drives both the log line and
            // the ConnectionStatusChanged signal.
            var stateRecomputed = false;
            if (error != null)
            {
                // Only channel failures dispose the online state (releasing its device monitor);
                // the lines below then replace it with offline state.
                if (isCommunicationFault)
                {
                    (_remoteInformation as OnlineInformation)?.Dispose();
                }

                // The innermost exception's message is the one that is de-duplicated and shown to
                // readers.
                var errorMessage = TaskHelper.GetBaseException(error).Message;
                lock (_remoteInformationLock)
                {
                    // Channel failures force an offline state, keeping an existing offline one so
                    // its message list persists. Other errors keep whatever state exists, even an
                    // online one, and create an offline state only before the first connection.
                    if (isCommunicationFault)
                    {
                        _remoteInformation = _remoteInformation as
                                                 OfflineInformation ??
                                             new OfflineInformation();
                    }
                    else if (_remoteInformation == null)
                    {
                        _remoteInformation = new OfflineInformation();
                    }

                    // The error and timestamp are updated on every failure, but the snapshot is
                    // rebuilt only for a message not seen since the last success. A repeating
                    // error therefore doesn't log or raise a change event on every run.
                    _remoteInformation.RecentError = error;
                    _remoteInformation.RecentErrorTimestamp = DateTime.UtcNow;
                    if (!_remoteInformation.RecentErrorMessages
                            .Contains(errorMessage))
                    {
                        _remoteInformation.RecentErrorMessages.Add(
                            errorMessage);
                        _remoteInformationSnapshot =
                            _remoteInformation.CreateSnapshot();
                        stateRecomputed = true;
                    }
                }

                // Back-off doubles the current interval: 0.5 s becomes 1 s, while 8 s would become
                // 16 s and is clamped to 10 s.
                nextSynchronizationInterval =
                    _synchronizationTimer.Interval +
                    _synchronizationTimer.Interval;
                if (nextSynchronizationInterval > MaxSynchronizationInterval)
                {
                    nextSynchronizationInterval = MaxSynchronizationInterval;
                }

                if (stateRecomputed)
                {
                    Log.Warning($"Failed synchronization: {error}");
                }
            }
            else
            {
                lock (_remoteInformationLock)
                {
                    // After a success that follows errors, the errors are cleared and the snapshot
                    // republished. _remoteInformation can't be null here, because
                    // EstablishConnection sets it whenever it returns.
                    if (_remoteInformation.RecentError != null)
                    {
                        _remoteInformation.RecentError = null;
                        _remoteInformation.RecentErrorTimestamp =
                            DateTime.UtcNow;
                        _remoteInformation.RecentErrorMessages.Clear();
                        _remoteInformationSnapshot =
                            _remoteInformation.CreateSnapshot();
                        stateRecomputed = true;
                    }
                }

                // Any successful run resets the interval to the fastest one.
                nextSynchronizationInterval = MinSynchronizationInterval;
                if (stateRecomputed)
                {
                    Log.Trace("Synchronized");
                }
            }

            if (_synchronizationTimer.Interval != nextSynchronizationInterval)
            {
                _synchronizationTimer.Interval = nextSynchronizationInterval;
            }
            // Raised after the lock is released, at most once per run from this point.
            if (stateRecomputed)
            {
                ConnectionStatusChanged();
            }
        }

        /// <summary>
        /// Sends the state of every job that isn't purely local in a single SynchronizeQueue call,
        /// then applies the server's changed jobs locally. Jobs with changes go as full DTOs,
        /// unchanged jobs go by id only, and deleted jobs are left out.
        /// </summary>
        void SynchronizeJobs(ServiceInformationDto serviceInformation)
        {
            var localJobs = _queue.GetJobs(j => j.Locality != JobLocality.LocalJobInLocalQueue).ToArray();
            var localSnapshots = new List<Job.SynchronizationSnapshot>();
            var unchangedJobIds = new List<Guid>();
            foreach (var j in localJobs)
            {
                // The switch has no default, so any other status also leaves the job out.
                switch (j.CreateSynchronizationSnapshot(out var snapshot))
                {
                    case Job.CreateSnapshotStatus.JobDeleted:
                        continue;
                    case Job.CreateSnapshotStatus.Created:
                        localSnapshots.Add(snapshot);
                        continue;
                    case Job.CreateSnapshotStatus.NoChanges:
                        unchangedJobIds.Add(j.Id);
                        continue;
                }
            }

            var localDto = new QueueSyncDto
                           {
                               ChangedJobs = localSnapshots
                                   .Select(j => j.Dto)
                                   .ToArray(),
                               UnchangedJobs = unchangedJobIds.ToArray(),
                               MachineId = Configuration.MachineId,
                               ServiceInformation = _serviceInformation
                           };
            // Local snapshots are confirmed only after this request returns, so a failed request
            // leaves them unconfirmed.
            var remoteDto = Connection.DoRequest<QueueSyncDto>(
                service => service.SynchronizeQueue(_queue.Id, localDto));

            foreach (var snapshot in localSnapshots)
            {
                snapshot.ConfirmSynchronized();
            }

            // Access control is read once and applied to every incoming job.
            var accessControl = _queue.GetAccessControl();

            foreach (var jobDto in remoteDto.ChangedJobs)
            {
                try
                {
                    // If this job's id isn't found locally, the filtered catch below skips it. A
                    // not-found error that names any other object still propagates.
                    var job = _queue.GetJob(jobDto.Id);
                    // When the server has no job priority support, the local priority is kept by
                    // copying it into the incoming DTO before the DTO is applied.
                    if (!serviceInformation.HasJobPriority)
                    {
                        jobDto.Priority = job.Priority;
                    }

                    job.Synchronize(jobDto, accessControl);
                }
                catch (ObjectNotFoundException e)
                when (e.ObjectId == jobDto.Id)
                {
                }
            }
        }

        #endregion

        #region Connection

        /// <summary>
        /// Returns the current online state if there is one. Otherwise it disposes the old state
        /// and performs the handshake in one request: read service information, reject a server
        /// that is this same machine, check that the queue exists remotely, create the device
        /// monitor and fetch the queue. The new state is published and signalled only after all of
        /// these succeed.
        /// </summary>
        OnlineInformation EstablishConnection()
        {
            if (_remoteInformation is OnlineInformation onlineInformation)
                return onlineInformation;
            
            _remoteInformation?.Dispose();
            onlineInformation = new OnlineInformation();

            QueueDto queueInformation = null;
            Connection.DoRequest(channel =>
            {
                onlineInformation.ServiceInformation =
                    channel.GetServiceInformation();

                Log.Info(
                    $"Connected to {_queue.Host}:{_queue.Port} " +
                    $"(file port: " +
                    $"{onlineInformation.ServiceInformation.FileTransferPort})");

                if (onlineInformation.ServiceInformation.MachineId ==
                    Configuration.MachineId)
                {
                    // The remote service reports this machine's own id, so the queue points back
                    // at this service; the caller treats this as fatal.
                    throw new ConnectionLoopException();
                }

                if (!channel.GetQueues().Contains(_queue.Id))
                {
                    throw CreateQueueNotFoundException();
                }

                // The monitor forwards each device state change to local notifications for this
                // queue.
                onlineInformation.DeviceMonitor =
                    new RemoteDeviceMonitor(_queue);
                onlineInformation.DeviceMonitor.DeviceStateChanged +=
                    deviceState => Notifier.NotifyDeviceStateChanged(
                                    _queue, deviceState.DeviceStateDto);

                queueInformation = channel.GetQueue(_queue.Id);
            });

            lock (_remoteInformationLock)
            {
                // The fetched queue is used unless queue data is already present, and an empty
                // device monitor is seeded with the queue's device state.
                if (onlineInformation.QueueInformation == null)
                    onlineInformation.QueueInformation = queueInformation;
                if (onlineInformation.QueueInformation.DeviceState != null &&
                    onlineInformation.DeviceMonitor.IsEmpty)
                    onlineInformation.DeviceMonitor.AddUnorderedState(onlineInformation.QueueInformation.DeviceState);
                // Once the state and snapshot are published here, the notification handlers act on
                // this state.
                _remoteInformation = onlineInformation;
                _remoteInformationSnapshot = onlineInformation.CreateSnapshot();
            }

            // Signalled outside the lock. Synchronize may signal again in the same run when it
            // clears earlier errors.
            ConnectionStatusChanged();

            return onlineInformation;
        }

        #endregion

        #region Notifications

        #region Implementation of IServerNotificationHandler

        /// <summary>
        /// Ignored unless online. It replaces the queue data and clears the device monitor when the
        /// queue reports no driver. The local notification is sent after the lock is released.
        /// </summary>
        void IServerNotificationHandler.QueueUpdated(
            QueueUpdatedNotificationDto dto)
        {
            lock (_remoteInformationLock)
            {
                if (!(_remoteInformation is OnlineInformation
                         onlineInformation))
                {
                    return;
                }
                onlineInformation.QueueInformation = dto.Queue;
                if (onlineInformation.QueueInformation.DriverId == Guid.Empty)
                {
                    onlineInformation.DeviceMonitor.Clear();
                }
                _remoteInformationSnapshot =
                    onlineInformation.CreateSnapshot();
            }
            Notifier.NotifyQueueUpdated(_queue);
        }

        /// <summary>
        /// Passed to the device monitor and the snapshot rebuilt; ignored while offline.
        /// </summary>
        void IServerNotificationHandler.DeviceStateChanged(
            DeviceStateChangedNotificationDto dto)
        {
            lock (_remoteInformationLock)
            {
                if (!(_remoteInformation is OnlineInformation
                         onlineInformation))
                {
                    return;
                }
                onlineInformation.DeviceMonitor.AddUnorderedState(
                    dto.DeviceState);
                _remoteInformationSnapshot =
                    onlineInformation.CreateSnapshot();
            }
        }

        /// <summary>
        /// Job notifications are queued for the notifier without touching remote state, so they are
        /// handled whether online or offline.
        /// </summary>
        void IServerNotificationHandler.JobAdded(JobAddedNotificationDto dto)
        {
            Notifier.QueueNotification(
                new JobAddedNotification(_queue, dto));
        }

        /// <summary>
        /// Besides the notification, this deletes the removed job's cached file batch replicas.
        /// </summary>
        void IServerNotificationHandler.JobRemoved(JobRemovedNotificationDto dto)
        {
            Notifier.QueueNotification(
                new JobRemovedNotification(_queue, dto));
            DeleteRemoteJobCaches(dto.JobId);
        }

        void IServerNotificationHandler.JobUpdated(JobUpdatedNotificationDto dto)
        {
            Notifier.QueueNotification(
                new JobUpdatedNotification(_queue, dto));
        }

        #endregion

        void DeleteRemoteJobCaches(Guid jobId)
        {
            ConfigurationHelper.DeleteFileBatchReplicasSafely(_queue, jobId);
        }

        /// <summary>
        /// Finds jobs that still have cached file batch replicas for this queue and asks the server
        /// which of them still exist, including non-browsable ones. Caches of the rest are deleted,
        /// and no request is made when nothing is cached.
        /// </summary>
        void RemoveLocalDataOfRemovedRemoteJobs()
        {
            var remoteJobIds = Configuration.Storage.GetJobIdsHavingFileBatchReplicas(_queue.StorageEntity).ToArray();
            if (remoteJobIds.Any())
            {
                var existingRemoteJobIds = Connection
                .DoRequest<QueryJobsResult>(service => service.QueryJobs(
                    new QueryJobsParameters
                    {
                        MachineId = Configuration.MachineId,
                        QueueId = _queue.Id,
                        JobIds = remoteJobIds,
                        IncludeNonBrowsable = true
                    }))
                .Jobs.Select(j => j.Id)
                .ToArray();

                // Example: cached ids A, B and C with the server returning A and C, so only B's
                // cache is deleted.
                foreach (var removedRemoteJobId in remoteJobIds.Except(existingRemoteJobIds))
                {
                    DeleteRemoteJobCaches(removedRemoteJobId);
                }
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Flat view handed to readers; a new instance is built for each change instead of editing
        /// one in place.
        /// </summary>
        sealed class RemoteInformationSnapshot
        {
            public bool IsOffline { get; set; }
            public string ErrorMessage { get; set; }
            public ServiceInformationDto ServiceInformation { get; set; }
            public DeviceStateDto DeviceState { get; set; }
            public Guid? DriverId { get; set; }
        }

        /// <summary>
        /// State shared by both modes: the latest error, when it was set or cleared, and the
        /// distinct messages since the last success.
        /// </summary>
        abstract class RemoteInformation : IDisposable
        {
            public Exception RecentError { get; set; }
            public DateTime RecentErrorTimestamp { get; set; }
            public ICollection<string> RecentErrorMessages { get; } = new List<string>();
            public abstract RemoteInformationSnapshot CreateSnapshot();
            public virtual void Dispose()
            {
            }
        }

        /// <summary>
        /// Offline snapshots always report offline with the base exception's message, so
        /// RecentError is set before each CreateSnapshot call in this class.
        /// </summary>
        sealed class OfflineInformation : RemoteInformation
        {
            public override RemoteInformationSnapshot CreateSnapshot()
            {
                return new RemoteInformationSnapshot
                       {
                           IsOffline = true,
                           ErrorMessage = TaskHelper.GetBaseException(RecentError).Message
                       };
            }
        }

        /// <summary>
        /// Owns the device monitor, which Dispose releases.
        /// </summary>
        sealed class OnlineInformation : RemoteInformation
        {
            public override void Dispose()
            {
                DeviceMonitor.Dispose();
                base.Dispose();
            }
            public ServiceInformationDto ServiceInformation { get; set; }
            public QueueDto QueueInformation { get; set; }
            public RemoteDeviceMonitor DeviceMonitor { get; set; }
            /// <summary>
            /// Starts false on every new online state, so pruning runs once after each connect or
            /// reconnect.
            /// </summary>
            public bool RemovedLocalDataOfRemovedRemoteJobs { get; set; }

            /// <summary>
            /// A recorded sync error takes precedence over an error status the remote queue reports
            /// itself. IsOffline stays false even with an error, so QueryRemoteState flags it as
            /// Error rather than Offline.
            /// </summary>
            public override RemoteInformationSnapshot CreateSnapshot()
            {
                string errorMessage = null;
                if (RecentError != null)
                {
                    errorMessage = TaskHelper.GetBaseException(RecentError).Message;
                }
                else if (QueueInformation.Status.HasFlag(QueueStatus.Error))
                {
                    errorMessage = QueueInformation.ErrorMessage;
                }
                return new RemoteInformationSnapshot
                       {
                           DeviceState = DeviceMonitor.CurrentDeviceState.DeviceStateDto,
                           DriverId = QueueInformation.DriverId,
                           ErrorMessage = errorMessage,
                           ServiceInformation = ServiceInformation
                       };
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Context services are reached through the queue, which implements IObjectContext.
        /// </summary>
        Configuration Configuration => ((IObjectContext)_queue).Configuration;

        LogBase Log => ((IObjectContext)_queue).Log;

        IServerNotifier Notifier => ((IObjectContext)_queue).Notifier;

        ITelemetryService Telemetry => ((IObjectContext)_queue).Telemetry;
        public IServerConnection Connection { get; private set; }
        #endregion
        /// <summary>
        /// Same exception as for a queue missing at connect time, so Synchronize handles both paths
        /// through its ObjectNotFoundException case.
        /// </summary>
        Exception CreateQueueNotFoundException() => new ObjectNotFoundException(
            _queue.Id,
            typeof(Queue),
            Common.AbsentRemoteQueue);
    }
}
