using System;
using Nordeno.BuildProcessor.Monitor.Extensibility;

namespace Print3dMonitor.Extensibility
{
    /// <summary>
    ///   The monitor's state the plug-in job operations import: the queue it shows.
    /// </summary>
    internal sealed class MonitorState : IMonitorState
    {
        public Guid QueueId { get; set; }
    }
}
