namespace DriverWrapperContracts
{
    using Nordeno.Security;

    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation response, which contains identifier of an uploaded job.
    /// It can be obtained via 'Upload' request or 'Process' request if host decided to upload every processed job.
    /// It must be unique across all the instances of the same print driver.
    /// The uploadID code has to be at least 16 hexadecimal lower-case digits long.
    /// </summary>
    [DataContract]
    public sealed class ProcessResponse : OperationResponse
    {
        /// <summary>
        /// Gets or sets upload ID of processed job.
        /// </summary>
        [InsecureString]
        [DataMember(EmitDefaultValue = false)]
        public string UploadId { get; set; }

        /// <summary>
        /// Gets or sets value indicating whether job is printable or not.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool NoPrint { get; set; }
    }
}
