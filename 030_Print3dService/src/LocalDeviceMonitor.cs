/*
 * Keeps the current device state for one queue, built either from raw driver reports or from an
 * error raised by the service. A service-side failure latches: once set, later driver states are
 * dropped until OnClear resets the latch. Each accepted state is logged, stored under the base
 * class write lock, and then announced through RaiseDeviceStateChangedAsync after that lock is
 * released. Driver reports are parsed into a status record, and while a print is active its upload
 * id is matched to an executing job.
 */
using System;
using System.Linq;
using Nordeno.Globalization;
using Zendeno;
using Print3d.Reporting;

namespace Print3dService
{
    internal sealed class LocalDeviceMonitor : DeviceMonitor
    {
        private readonly IQueueContext _ownerContext;
        /// <summary>
        /// Set only through SetFailureState. While it is true, driver updates are ignored.
        /// </summary>
        private bool _failureState;

        public LocalDeviceMonitor(IQueueContext ownerContext) : base(ownerContext.Log)
        {
            _ownerContext = ownerContext;
        }

        protected override void OnClear()
        {
            base.OnClear();
            _failureState = false;
        }

        public void SetFailureState(Exception reason)
        {
            // The synthetic error state uses order 1, and its description is the message of the
            // innermost exception.
            var newState = new DeviceState
            {
                DeviceStateDto = new DeviceStateDto
                {
                    Order       = 1,
                    Timestamp   = DateTime.UtcNow,
                    Status      = DeviceStatus.Error,
                    Description = reason.GetBaseException().Message
                }
            };
            // The upgradeable read lock lets the helper test the latch and then take the write
            // lock without releasing in between. Only one thread can hold upgradeable mode at a
            // time.
            _thisLock.EnterUpgradeableReadLock();
            try
            {
                AddOrderedState(newState, true);
            }
            finally
            {
                _thisLock.ExitUpgradeableReadLock();
            }
        }

        public void AddOrderedState(DriverHost.DeviceStateDto rawDeviceState)
        {
            var     newState = ToDeviceState(rawDeviceState);
            _thisLock.EnterUpgradeableReadLock();
            try
            {
                AddOrderedState(newState, false);
            }
            finally
            {
                _thisLock.ExitUpgradeableReadLock();
            }
        }

        private void AddOrderedState(DeviceState nextDeviceState, bool failureState)
        {
            // The latch is tested under the upgradeable lock, so another update cannot slip in
            // between the test and the store.
            if (!failureState && _failureState) return;
            LogNextDeviceState(nextDeviceState);

            _thisLock.EnterWriteLock();
            try
            {
                // A failure first clears the base state through OnClear, which also resets the
                // latch. The error state and a true latch are then stored.
                if (failureState) OnClear();

                _currentDeviceState = nextDeviceState;
                _failureState       = failureState;
            }
            finally
            {
                _thisLock.ExitWriteLock();
            }
            // The change is raised after the write lock is released.
            RaiseDeviceStateChangedAsync(nextDeviceState);
        }

        private DeviceState ToDeviceState(DriverHost.DeviceStateDto rawDeviceState)
        {
            //We parse a DeviceStateReport XML blob here...
            var xmlReport = rawDeviceState.XmlReport;
            var tmpDeviceStateReport = new DeviceStateReport(xmlReport);
            // The report's status string is parsed case-insensitively into DeviceStatus, and an
            // unknown name makes Enum.Parse throw.
            var deviceState = new DeviceState
            {
                DeviceStateDto     = new DeviceStateDto
                {
                    Timestamp   = rawDeviceState.Timestamp,
                    Order       = rawDeviceState.Order,
                    Status      =(DeviceStatus)Enum.Parse(typeof(DeviceStatus), tmpDeviceStateReport.DeviceStatus, true),
                    Description = tmpDeviceStateReport.DeviceStatusDescription,
                    Report      = rawDeviceState.XmlReport
                },
                DeviceStateReport  = tmpDeviceStateReport,
                PrintOperationReport = tmpDeviceStateReport.TryGetPrintOperationReport()
            };
            if (deviceState.PrintOperationReport != null)
            {
                deviceState.LoadedUploadId = deviceState.PrintOperationReport["UploadId"];
                // An empty upload id counts as none. An error or idle device is not treated as
                // holding an upload, so no job is matched in those states.
                if (string.IsNullOrEmpty(deviceState.LoadedUploadId)) deviceState.LoadedUploadId = null;
                if (deviceState.LoadedUploadId != null)
                {
                    if (deviceState.DeviceStateDto.Status == DeviceStatus.Error ||
                        deviceState.DeviceStateDto.Status == DeviceStatus.Idle)
                    {
                        deviceState.LoadedUploadId = null;
                    }
                }
                if (deviceState.LoadedUploadId != null)
                {
                    // Only a job that is executing and has the same upload id counts as loaded,
                    // and the first match is used. With no match, the loaded job fields stay
                    // unset.
                    var loadedJob = _ownerContext.GetJobs(job => job.Status.HasFlag(JobStatus.Executing) && job.UploadId == deviceState.LoadedUploadId).FirstOrDefault();
                    if (loadedJob != null)
                    {
                        deviceState.LoadedJob              = loadedJob;
                        deviceState.DeviceStateDto.LoadedJobId = loadedJob.Id;
                    }
                }
            }
            return deviceState;
        }
    }
}
