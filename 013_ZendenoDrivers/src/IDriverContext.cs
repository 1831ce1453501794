namespace Zendeno.Drivers
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The driver context.
    /// </summary>
    public interface IDriverContext
    {
        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        Guid DeviceId { get; }

        /// <summary>
        /// Gets the model identifier.
        /// </summary>
        Guid DeviceModelId { get; }

        /// <summary>
        /// Gets the API version.
        /// </summary>
        Version ApiVersion { get; }

        /// <summary>
        /// Gets an instance of <see cref="LogBase"/>.
        /// </summary>
        LogBase Log { get; }

        /// <summary>
        /// Gets the print context by protocol defined identifier (can be UploadId, JobId, etc).
        /// </summary>
        /// <param name="uploadId">Upload where to look for <see cref="IPrintContext"/> </param>
        /// <returns>If there is a context for the given protocol defined identifier then returns it, otherwise returns null.</returns>
        IPrintContext TryGetPrintContext(string uploadId);

        /// <summary>
        /// Notifies the driver host that device properties has been changed.
        /// </summary>
        /// <param name="properties">The device properties.</param>
        void NotifyPropertiesChanged(IEnumerable<Property> properties);
    }
}
