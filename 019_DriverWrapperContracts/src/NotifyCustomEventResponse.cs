namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a notification response for a custom event.
    /// </summary>
    [DataContract]
    public sealed class NotifyCustomEventResponse : NotifyEventResponse
    {
        /// <summary>
        /// Gets or sets custom event output data.
        /// </summary>
        /// <value>The custom event output data.</value>
        [DataMember(EmitDefaultValue = false)]
        public byte[] OutputData { get; set; }
    }
}
