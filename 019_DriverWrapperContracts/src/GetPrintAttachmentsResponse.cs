namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Reply to GetPrintAttachmentsRequest. Log is absent when null.
    /// </summary>
    [DataContract]
    public sealed class GetPrintAttachmentsResponse: OperationResponse
    {
        /// <summary>
        /// Gets or sets a string containing a log of requested processed job attachment names.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Log { get; set; }
    }
}
