namespace Zendeno.Drivers
{
    /// <summary>
    /// The print attachments state.
    /// </summary>
    public struct PrintAttachmentsState
    {
        /// <summary>
        /// Gets or sets a value indicating whether attachments handling has been completed.
        /// </summary>
        public bool Complete { get; set; }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        public string Log { get; set; }
    }
}
