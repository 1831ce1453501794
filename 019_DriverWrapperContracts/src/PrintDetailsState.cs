namespace DriverWrapperContracts
{
    /// <summary>
    /// Contains a snapshot of details progress 
    /// </summary>
    public struct PrintDetailsState
    {
        /// <summary>
        /// Attachments is available.
        /// </summary>
        public bool Attachments { get; set; }

        /// <summary>
        /// Operation is complete
        /// </summary>
        public bool Complete { get; set; }

        /// <summary>
        /// attachments log
        /// </summary>
        public string Log { get; set; }
    }
}
