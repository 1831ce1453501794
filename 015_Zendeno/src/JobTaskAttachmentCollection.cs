/*
 * Collects a task's log entries and attachments from one service response. Attachments come from a
 * local directory when the response names one that exists, otherwise from a file batch listed
 * through the service, and otherwise there are none. Each attachment opens its content only when
 * OpenRead is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// The attachments of a job task with its log, as far as the service has them.
    /// </summary>
    public sealed class JobTaskAttachmentCollection
    {
        internal JobTaskAttachmentCollection(JobTask task, TaskAttachmentsResponse response)
        {
            Available = JobTaskLog.ToYesNoPending(response.Available);
            Complete = JobTaskLog.ToYesNoPending(response.Complete);
            LogEntries = JobTaskLogEntry.Parse(string.IsNullOrEmpty(response.Log) ? null : XElement.Parse(response.Log), out _);
            if (!string.IsNullOrEmpty(response.Directory) && Directory.Exists(response.Directory))
            {
                // The path is made to end in exactly one separator, so cutting that length off
                // each file path gives a relative name; "C:/out" and "C:/out/a/b.gcode" give
                // "a/b.gcode".
                var directory = Path.GetFullPath(response.Directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                Attachments = Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories)
                    .Select(f => new JobTaskAttachment(f.Substring(directory.Length), new FileInfo(f).Length, YesNoPending.Yes, () => File.OpenRead(f)))
                    .ToArray();
            }
            else if (response.FileBatchId != Guid.Empty)
            {
                // These values are copied to locals so each download lambda captures them rather
                // than the task.
                var jobId = task.Job.Id;
                var batchId = response.FileBatchId;
                var connection = task.Job.Connection;
                Attachments = (connection.TransferFile(service => service.GetJobFiles(jobId, batchId)).Items ?? Array.Empty<JobFileBatchItemDto>())
                    .Select(i => new JobTaskAttachment(i.RelativePath, i.Size, YesNoPending.Yes, () => connection.TransferFile(service => service.DownloadJobFile(jobId, batchId, i.RelativePath))))
                    .ToArray();
            }
            else
                Attachments = Array.Empty<JobTaskAttachment>();
        }

        public YesNoPending Available { get; }

        public YesNoPending Complete { get; }

        public IEnumerable<JobTaskLogEntry> LogEntries { get; }

        public IEnumerable<JobTaskAttachment> Attachments { get; }
    }
}
