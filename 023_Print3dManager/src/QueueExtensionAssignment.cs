using System;
using System.Linq;

namespace Print3dManager
{
    /// <summary>
    /// This type models the assignment of a queue to the parent driver.
    /// </summary>
    public class QueueExtensionAssignment
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not the queue is enabled in original context.
        /// </summary>
        public bool IsEnabledOriginal { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the queue is enabled in current context.
        /// </summary>
        /// <remarks>
        /// This value may differ from <see cref="IsEnabledOriginal"/> because
        /// some aspects that impact the state of the extension shall be delayed until an explicit
        /// save is triggered by the user. E.g. the change in state of the extension itself,
        /// the association of a extension to a queue...
        /// </remarks>
        public bool IsEnabledCurrent { get; set; }

        /// <summary>
        /// Gets or sets a value providing the name of the associate queue.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the associated extension
        /// can configure itself in the context of the associated queue.
        /// </summary>
        public bool CanConfigure { get; set; }
    }

    /// <summary>
    /// This type models the assignment of a driver to the context of an extension.
    /// </summary>
    public sealed class DriverExtensionAssignment : QueueExtensionAssignment
    {
        /// <summary>
        /// Only the driver-level model carries a version; the enabled and original state are
        /// inherited from the queue model.
        /// </summary>
        public string Version { get; set; }
    }
}
