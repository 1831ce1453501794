namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which copies attachments into the host file system.
    /// </summary>
    [DataContract]
    public sealed class GetPrintAttachmentsRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets the upload ID of processed job.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string UploadId { get; set; }

        /// <summary>
        /// Gets or sets the path of the folder in which the driver IS supposed to store the print attachments.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string OutputDirectory { get; set; }
    }
}
