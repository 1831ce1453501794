namespace Zendeno.Drivers
{
    /// <summary>
    /// Operation context.
    /// </summary>
    public interface IOperationContext
    {
        /// <summary>
        /// Gets a value indicating whether cancellation has been requested.
        /// </summary>
        /// <remarks>By checking the cancellation token clients can immediately determine if cancel has been requested without having to wait for an exception to be thrown.</remarks>
        bool IsCancellationRequested { get; }

        /// <summary>
        /// Throws a <see cref="OperationCanceledException"/> if cancellation has been requested.
        /// </summary>
        /// <remarks>The cancellation token uses OperationCanceled exceptions to facilitate this clean exist.</remarks>
        void ThrowIfCancellationRequested();

        /// <summary>
        /// Reports the current operation progress.
        /// </summary>
        /// <param name="xmlReport">The operation progress bag in xml format.</param>
        void ReportProgress(string xmlReport);

        /// <summary>
        /// Gets a value indicating whether the caller should wait until driver completion.
        /// </summary>
        bool WaitForCompletion { get; }

        /// <summary>
        /// Sets the operation completion.
        /// </summary>
        void SetComplete();
    }
}
