namespace DriverWrapperContracts
{
    using System;

    using Zendeno;

    /// <summary>
    /// Represents a wrapper for printer driver plug-in.
    /// </summary>
    public interface IDriverWrapper
    {
        /// <summary>
        /// Processors exposed by the wrapped driver.
        /// </summary>
        ProcessorInformation[] Processors { get; }
        OperationResponse ExecuteOperation(OperationRequest request);

        /// <summary>
        /// Cancels the current long-running event driver initiated by an asynchronous operation.
        /// </summary>
        /// <param name="operationId">The identifier of operation.</param>
        /// <exception cref="System.InvalidOperationException">Driver represented by this instance isn't currently running the specified operation.</exception>
        void AbortOperationAsync(int operationId);

        /// <summary>
        /// Pause and resume take the same operation identifier that AbortOperationAsync takes.
        /// </summary>
        void PauseOperationAsync(int operationId);

        void ResumeOperationAsync(int operationId);
    }
}
