using System;

namespace Nordeno.BuildProcessor.Monitor.Extensibility
{
    /// <summary>
    /// Specifies the pages where a command is available.
    /// </summary>
    [Flags]
    public enum OperationTargets
    {
        /// <summary>
        /// The command is not associated to any page.
        /// </summary>
        None = 0,

        /// <summary>
        /// The command is associated to the "Process Queue" page.
        /// </summary>
        ProcessQueue = 1,

        /// <summary>
        /// The command is associated to the "Print Queue" page.
        /// </summary>
        PrintQueue = 2,
    }
}
