namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of all operation requests. A concrete type must be listed as a known type here to
    /// deserialize through this base.
    /// </summary>
    [DataContract]
    [KnownType(typeof(AttachToDeviceRequest))]
    [KnownType(typeof(ControlResourceRequest))]
    [KnownType(typeof(DeleteUploadRequest))]
    [KnownType(typeof(DeleteUploadRequest))]
    [KnownType(typeof(DetachFromDeviceRequest))]
    [KnownType(typeof(GetExtensionManifestRequest))]
    [KnownType(typeof(DeviceAddedRequest))]
    [KnownType(typeof(DeviceRemovalRequest))]
    [KnownType(typeof(GetPrintAttachmentsRequest))]
    [KnownType(typeof(GetPrintInformationRequest))]
    [KnownType(typeof(LoadRequest))]
    [KnownType(typeof(CustomEventRequest))]
    [KnownType(typeof(PrintRequest))]
    [KnownType(typeof(ProcessRequest))]
    [KnownType(typeof(ProcessRequestRequest))]
    [KnownType(typeof(UnloadRequest))]
    [KnownType(typeof(UploadRequest))]
    public abstract class OperationRequest
    {
        protected OperationRequest()
        {
            // This default applies only to requests built in code. The data contract serializer
            // skips constructors, and false is never emitted, so a deserialized request missing
            // the member reads false.
            WaitForCompletion = true;
        }

        /// <summary>
        /// Gets or sets the unique numeric identifier of this operation.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [DataMember(IsRequired = true)]
        public int OperationId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether host should wait until operation complete.
        /// </summary>
        /// <value>
        /// <c>true</c> if host should wait until operation complete; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue=false)]
        public bool WaitForCompletion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether host can finish wait operation if the part of owned processors has been released.
        /// </summary>
        /// <value>
        /// <c>true</c> if host can finish wait operation if the part of owned processors has been released; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool WaitCanPartiallyComplete { get; set; }
    }
}
