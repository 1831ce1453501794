using System;
using System.Collections.Generic;
using Nordeno.BuildProcessor.Monitor.Extensibility;

namespace Print3dMonitor.Extensibility
{
    /// <summary>
    ///   The context the monitor gives a plug-in job operation: the selected jobs and the owner window.
    /// </summary>
    internal sealed class JobOperationContext : IJobOperationContext
    {
        public IntPtr OwnerWindowHandle { get; set; }

        public IEnumerable<Guid> JobIds { get; set; }
    }
}
