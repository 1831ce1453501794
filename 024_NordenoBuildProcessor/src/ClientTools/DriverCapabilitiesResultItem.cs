namespace Nordeno.BuildProcessor.ClientTools
{
    /// <summary>
    /// Represents a result item.
    /// </summary>
    public struct DriverCapabilitiesResultItem
    {
        /// <summary>
        /// Gets or sets the result item type.
        /// </summary>
        public DriverCapabilitiesItemType ItemType { get; set; }

        /// <summary>
        /// Gets or sets the version (a namespace URI) the result item was written in.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the path of the file holding the result item.
        /// </summary>
        public string OutputPath { get; set; }
    }
}
