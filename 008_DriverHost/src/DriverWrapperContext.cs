/*
 * Gives a loaded driver wrapper its device identity, API version and log, and forwards each of its
 * requests and notifications to the service through the host's PerformCallback. Values returned by
 * a callback are captured by the lambda into a local and returned, so when the host swallows an
 * aborted channel during shutdown the caller receives the default value.
 */
using System;

using DriverWrapperContracts;

namespace DriverHost
{
    internal sealed class DriverWrapperContext : IDriverWrapperContext, INotifyEvent
    {
        #region Fields

        private readonly IDriverHost _host;

        #endregion

        #region Constructors

        public DriverWrapperContext(IDriverHost host)
        {
            _host = host;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by the host when it creates the context; the interface exposes these read-only.
        /// </summary>
        public Version ApiVersion { get; set; }

        public Guid DeviceId { get; set; }

        public Guid DeviceModelId { get; set; }

        public Zendeno.LogBase Log => _host.Log;

        Version IDriverWrapperContext.ApiVersion => ApiVersion;

        Guid IDriverWrapperContext.DeviceId => DeviceId;

        Guid IDriverWrapperContext.DeviceModelId => DeviceModelId;

        Zendeno.LogBase IDriverWrapperContext.Log => Log;

        #endregion

        #region Methods

        PrintRequest IDriverWrapperContext.TryGetPrintRequest(string uploadId)
        {
            var request = default(PrintRequest);
            _host.PerformCallback(callbackChannel => request = callbackChannel.TryGetPrintRequest(uploadId));
            return request;
        }

        void IDriverWrapperContext.NotifyPropertiesChanged(Property[] properties)
        {
            _host.PerformCallback(callbackChannel => callbackChannel.NotifyPropertiesChanged(properties));
        }

        void IDriverWrapperContext.NotifyProcessorsReleased(int operationId, Guid[] processorIds)
        {
            _host.PerformCallback(callbackChannel => callbackChannel.NotifyProcessorsReleased(operationId, processorIds));
        }

        void IDriverWrapperContext.NotifyPrintDetailsStateChanged(int operationId, PrintDetailsState state)
        {
            // Driver print details are identified by operation id, so no upload id is passed.
            _host.PerformCallback(callbackChannel => callbackChannel.NotifyPrintDetailsStateChanged(null, operationId, state));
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
