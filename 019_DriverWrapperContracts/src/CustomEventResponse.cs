namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation response, which contains custom event output data produced due to its execution.
    /// </summary>
    [DataContract]
    public sealed class CustomEventResponse : OperationResponse
    {
        /// <summary>
        /// Gets or sets custom event output data.
        /// </summary>
        /// <value>The custom event output data.</value>
        [DataMember(EmitDefaultValue = false)]
        public byte[] OutputData { get; set; }
    }
}
