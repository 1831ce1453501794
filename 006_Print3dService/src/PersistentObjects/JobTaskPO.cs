/*
 * Holds the stored record of one task of a job, kept in the job's task array, with when and on
 * which machine it ran and why it stopped early; it carries data only.
 */
using System;
using Zendeno;

namespace Print3dService
{
    /// <summary>
    /// Persistent state of a job task.
    /// </summary>
    public sealed class JobTaskPO
    {
        public JobTaskType Type { get; set; }

        public string Report { get; set; }

        public string UploadId { get; set; }

        public DateTime StartUtcTime { get; set; }

        public DateTime EndUtcTime { get; set; }

        public string MachineName { get; set; }

        public Guid MachineId { get; set; }

        public string AbortionReason { get; set; }

        public string FailureReason { get; set; }
    }
}
