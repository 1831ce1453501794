namespace Zendeno.Drivers
{
    using System.Collections.Generic;

    /// <summary>
    /// Resource control context.
    /// </summary>
    public abstract class ControlResourceContext : OperationContext
    {
        /// <summary>
        /// Gets the resource name.
        /// </summary>
        public abstract string ResourceName { get; }

        /// <summary>
        /// Gets the resource control action.
        /// </summary>
        public abstract string Action { get; }

        /// <summary>
        /// Gets the input parameters.
        /// </summary>
        public abstract IEnumerable<ControlResourceInputParameter> InputParameters { get; }

        /// <summary>
        /// Gets collection of input items.
        /// </summary>
        public abstract IEnumerable<ControlResourceInputItem> InputItems { get; }

        /// <summary>
        /// Gets the output directory.
        /// </summary>
        /// <remarks>Should be used as output directory for any output images.</remarks>
        public abstract string OutputDirectory { get; }

        /// <summary>
        /// Gets the collection of output properties.
        /// </summary>
        public abstract ICollection<Property> OutputProperties { get; }
    }
}
