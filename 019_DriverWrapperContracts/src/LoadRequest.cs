namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, wich notifies a print processor to load itself.
    /// </summary>
    [DataContract]
    public sealed class LoadRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets the path to printing device monitor.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string MonitorPath { get; set; }

        /// <summary>
        /// Gets or sets the path to the print processor binary file.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string DriverPath { get; set; }
    }
}
