namespace Nordeno.BuildProcessor.Monitor.Extensibility
{
    /// <summary>
    /// Provides command metadata.
    /// </summary>
    public interface IJobOperationMetadata
    {
        /// <summary>
        /// Gets the ID.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the application targets the current command supports.
        /// </summary>
        OperationTargets Targets { get; }

        /// <summary>
        /// Gets the job selection mode.
        /// </summary>
        SelectionMode SelectionMode { get; }

        /// <summary>
        /// Gets the icon path.
        /// </summary>
        string Icon { get; }
    }
}
