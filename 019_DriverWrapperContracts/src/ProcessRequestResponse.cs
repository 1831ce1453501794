namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Reply to ProcessRequestRequest. Data is required in serialized form.
    /// </summary>
    [DataContract]
    public sealed class ProcessRequestResponse : OperationResponse
    {
        /// <summary>
        /// Gets or sets an output string response.
        /// Should be in form {"Section.Response": {...}}.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Data { get; set; }
    }
}
