namespace Zendeno
{
    public sealed class DeleteJobOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether the job is removed even when its driver can't finish it.
        /// </summary>
        public bool Force { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is cleaned of the job.
        /// </summary>
        public bool CleanDevice { get; set; }
    }
}
