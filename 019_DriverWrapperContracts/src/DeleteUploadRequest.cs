namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which deletes all files associated with the specified print job.
    /// </summary>
    /// <remarks>
    /// This operation is used by host when the job is removed.
    /// In contrast with 'Upload' operation, which could be performed multiple times,
    /// this operation will be called only once for each upload ID.</remarks>
    [DataContract]
    public sealed class DeleteUploadRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets the upload ID of processed job.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string UploadId { get; set; }
    }
}
