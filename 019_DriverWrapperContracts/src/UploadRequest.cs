namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which send the job to the printing device.
    /// Store upload identifier and associated job and attachments (if any) internally,
    /// these MUST be available for the deletion and printing.
    /// Job can go through multiple 'Upload' - 'Print' cycles depending on the user settings.
    /// </summary>
    [DataContract]
    public sealed class UploadRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets the absolute path to the input directory which contains the processed job and attachments, if there are any.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string InputDirectory { get; set; }
    }
}
