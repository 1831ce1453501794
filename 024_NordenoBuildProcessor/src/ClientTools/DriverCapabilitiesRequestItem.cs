using System.Collections.Generic;

namespace Nordeno.BuildProcessor.ClientTools
{
    /// <summary>
    /// Represents a request item.
    /// </summary>
    public struct DriverCapabilitiesRequestItem
    {
        /// <summary>
        /// Gets or sets the request item type.
        /// </summary>
        public DriverCapabilitiesItemType ItemType { get; set; }

        /// <summary>
        /// Gets or sets the supported versions for this request item.
        /// </summary>
        /// <remarks> Version should contain a namespace URI. </remarks>
        public IEnumerable<string> SupportedVersions { get; set; }

        /// <summary>
        /// Gets or sets the output path for the corresponding result item.
        /// </summary>
        public string OutputPath { get; set; }
    }
}
