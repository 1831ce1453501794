namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents operation which executes a custom event.
    /// </summary>
    [DataContract]
    public sealed class CustomEventRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets a custom event identifier.
        /// </summary>
        /// <value>The custom event identifier.</value>
        [DataMember(EmitDefaultValue = false)]
        public string EventId { get; set; }

        /// <summary>
        /// Gets or sets a custom event input data.
        /// </summary>
        /// <value>The custom event input data.</value>
        [DataMember(EmitDefaultValue = false)]
        public byte[] InputData { get; set; }
    }
}
