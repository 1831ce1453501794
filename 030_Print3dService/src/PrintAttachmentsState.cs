namespace Print3dService
{
    /// <summary>
    /// Struct used by <see cref="Print3d.Schemas.DeviceStatusInfo"/> to properly report on the 
    /// stage of the download.
    /// </summary>
    /// <remarks>
    /// If the <see cref="Available"/> and <see cref="Complete"/> are null then the attachments 
    /// are not yet requested and/or there is no log.
    /// If <see cref="Available"/> is false then the attachment are NOT available and the API
    /// needs to post them to the API endpoint.
    /// Otherwise the service can/will request the building of the attachments.
    /// If <see cref="Complete"/> is false then the building process is still ongoing (unless it failed)
    /// and the client service needs to retry.
    /// Finally if <see cref="Complete"/> is true then the building process is done and the client can
    /// now request the actual attachments and continue processing.
    /// </remarks>
    internal struct PrintAttachmentsState
    {
        /// <summary>
        /// default(PrintAttachmentsState) leaves both flags null, which the remarks treat as
        /// attachments not yet requested.
        /// </summary>
        public bool? Available { get; set; }
        public bool? Complete { get; set; }
        public string Log { get; set; }
        public IFileBatch FileBatch { get; set; }
    }
}
