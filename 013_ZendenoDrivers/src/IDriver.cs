namespace Zendeno.Drivers
{
    using System.Collections.Generic;

    /// <summary>
    /// The driver interface.
    /// </summary>
    public interface IDriver
    {
        /// <summary>
        /// Executes an operation, represented by <paramref name="context"/>.
        /// </summary>
        /// <param name="context">The operational context</param>
        void ExecuteOperation(IOperationContext context);

        /// <summary>
        /// Gets the collection of supported processors.
        /// </summary>
        IEnumerable<ProcessorInformation> Processors { get; }
    }
}
