namespace DriverWrapperContracts
{
    using Nordeno.Security;

    using System.Runtime.Serialization;

    /// <summary>
    /// Base response. A subclass must be listed as a known type to deserialize as
    /// OperationResponse.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ControlResourceResponse))]
    [KnownType(typeof(GetPrintAttachmentsResponse))]
    [KnownType(typeof(GetPrintInformationResponse))]
    [KnownType(typeof(CustomEventResponse))]
    [KnownType(typeof(GetExtensionManifestResponse))]
    [KnownType(typeof(ProcessRequestResponse))]
    [KnownType(typeof(ProcessResponse))]
    [KnownType(typeof(UploadResponse))]
    public class OperationResponse
    {
        /// <summary>
        /// One instance shared by every caller of Completed. Its setters are public, so callers
        /// must not change Status or FailureReason on it.
        /// </summary>
        private static readonly OperationResponse _completed = new OperationResponse { Status = OperationStatus.Completed };

        public static OperationResponse Completed
        {
            get { return _completed; }
        }

        /// <summary>
        /// Gets or sets an operation status.
        /// </summary>
        /// <value>
        /// The operation status.
        /// </value>
        [DataMember(IsRequired=true)]
        public OperationStatus Status { get; set; }

        /// <summary>
        /// Gets or sets a text explaining the failure reason of an operation with a status equals to <see cref="OperationStatus.Failed"/>.
        /// </summary>
        /// <value>
        /// The failure reason.
        /// </value>
        [InsecureString]
        [DataMember(EmitDefaultValue = false)]
        public string FailureReason { get; set; }
    }
}
