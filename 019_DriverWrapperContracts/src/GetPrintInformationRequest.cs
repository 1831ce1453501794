namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which returns information about processed job.
    /// If xml with information is not generated, driver MUST return error and set status to ‘Failed'.
    /// If print information is in progress, driver MUST return error and set status to ‘Failed'.
    /// If invalid job Id is specified, driver MUST return error and set status to ‘Failed'.
    /// </summary>
    [DataContract]
    public sealed class GetPrintInformationRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets the upload ID of processed job.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string UploadId { get; set; }

        /// <summary>
        /// Gets or sets the path of the folder in which the driver IS supposed to store the print information file.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string OutputDirectory { get; set; }
    }
}
