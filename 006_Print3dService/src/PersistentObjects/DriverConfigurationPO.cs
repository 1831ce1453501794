using System;

namespace Print3dService
{
    /// <summary>
    /// Persistent configuration of a driver, kept apart from its definition.
    /// </summary>
    public sealed class DriverConfigurationPO
    {
        public bool Enabled { get; set; }

        /// <summary>Gets or sets the sorted identifiers of the drivers the driver is disabled for.</summary>
        public Guid[] ExcludedDriverIds { get; set; }

        /// <summary>Gets or sets the sorted identifiers of the queues the driver is disabled for.</summary>
        public Guid[] ExcludedQueueIds { get; set; }
    }
}
