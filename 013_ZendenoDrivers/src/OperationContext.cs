namespace Zendeno.Drivers
{
    using System.Threading;

    /// <summary>
    /// The operation context.
    /// </summary>
    public abstract class OperationContext : IOperationContext
    {
        /// <summary>
        /// Gets a value indicating whether the caller should wait until driver completion.
        /// </summary>
        public abstract bool WaitForCompletion { get; }

        /// <summary>
        /// Gets a value indicating whether cancellation has been requested.
        /// </summary>
        /// <remarks>By checking the cancellation token clients can immediately determine if cancel has been requested without having to wait for an exception to be thrown.</remarks>
        public bool IsCancellationRequested => CancellationToken.IsCancellationRequested;

        /// <summary>
        /// Gets the cancellation token. 
        /// </summary>
        /// <remarks>Exposes the <see cref="CancellationToken"/> on every instance.</remarks>
        public abstract CancellationToken CancellationToken { get; }

        /// <summary>
        /// Throws a <see cref="OperationCanceledException"/> if cancellation has been requested.
        /// </summary>
        /// <remarks>If the cancellation token is in canceled state then an OperationCanceledException will be thrown. </remarks>
        public void ThrowIfCancellationRequested()
        {
            // The derived class supplies the token, and both this method and
            // IsCancellationRequested read it on each call, so they agree only if the getter keeps
            // returning the same token. A default token, such as CancellationToken.None, can never
            // be cancelled, so with it this call never throws.
            CancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Reports the current operation progress.
        /// </summary>
        /// <param name="xmlReport">The operation progress bag in xml format.</param>
        public abstract void ReportProgress(string xmlReport);

        /// <summary>
        /// Sets the operation completion.
        /// </summary>
        public abstract void SetComplete();
    }
}
