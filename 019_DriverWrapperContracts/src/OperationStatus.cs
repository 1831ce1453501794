namespace DriverWrapperContracts
{
    /// <summary>
    /// Represents the printing progress status.
    /// </summary>
    public enum OperationStatus
    {
        /// <summary>
        /// Default operation status.
        /// </summary>
        None = 0,

        /// <summary>
        /// Operation was completed successfully or continued running.
        /// </summary>
        Completed = 1,

        /// <summary>
        /// Operation was completed partially.
        /// </summary>
        /// <remarks>This status is valid only for operations with <see cref="OperationRequest.WaitCanPartiallyComplete"/> 
        /// in <see langword="true" /> state.
        /// </remarks>
        PartiallyCompleted = 2,

        /// <summary>
        /// Operation was failed.
        /// </summary>
        /// <remarks>The operation failure reason can be found in <see cref="OperationResponse.FailureReason"/>.</remarks>
        Failed = 3,

        /// <summary>
        /// Operation was aborted due to an error or by user.
        /// </summary>
        Aborted = 4,

        /// <summary>
        /// Operation is not supported.
        /// </summary>
        NotSupported = 5,

        /// <summary>
        /// Processor was already processed.
        /// </summary>
        /// <remarks>
        /// This status differs from <see cref="Failed"/> one can continue to use driver without re-initialization.
        /// WaitCanPartiallyComplete in operation request MUST have been false.
        /// </remarks>
        AlreadyProcessed = 6,

        /// <summary>
        /// Operation timed out.
        /// </summary>
        Timeout = 7,

        /// <summary>
        /// The service failed to have the operation executed by the driver host.
        /// </summary>
        ServiceError = 8,

        // The names of the newer revision.
        Complete = Completed, Success = Completed, Succeeded = Completed, Incomplete = PartiallyCompleted, TimedOut = Timeout,
        /// <summary>
        /// These aliases share values, so OperationError and RecoverableError both equal Failed
        /// (3). A switch cannot list two aliases of one value, and ToString on 1 may return any of
        /// Completed's names.
        /// </summary>
        OperationError = Failed, RecoverableError = Failed, NotSupportedOperation = NotSupported,
    }
}
