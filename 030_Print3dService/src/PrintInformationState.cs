namespace Print3dService
{
    using Microsoft;

    /// <summary>
    /// Represents a snapshot of the state of the CAM for a DL job.
    /// </summary>
    internal struct PrintInformationState
    {
        /// <summary>
        /// True if results can be read, false if not, null if the state is not known.
        /// </summary>
        public bool? Available { get; set; }

        /// <summary>
        /// True if available results are final, false if not, null if the state is not known.
        /// </summary>
        public bool? Complete { get; set; }

        /// <summary>
        /// In a default instance every member is null, so Available and Complete read as unknown.
        /// </summary>
        public string Log { get; set; }

        public IFileBatch FileBatch { get; set; }
    }
}
