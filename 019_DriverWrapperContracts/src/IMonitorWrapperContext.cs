namespace DriverWrapperContracts
{
    using System;

    using Zendeno;

    /// <summary>
    /// Represents an environment in which moitor wrapper instance is running.
    /// </summary>
    public interface IMonitorWrapperContext : INotifyEvent
    {
        /// <summary>
        /// API version this monitor runs under, and LoadMonitorWrapper rejects CLR monitors below
        /// 1.5. Unlike the driver context, this one reports print details by upload identifier
        /// rather than operation identifier, and it adds device state notification.
        /// </summary>
        Version ApiVersion { get; }

        /// <summary>
        /// Gets the identifier of printer device which driver represented by this instance is attached to.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Driver represented by this instance is not attached to any printer device.</exception>
        Guid DeviceId { get; }

        /// <summary>
        /// Gets the model identifier of printer device which driver represented by this instance is attached to.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Driver represented by this instance is not attached to any printer device.</exception>
        Guid DeviceModelId { get; }


        /// <summary>
        /// Access to the Logging system
        /// </summary>
        LogBase Log { get; }

        /// <summary>
        /// Get print request by upload id
        /// </summary>
        /// <param name="uploadId">id of print</param>
        PrintRequest TryGetPrintRequest(string uploadId);

        /// <summary>        
        /// Notify a host that the state of attached device has been changed.
        /// </summary>
        /// <param name="xmlReport"></param>
        void NotifyDeviceStateChanged(String xmlReport);

        /// <summary>
        /// Update the Print details status
        /// </summary>
        /// <param name="uploadId">The upload identifier</param>
        /// <param name="state">The new state of the print job.</param>
        void NotifyPrintDetailsStateChanged(string uploadId, PrintDetailsState state);

    }
}
