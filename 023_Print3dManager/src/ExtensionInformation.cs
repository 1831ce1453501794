using System;
using System.Collections.Generic;

namespace Print3dManager
{
    /// <summary>
    /// This type groups together an extension queue assignments.
    /// </summary>
    public sealed class DriverInformation
    {
        /// <summary>
        /// Gets or sets the nested extension collection that contains the descriptions
        /// of extensions that target the assigned queue.
        /// </summary>
        /// <value>
        /// Defaults to <c>null</c>. The collection is populated by the <see cref="ExtensionManagerModel"/>.
        /// </value>
        public List<DriverExtensionAssignment> ExtensionAssignments { get; set; }

        /// <summary>
        /// Gets or set the driver id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the index in which the driver was added.
        /// </summary>
        public int Index { get; set; }
    }

    /// <summary>
    /// This type describes the metadata that is associated with a registered extension.
    /// </summary>
    public sealed class ExtensionInformation
    {
        /// <summary>
        /// Gets or sets a collection of COM interface ids.
        /// </summary>
        public IEnumerable<Guid> ClassInterfaceIds { get; set; }

        /// <summary>
        /// Gets or sets a value containing the description of the extension.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the extension id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the index in which the driver was enumerated.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the state of the extension in the current context.
        /// </summary>
        public bool IsEnabledCurrent { get; set; }

        /// <summary>
        /// Gets or sets the state of the extension in the original context.
        /// </summary>
        public bool IsEnabledOriginal { get; set; }

        /// <summary>
        /// Gets or sets the extension name. This can be the short, qualified <see cref="Guid"/> type name of
        /// the implementing driver.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the version of the extension that uniquely identifies a particular brand.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the extension is assignable.
        /// This property allows the user to grant per-driver/per-queue extension access.
        /// </summary>
        public bool CanAssign { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the extension is configurable.
        /// This property allows the user to configure the extension by showing modal UI.
        /// </summary>
        public bool CanConfigure { get; set; }
    }
}
