using System;
using System.Collections.Generic;

namespace Nordeno.BuildProcessor.Monitor.Extensibility
{
    /// <summary>
    /// Provides command custom context.
    /// </summary>
    public interface IJobOperationContext
    {
        /// <summary>
        /// Gets the owner window handle.
        /// </summary>
        IntPtr OwnerWindowHandle { get; }

        /// <summary>
        /// Gets the job IDs selected by the users.
        /// </summary>
        IEnumerable<Guid> JobIds { get; }
    }
}
