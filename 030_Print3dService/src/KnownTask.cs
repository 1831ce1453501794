namespace Print3dService
{
    /// <summary>
    /// The task types of <see cref="TaskAttachmentsRequest.TaskType"/> the service asks for.
    /// </summary>
    internal static class KnownTask
    {
        /// <summary>The attachments of the print task.</summary>
        public const int GetAttachments = (int)Zendeno.JobTaskType.Print;
    }
}
