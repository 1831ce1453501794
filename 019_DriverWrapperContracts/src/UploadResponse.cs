namespace DriverWrapperContracts
{
    using Nordeno.Security;

    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation response, which should contain identifier of uploaded job.
    /// It must be unique across all the instances of the same print driver.
    /// </summary>
    [DataContract]
    public sealed class UploadResponse : OperationResponse
    {
        /// <summary>
        /// Gets or sets a non-empty string that uniqely identifies a job that has been successfully uploaded
        /// to the printing device.
        /// </summary>
        /// <value>
        /// The upload ID.
        /// </value>
        [InsecureString]
        [DataMember(IsRequired = true)]
        public string UploadId { get; set; }

        /// <summary>
        /// Gets or sets a Boolean that determines whether the uploaded job has to be printed.
        /// </summary>
        /// <value>
        /// <c>true</c> if the job can't be printed; otherwise, <c>false</c>.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public bool NoPrint { get; set; }
    }
}
