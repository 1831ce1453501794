/*
 * Gets one kind of print details for a job in a task that a subclass builds, allowing at most one
 * running task at a time, and keeps the status and log under a lock. StartGet starts or restarts
 * the task and can wait for it. The task reports through UpdateState, which sets the job's
 * persisted flags and the in-memory status. GetState turns that status into nullable answers and
 * opens the file batch for reading. DownloadRemoteFileBatch serves subclasses that copy a batch
 * from the remote server.
 */
namespace Print3dService
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Nordeno.Threading;

    using Print3d.Schemas;

    /// <summary>
    /// Gets a kind of print details (attachments or information) of a job once, in a task, and keeps its state.
    /// </summary>
    internal abstract class PrintDetailsGetterBase
    {
        /// <summary>
        /// Guards _getTask, _status and _log.
        /// </summary>
        private readonly object _thisLock = new object();
        /// <summary>
        /// One source serves the getter's whole lifetime, so every task created after Abort gets an
        /// already cancelled token.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Guid _fileBatchId;
        private Task _getTask;
        private GetStatus _status;
        private string _log;

        protected PrintDetailsGetterBase(GlobalJob job, Guid fileBatchId)
        {
            this.Job = job;
            this._fileBatchId = fileBatchId;
            // The status starts from the persisted flags: Complete gives Completed, otherwise
            // Available gives PartiallyCompleted, otherwise None. A finished job therefore needs
            // no new task.
            this._status = this.Complete ? GetStatus.Completed : this.Available ? GetStatus.PartiallyCompleted : GetStatus.None;
        }

        protected enum GetStatus
        {
            None,
            FoundAttachments,
            PartiallyCompleted,
            Completed,
            Failed,
        }

        /// <summary>Receives the files of a remote file batch one by one.</summary>
        public interface IFileDownloader
        {
            void DownloadFile(string name, Stream stream, DateTime timeCreated, DateTime timeModified);
        }

        public GlobalJob Job { get; }

        protected Queue Queue => this.Job.Queue;

        protected Configuration Configuration => ((IObjectContext)this.Job.Queue).Configuration;

        /// <summary>Gets or sets the persisted flag that the details are (partially) available.</summary>
        protected abstract bool Available { get; set; }

        /// <summary>Gets or sets the persisted flag that the details are complete.</summary>
        protected abstract bool Complete { get; set; }

        /// <summary>
        /// Must return an unstarted task, because StartGet calls Start on it.
        /// </summary>
        protected abstract Task CreateGetTask(CancellationToken cancellationToken);

        /// <summary>Starts getting the details unless already started and optionally waits for the end of it.</summary>
        protected void StartGet(bool waitForCompletion, TimeSpan timeout)
        {
            Task task;
            lock (this._thisLock)
            {
                // A new task is made only on the first call, or after a faulted attempt whose
                // status is Failed. A running or successful task is reused.
                if (this._getTask == null || (this._getTask.IsFaulted && this._status == GetStatus.Failed))
                {
                    // A Completed status, including one read from the persisted flags, ends the
                    // call with no task and no wait.
                    if (this._status == GetStatus.Completed)
                    {
                        return;
                    }
                    this._getTask = this.CreateGetTask(this._cancellation.Token);
                    this._getTask.Start();
                }
                task = this._getTask;
            }

            if (waitForCompletion)
            {
                try
                {
                    // Task.Wait rejects TimeSpan.MaxValue, so that value is turned into an
                    // infinite wait. A timeout returns without an error.
                    task.Wait(timeout == TimeSpan.MaxValue ? Timeout.InfiniteTimeSpan : timeout);
                }
                catch (AggregateException)
                {
                    // the failure is in the state and its log
                }
            }
        }

        /// <summary>Gets the state: whether the details are available and complete, their log and file batch.</summary>
        protected void GetState(out bool? available, out bool? complete, out string log, out IFileBatch fileBatch)
        {
            lock (this._thisLock)
            {
                // Mapping: None gives null and null, Failed gives false and null, Completed gives
                // true and true, and any other status gives true and false.
                available = this._status == GetStatus.None ? (bool?)null : this._status != GetStatus.Failed;
                complete = this._status == GetStatus.None || this._status == GetStatus.Failed ? (bool?)null : this._status == GetStatus.Completed;
                log = this._log;
            }
            // The batch is opened outside the lock, and only when available is true.
            fileBatch = available == true ? this.Job.GetFileBatch(this._fileBatchId, FileBatchAccess.Read) : null;
        }

        protected void UpdateState(GetStatus status, string log = null)
        {
            // The persisted flags are set before the in-memory status, and Failed sets neither
            // flag, so a failure never clears what an earlier run recorded.
            if (status != GetStatus.Failed)
            {
                this.Available = true;
            }
            if (status == GetStatus.Completed)
            {
                this.Complete = true;
            }

            lock (this._thisLock)
            {
                this._status = status;
                // A null log keeps the previous one, so a later Completed without a log leaves an
                // earlier log in place.
                this._log = log ?? this._log;
            }
        }

        protected void EnsurePrintJob()
        {
            if (!this.Job.InnerJob.TryGetTask(Zendeno.JobTaskType.Print, out _))
            {
                throw new InvalidOperationException(string.Format("{0} is not a print job.", this.Job));
            }
        }

        protected void EnsurePrintStarted()
        {
            if (string.IsNullOrEmpty(this.Job.UploadId))
            {
                throw new InvalidOperationException(string.Format("The print of {0} has not started.", this.Job));
            }
        }

        /// <summary>Cancels getting the details.</summary>
        public void Abort()
        {
            this._cancellation.Cancel();
        }

        /// <summary>Downloads the files of the same file batch of the remote job, reporting each file in the returned log.</summary>
        protected DownloadFileLog DownloadRemoteFileBatch(IFileBatch fileBatch, IFileDownloader downloader, CancellationToken cancellationToken)
        {
            var log = new DownloadFileLog();
            try
            {
                this.Queue.DoRemoteFileTransferRequest(fileTransfer =>
                {
                    // Null Items counts as an empty batch, which is then committed with no files.
                    var items = fileTransfer.GetJobFiles(this.Job.Id, fileBatch.Id).Items ?? new JobFileBatchItemDto[0];
                    log.SetFiles(items.Select(i => i.RelativePath));
                    foreach (var item in items)
                    {
                        // The OperationCanceledException thrown here is excluded by both catch
                        // filters, so the batch is not committed.
                        cancellationToken.ThrowIfCancellationRequested();
                        log.MarkFileAsDownloading(item.RelativePath);
                        try
                        {
                            using (var stream = fileTransfer.DownloadJobFile(this.Job.Id, fileBatch.Id, item.RelativePath))
                            {
                                downloader.DownloadFile(item.RelativePath, stream, item.TimeCreated, item.TimeModified);
                            }
                            log.MarkFileAsDownloaded(item.RelativePath);
                        }
                        catch (Exception e) when (!(e is OperationCanceledException))
                        {
                            // A failed file is logged and the loop moves on to the next file.
                            log.MarkFileAsFailed(item.RelativePath, TaskHelper.GetBaseException(e).Message);
                        }
                    }
                });
                // The batch is committed only when every file has downloaded.
                if (!log.AnyErrors)
                {
                    fileBatch.Commit(cancellationToken);
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                // Failures outside single files, such as listing or committing, go into the log
                // instead of being thrown.
                log.SetGeneralFailure(TaskHelper.GetBaseException(e).Message);
            }
            return log;
        }

        /// <summary>Generates a log (<see cref="Log"/> XML) with one error entry.</summary>
        public static string GenerateErrorLog(string message)
        {
            // Only Entries is set; Meters stays null, and count matches the single entry.
            var log = new Log
            {
                Entries = new LogEntries
                {
                    count = "1",
                    Entry = new[] { new LogEntry { time = DateTime.UtcNow, type = LogEntryType.Error, source = Configuration.LogEntrySource, message = message } }
                }
            };
            return Zendeno.XmlSerialization.SaveObjectToXmlString(log);
        }
    }
}
