/*
 * Keeps the last known state of a device behind a reader-writer lock and gives derived monitors
 * shared helpers for it. IsEmpty, CurrentDeviceState and Clear read or reset that state under the
 * lock. LogNextDeviceState writes a log line only when the visible state differs.
 * RaiseDeviceStateChangedAsync queues DeviceStateChanged handlers on an exclusive scheduler so
 * they run one at a time, off the caller's thread, and Dispose stops that queue and waits for it
 * to drain.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Print3dService
{
    internal abstract class DeviceMonitor : IDisposable
    {
        protected DeviceMonitor(Zendeno.LogBase log)
        {
            Log = log;
        }

        /// <summary>
        /// Cancelling first makes queued notifications that have not started yet end without
        /// calling their handler. Complete then stops the scheduler pair from taking new work, and
        /// the wait blocks until running tasks finish.
        /// </summary>
        public void Dispose()
        {
            _notifierCts.Cancel();
            _notifier.Complete();
            _notifier.Completion.Wait();
        }

        protected Zendeno.LogBase Log { get; private set; }

        #region DeviceState

        /// <summary>
        /// Null means no state is known; Clear resets it to null.
        /// </summary>
        protected DeviceState? _currentDeviceState = null;
        protected readonly ReaderWriterLockSlim _thisLock = new ReaderWriterLockSlim();

        public bool IsEmpty
        {
            get
            {
                _thisLock.EnterReadLock();
                try
                {
                    return !_currentDeviceState.HasValue;
                }
                finally
                {
                    _thisLock.ExitReadLock();
                }
            }
        }

        public void Clear()
        {
            _thisLock.EnterWriteLock();
            try
            {
                // Runs inside the write lock, so an override can reset its own fields together
                // with the state without a reader seeing a half-cleared object.
                OnClear();
            }
            finally
            {
                _thisLock.ExitWriteLock();
            }
        }

        protected virtual void OnClear()
        {
            _currentDeviceState = null;
        }

        /// <summary>
        /// Reads _currentDeviceState without taking _thisLock and does not store the new state; it
        /// only logs. A change of status is always logged. With the same status, a line is written
        /// only if the description or the loaded object name differs, so repeated identical reports
        /// give one log entry.
        /// </summary>
        protected void LogNextDeviceState(DeviceState nextDeviceState)
        {
            var nextLoadedObjectName = GetLoadedObjectName(nextDeviceState);

            if (_currentDeviceState.HasValue)
            {
                var currentLoadedObjectName = GetLoadedObjectName(_currentDeviceState.Value);
                if (_currentDeviceState.Value.DeviceStateDto.Status == nextDeviceState.DeviceStateDto.Status)
                {
                    if (_currentDeviceState.Value.DeviceStateDto.Description == nextDeviceState.DeviceStateDto.Description
                        && currentLoadedObjectName == nextLoadedObjectName)
                    {
                        // Nothing changed.
                        return;
                    }
                }
            }

            Log.Info("Device status changed to \"{0}\" (loaded is {1}): {2}", nextDeviceState.DeviceStateDto.Status,
                nextLoadedObjectName, nextDeviceState.DeviceStateDto.Description);
        }

        /// <summary>
        /// Picks the first available source in this order: LoadedJob, then LoadedUploadId, then a
        /// non-empty LoadedJobId from the DTO, else "none". For example, with no LoadedJob and
        /// LoadedUploadId "u1" the result is upload "u1", even if LoadedJobId is set.
        /// </summary>
        private static string GetLoadedObjectName(DeviceState deviceState)
        {
            string loadedObjectName;
            if (deviceState.LoadedJob != null)
                loadedObjectName = deviceState.LoadedJob.ToString();
            else if (deviceState.LoadedUploadId != null)
                loadedObjectName = string.Format(CultureInfo.InvariantCulture, "upload \"{0}\"", deviceState.LoadedUploadId);
            else if (deviceState.DeviceStateDto.LoadedJobId != Guid.Empty)
                loadedObjectName = string.Format(CultureInfo.InvariantCulture, "job {0}", deviceState.DeviceStateDto.LoadedJobId);
            else
                loadedObjectName = "none";
            return loadedObjectName;
        }

        public DeviceState CurrentDeviceState
        {
            get
            {
                _thisLock.EnterReadLock();
                try
                {
                    // When no state is known this returns default(DeviceState) instead of
                    // throwing, so this getter alone cannot tell an empty monitor from a default
                    // state.
                    return _currentDeviceState.GetValueOrDefault();
                }
                finally
                {
                    _thisLock.ExitReadLock();
                }
            }
        }

        #endregion
        #region Events

        private readonly CancellationTokenSource _notifierCts = new CancellationTokenSource();
        private readonly ConcurrentExclusiveSchedulerPair _notifier = new ConcurrentExclusiveSchedulerPair();

        public event Action<DeviceState> DeviceStateChanged;

        protected void RaiseDeviceStateChangedAsync(DeviceState deviceState)
        {
            // Returns at once; the handler runs later on the exclusive scheduler.
            Task.Factory.StartNew(() => DeviceStateChanged(deviceState), _notifierCts.Token, TaskCreationOptions.None, _notifier.ExclusiveScheduler);
        }

        #endregion
    }
}
