namespace Zendeno.Drivers
{
    /// <summary>
    /// Process request context.
    /// </summary>
    public interface IProcessRequestContext : IOperationContext
    {
        /// <summary>
        /// Gets the request.
        /// </summary>
        IProcessRequestRequest Request { get; }

        /// <summary>
        /// Gets the response.
        /// </summary>
        IProcessRequestResponse Response { get; }
    }
}
