using System;

namespace Nordeno.BuildProcessor.Monitor.Extensibility
{
    /// <summary>
    /// Monitor current state
    /// </summary>
    public interface IMonitorState
    {
        /// <summary>
        /// Gets the queue ID.
        /// </summary>
        Guid QueueId { get; }
    }
}
