namespace Zendeno.Drivers
{
    using System.IO;

    /// <summary>
    /// Diagnostic event.
    /// </summary>
    public abstract class CustomEvent : Event
    {
        /// <summary>
        /// Gets or sets event identifier.
        /// </summary>
        public abstract string EventId { get; set; }

        /// <summary>
        /// Sets the input data, used by event.
        /// </summary>
        /// <param name="stream">The stream that contains input data.</param>
        public abstract void SetInputData(Stream stream);

        /// <summary>
        /// Gets the output data, produced by event.
        /// </summary>
        /// <returns>Returns the stream that contains event output data.</returns>
        public abstract Stream GetOutputData();
    }
}
