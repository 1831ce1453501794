namespace Zendeno.Drivers
{
    /// <summary>
    /// The print context.
    /// </summary>
    public interface IPrintContext : IOperationContext
    {
        /// <summary>
        /// Gets the upload identifier.
        /// </summary>
        /// <remarks>The context can be in use only within the upload operation, so <see cref="UploadId"/> will never change.</remarks>
        string UploadId { get; }
        
        /// <summary>
        /// Gets the output directory for print information.
        /// </summary>
        string InformationOutputDirectory { get; }

        /// <summary>
        /// Gets the output directory for print attachments (3MF extensions).
        /// </summary>
        string AttachmentsOutputDirectory { get; }
    }
}
