/*
 * Gives a loaded monitor wrapper its device identity, API version and log, and forwards its
 * requests and notifications through the host's PerformCallback. Device state is kept in one
 * record that is resent only when the report text changes, each change advancing its order number
 * and timestamp.
 */
using System;

using DriverWrapperContracts;

namespace DriverHost
{
    internal sealed class MonitorWrapperContext : IMonitorWrapperContext, INotifyEvent
    {
        #region Fields

        private readonly IDriverHost _host;
        /// <summary>
        /// The same object is updated and passed to the callback for every changed report.
        /// </summary>
        private readonly DeviceStateDto _state = new DeviceStateDto();
        /// <summary>
        /// 1 while a device state report is being handled, otherwise 0.
        /// </summary>
        private int _handlingState;

        #endregion

        #region Constructors

        public MonitorWrapperContext(IDriverHost host)
        {
            _host = host;
        }

        #endregion

        #region Properties

        public Version ApiVersion { get; set; }

        public Guid DeviceId { get; set; }

        public Guid DeviceModelId { get; set; }

        public Zendeno.LogBase Log => _host.Log;

        Version IMonitorWrapperContext.ApiVersion => ApiVersion;

        Guid IMonitorWrapperContext.DeviceId => DeviceId;

        Guid IMonitorWrapperContext.DeviceModelId => DeviceModelId;

        Zendeno.LogBase IMonitorWrapperContext.Log => Log;

        #endregion

        #region Methods

        PrintRequest IMonitorWrapperContext.TryGetPrintRequest(string uploadId)
        {
            var request = default(PrintRequest);
            _host.PerformCallback(callbackChannel => request = callbackChannel.TryGetPrintRequest(uploadId));
            return request;
        }

        void IMonitorWrapperContext.NotifyDeviceStateChanged(string xmlReport)
        {
            // A report arriving while another is being handled is fatal rather than queued.
            if (System.Threading.Interlocked.CompareExchange(ref _handlingState, 1, 0) != 0)
            {
                throw new FatalDriverException("Cannot handle a concurrent device state.");
            }

            try
            {
                // Identical text, compared ordinally, sends nothing and keeps order and timestamp;
                // after a report sent with Order 4, repeating it keeps 4, and a different text
                // sends Order 5.
                if (StringComparer.Ordinal.Equals(_state.XmlReport, xmlReport))
                {
                    return;
                }

                _state.Timestamp = DateTime.UtcNow;
                _state.Order++;
                _state.XmlReport = xmlReport;

                _host.PerformCallback(callbackChannel => callbackChannel.NotifyDeviceStateChanged(_state));
            }
            finally
            {
                // Reset even when the callback throws, so the next report is not taken for a
                // concurrent one.
                _handlingState = 0;
            }
        }

        void IMonitorWrapperContext.NotifyPrintDetailsStateChanged(string uploadId, PrintDetailsState state)
        {
            // Monitor print details are identified by upload id, so the operation id is 0.
            _host.PerformCallback(callbackChannel => callbackChannel.NotifyPrintDetailsStateChanged(uploadId, 0, state));
        }

        NotifyEventResponse INotifyEvent.NotifyEvent(NotifyEventRequest request)
        {
            var response = default(NotifyEventResponse);
            _host.PerformCallback(callbackChannel => response = callbackChannel.NotifyEvent(request));
            return response;
        }

        #endregion
    }
}
