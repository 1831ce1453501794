namespace DriverWrapperContracts
{
    /// <summary>
    /// Represents a wrapper for printer monitor plugin.
    /// </summary>
    public interface IMonitorWrapper
    {
        /// <summary>
        /// Executes an operation.
        /// </summary>
        /// <param name="request">The operation request.</param>
        /// <exception cref="NotSupportedOperationException"><paramref name="request"/> is a valid request that is not supported.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="request"/> is a <see langword="null"/>.</exception>
        /// <exception cref="DriverException">Failed to execute <paramref name="request"/>.</exception>
        OperationResponse ExecuteOperation(OperationRequest request);
    }
}
