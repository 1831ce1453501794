using System.Collections.Generic;
using System.Threading;

namespace Nordeno.BuildProcessor.Resources
{
    /// <summary>
    /// Represents an action to carry out with a resource of the driver of a queue.
    /// </summary>
    public sealed class ResourceActionOptions
    {
        public string ResourceName { get; set; }

        public string Action { get; set; }

        public IEnumerable<ResourceActionParameter> InputParameters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the local driver of a remote queue carries out the action.
        /// </summary>
        public bool LocalResource { get; set; }

        public CancellationToken CancellationToken { get; set; }
    }
}
