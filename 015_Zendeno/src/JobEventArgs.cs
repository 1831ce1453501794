using System;

namespace Zendeno
{
    public sealed class JobEventArgs : EventArgs
    {
        public JobEventArgs(Job job, JobStatus oldJobStatus = JobStatus.None)
        {
            Job = job;
            OldJobStatus = oldJobStatus;
        }

        public Job Job { get; }

        /// <summary>
        /// Gets the status of the job before an update.
        /// </summary>
        public JobStatus OldJobStatus { get; }
    }
}
