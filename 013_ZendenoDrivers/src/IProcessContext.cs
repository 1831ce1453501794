namespace Zendeno.Drivers
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The process context.
    /// </summary>
    public interface IProcessContext : IOperationContext
    {
        /// <summary>
        /// Gets the input directory.
        /// </summary>
        string InputDirectory { get; }

        /// <summary>
        /// Gets the output directory.
        /// </summary>
        string OutputDirectory { get; }

        /// <summary>
        /// Gets the collection of processor identifiers.
        /// </summary>
        /// <remarks>The processors auto reset their state on every process request, so the caller can only disconnect the processors.</remarks>
        IEnumerable<Guid> ProcessorIds { get; }

        /// <summary>
        /// Releases the target processors.
        /// </summary>
        /// <param name="processorIds">The collection of processors to release.</param>
        void ReleaseProcessors(IEnumerable<Guid> processorIds);
    }
}
