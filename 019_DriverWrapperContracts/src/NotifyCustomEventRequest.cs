namespace DriverWrapperContracts
{
    using Nordeno.Security;

    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a notification request for a custom event.
    /// </summary>
    [DataContract]
    public sealed class NotifyCustomEventRequest : NotifyEventRequest
    {
        /// <summary>
        /// Gets or sets a custom event identifier.
        /// </summary>
        /// <value>The custom event identifier.</value>
        [InsecureString]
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
