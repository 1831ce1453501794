namespace Zendeno.Drivers
{
    using System.IO;

    /// <summary>
    /// An operational context for diagnostic custom event.
    /// </summary>
    public abstract class CustomEventContext : OperationContext
    {
        /// <summary>
        /// Gets the custom event identifier.
        /// </summary>
        public abstract string EventId { get; }

        /// <summary>
        /// Gets the input data, used by event.
        /// </summary>
        /// <returns>The stream that can be read by driver to get event input data.</returns>
        public abstract Stream GetInputData();

        /// <summary>
        /// Sets the output data, used by event.
        /// </summary>
        /// <param name="stream">The stream that should be filled by driver with event output data.</param>
        /// <remarks>If driver sets the output data with this method, then invoker should use <see cref="CustomEvent.GetOutputData()"/> method in order to read it.</remarks>
        public abstract void SetOutputData(Stream stream);
    }
}
