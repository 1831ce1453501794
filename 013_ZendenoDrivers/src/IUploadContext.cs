namespace Zendeno.Drivers
{
    /// <summary>
    /// The upload context.
    /// </summary>
    public interface IUploadContext : IOperationContext
    {
        /// <summary>
        /// Gets the input directory.
        /// </summary>
        string InputDirectory { get; }

        /// <summary>
        /// Gets or sets the protocol defined upload identifier (can be UploadId, JobId, etc).
        /// </summary>
        string UploadId { get; set; }
    }
}
