using System;
using System.Linq;
using System.Xml.Linq;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A task of a job (transfer, process, upload, print...) with its report, log and attachments.
    /// </summary>
    public partial class JobTask
    {
        readonly JobTaskDto _dto;

        internal JobTask(Job job, JobTaskDto dto)
        {
            Job = job;
            _dto = dto;
        }

        internal static JobTask Create(Job job, JobTaskDto dto) =>
            dto.Type == JobTaskType.Print ? new JobPrintTask(job, dto) : new JobTask(job, dto);

        public Job Job { get; }

        public JobTaskType Type => _dto.Type;

        /// <summary>
        /// Gets the XML report of the task's operation.
        /// </summary>
        public string Report => _dto.Report;

        public DateTime StartTime => _dto.StartUtcTime.ToLocalTime();

        public DateTime EndTime => _dto.EndUtcTime.ToLocalTime();

        public string MachineName => _dto.MachineName;

        /// <summary>
        /// Gets a value indicating whether the task runs on the server of the queue.
        /// </summary>
        public bool IsLocal => _dto.MachineId == Guid.Empty || _dto.MachineId == Job.Connection.Call(service => service.GetServiceInformation()).MachineId;

        public string AbortionReason => _dto.AbortionReason;

        public string FailureReason => _dto.FailureReason;

        /// <summary>
        /// Gets a named value of the report, or <c>null</c>.
        /// </summary>
        public string GetReportValue(string name)
        {
            if (name == "UploadId" && !string.IsNullOrEmpty(_dto.UploadId))
                return _dto.UploadId;
            if (string.IsNullOrEmpty(Report))
                return null;
            return (string)XElement.Parse(Report).Elements("Value").FirstOrDefault(e => (string)e.Attribute("name") == name);
        }

        /// <summary>
        /// Gets the log and attachments as far as they are now, without waiting.
        /// </summary>
        public JobTaskLog PeekLog() => CreateLog(QueryLog(true, false));

        /// <summary>
        /// Gets the log and attachments, fetching what is available.
        /// </summary>
        public JobTaskLog GetLog() => CreateLog(QueryLog(false, false));

        /// <summary>
        /// Gets the log and attachments, waiting for the task to complete them.
        /// </summary>
        public JobTaskLog GetLogAsync() => CreateLog(QueryLog(false, true));

        public JobTaskAttachmentCollection PeekAttachments() => new JobTaskAttachmentCollection(this, QueryAttachments(true, false));

        public JobTaskAttachmentCollection GetAttachments() => new JobTaskAttachmentCollection(this, QueryAttachments(false, false));

        public JobTaskAttachmentCollection GetAttachmentsAsync() => new JobTaskAttachmentCollection(this, QueryAttachments(false, true));

        internal virtual TaskAttachmentsResponse QueryLog(bool peekOnly, bool waitForCompletion) => QueryAttachments(peekOnly, waitForCompletion);

        JobTaskLog CreateLog(TaskAttachmentsResponse response) =>
            Type == JobTaskType.Print ? new JobPrintTaskLog(response.Available, response.Complete, response.Log) : new JobTaskLog(response.Available, response.Complete, response.Log);

        internal TaskAttachmentsResponse QueryAttachments(bool peekOnly, bool waitForCompletion)
        {
            var request = new TaskAttachmentsRequest
            {
                QueueId = Job.Queue.Id,
                JobId = Job.Id,
                TaskType = (int)Type,
                PeekOnly = peekOnly,
                WaitForCompletion = waitForCompletion,
                OperationTimeout = Configuration.ServiceOperationDefaultTimeout,
            };
            return Job.Connection.Call(service => service.EndGetTaskAttachments(service.BeginGetTaskAttachments(request, null, null)));
        }
    }
}
