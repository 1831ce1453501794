namespace DriverWrapperContracts
{
    using System;

    using Zendeno;

    /// <summary>
    /// Represents an environment in which driver wrapper instance is running.
    /// </summary>
    public interface IDriverWrapperContext : INotifyEvent
    {
        /// <summary>
        /// API version this driver runs under. Configuration requires 1.5 or later for CLR drivers
        /// and for the execute operation.
        /// </summary>
        Version ApiVersion { get; }

        /// <summary>
        /// Device this driver instance is bound to.
        /// </summary>
        Guid DeviceId { get; }

        Guid DeviceModelId { get; }

        LogBase Log { get; }

        PrintRequest TryGetPrintRequest(string uploadId);

        void NotifyPropertiesChanged(Property[] properties);

        ///<summary>
        ///Notify host that driver is not processing anymore the job(s) associated to ProcessorIds.
        ///This will allow the print host to process new jobs.
        ///This function will make sense only if
        /// SeparateJobProcessingAndPrinting = TRUE and WaitCanPartiallyComplete = TRUE.</summary>;
        void NotifyProcessorsReleased(int operationId, Guid[] processorIds);

        /// <summary>
        /// Update the Print Details progress state
        /// </summary>
        void NotifyPrintDetailsStateChanged(int operationId, PrintDetailsState state);
    }
}
