namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which starts printing of an previously uploaded job.
    /// </summary>
    /// <remarks>
    /// The Driver.PrintRequest method is asynchronous, i.e. printing happens independently and driver 
    /// receives status updates with Driver.NotifyJobState or Driver.NotifyDeviceState methods. 
    /// Detailed information for a given job can be queried using the Driver.GetPrintInformation method.</remarks>
    [DataContract]
    public sealed class PrintRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets the upload ID of processed job.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string UploadId { get; set; }

        /// <summary>
        /// Gets or sets the path of the folder in which the driver will store print information file.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string InformationOutputDirectory { get; set; }

        /// <summary>
        /// Folder for the job's attachments, separate from InformationOutputDirectory. It is
        /// required, so deserializing a request without it fails.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string AttachmentsOutputDirectory { get; set; }
    }
}
