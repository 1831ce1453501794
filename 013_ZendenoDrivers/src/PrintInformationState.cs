namespace Zendeno.Drivers
{
    /// <summary>
    /// The print information state.
    /// </summary>
    public struct PrintInformationState
    {
        /// <summary>
        /// Gets or sets a value indicating whether information handling has been completed.
        /// </summary>
        public bool Complete { get; set; }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        public string Log { get; set; }
    }
}
