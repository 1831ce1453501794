/*
 * Handles the service's job requests: adding, acting on, updating, listing and deleting jobs,
 * cleaning the device, reading recorded device states and print attachments and information, and
 * transferring job files. Each entry point runs its work through Invoke or InvokeAsync and demands
 * the needed right on the queue before the right on the job. Requests on a remote queue are partly
 * forwarded: device states are queried from the remote service, and print details come from
 * getters that the queue's PrintDetails provider keeps per job. Files are read and written through
 * a job's file batches, or through transient batches when no job id is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nordeno.Security;
using Zendeno;

namespace Print3dService
{
    internal sealed partial class Service
    {
        #region Jobs management

        public AddJobResult AddJob(AddJobParameters request)
        {
            return Invoke(() => AddJobCore(request));
        }

        /// <summary>
        /// Creates a job with the tasks the queue's scheduler plans for it, and stores its input files.
        /// </summary>
        private AddJobResult AddJobCore(AddJobParameters request)
        {
            // A process-only job needs the Process right and any other job the Print right. The
            // caller's identity goes into the default job security together with the queue's
            // access control.
            var queue = DemandQueue(request.QueueId, request.ProcessOnly ? QueueRights.Process : QueueRights.Print);
            var identity = CallerIdentity;
            // Null processor ids are passed to the scheduler as an empty array.
            var tasks = queue.Scheduler.GenerateTasks(new JobScheduler.GenerateTaskOptions
            {
                ProcessLocally = request.ProcessLocally,
                ProcessOnly = request.ProcessOnly,
                ProcessorIds = request.ProcessorIds ?? Array.Empty<Guid>(),
                MachineName = _configuration.MachineName,
                MachineId = _configuration.MachineId,
            });
            var security = JobSecurity.CreateDefault(queue.GetAccessControl(), identity);
            var job = Job.CreateLocal(queue, request, tasks, identity, security);
            // Null input files become an empty list. CancellationToken.None means storing them
            // cannot be cancelled from here.
            queue.AddNewJob(job, request.InputFiles ?? Array.Empty<JobFileDto>(), CancellationToken.None);
            return new AddJobResult { Job = job.ToDto() };
        }

        public void ExecuteJobAction(Guid queueId, Guid jobId, JobAction action)
        {
            Invoke(() =>
            {
                // Viewing the queue is enough to reach it, but acting on the job needs Manage on
                // the job itself.
                var queue = DemandQueue(queueId, QueueRights.View);
                var job = DemandJob(queue, jobId, JobRights.Manage);
                switch (action)
                {
                    case JobAction.Pause:
                        // The Async calls are not awaited, so the request returns without waiting
                        // for the pause, resume or abort to finish.
                        queue.PauseJobAsync(job);
                        break;
                    case JobAction.Resume:
                        queue.ResumeJobAsync(job, CallerIdentity);
                        break;
                    case JobAction.Abort:
                        queue.AbortJobAsync(job);
                        break;
                    default:
                        // Any action value other than these three is rejected.
                        throw new ArgumentOutOfRangeException(nameof(action));
                }
            });
        }

        public void UpdateJob(Guid queueId, JobDto jobDto)
        {
            // The update is applied only after View on the queue and Manage on the job both pass.
            Invoke(() => DemandJob(DemandQueue(queueId, QueueRights.View), jobDto.Id, JobRights.Manage).UpdateFromDto(jobDto));
        }

        /// <summary>
        /// Gets the jobs of a queue (of all queues when none is given) that the caller may see and that pass the filters.
        /// </summary>
        private IEnumerable<Job> SelectJobs(Guid queueId, Guid[] jobIds, Guid machineId, bool includeNonBrowsable, bool localOnly)
        {
            var identity = CallerIdentity;
            // An empty queue id searches the visible queues instead of demanding View on one
            // queue.
            var queues = queueId != Guid.Empty ? new[] { DemandQueue(queueId, QueueRights.View) } : GetVisibleQueues(true);
            // Each filter is open when its parameter is null, empty or false: a null jobIds
            // matches any job, and Guid.Empty matches any submitting machine. Non-browsable jobs
            // and remote jobs in local queues are dropped unless the request asks for them. The
            // View check runs per job with the caller captured once, and ToArray runs every check
            // now.
            return queues.SelectMany(q => q.GetJobs()).Where(j =>
                (jobIds == null || jobIds.Contains(j.Id))
                && (machineId == Guid.Empty || j.SubmitMachineId == machineId)
                && (includeNonBrowsable || !j.IsNonBrowsable)
                && (!localOnly || j.Locality != JobLocality.RemoteJobInLocalQueue)
                && AccessCheck(j, JobRights.View, AccessCheckOptions.None, identity)).ToArray();
        }

        public QueryJobsResult QueryJobs(QueryJobsParameters request)
        {
            return Invoke(() => new QueryJobsResult
            {
                Jobs = SelectJobs(request.QueueId, request.JobIds, request.MachineId, request.IncludeNonBrowsable, request.LocalOnly)
                    .Select(j => request.IncludeDto ? j.ToDto() : new JobDto { Id = j.Id }).ToArray(),
            });
        }

        public DeleteJobsResult DeleteJobs(DeleteJobsParameters request)
        {
            return Invoke(() =>
            {
                var identity = CallerIdentity;
                var jobs = SelectJobs(request.QueueId, request.JobIds, request.MachineId, request.IncludeNonBrowsable, request.LocalOnly).ToArray();
                // Manage is checked, with throwing, on every selected job before anything is
                // cleaned or deleted, so one forbidden job stops the whole request.
                foreach (var job in jobs)
                    AccessCheck(job, JobRights.Manage, AccessCheckOptions.ThrowOnFailure, identity);
                if (request.CleanDevice)
                    foreach (var group in jobs.GroupBy(j => j.Queue).Where(g => !g.Key.IsRemote))
                        group.Key.CleanDevice(group, false);
                // Deletions are started per job and not awaited. Force is passed through.
                foreach (var job in jobs)
                    job.Queue.DeleteJobAsync(job, request.Force);
                return new DeleteJobsResult();
            });
        }

        public IAsyncResult BeginCleanDevice(CleanDeviceParameters request, AsyncCallback callback, object state)
        {
            return InvokeAsync(() =>
            {
                var queue = DemandQueue(request.QueueId, QueueRights.Manage);
                // Null JobIds means all jobs of the queue. Cleaning needs Manage on the queue,
                // with no per-job check.
                var jobs = request.JobIds != null ? request.JobIds.Select(queue.GetJob).ToArray() : queue.GetJobs();
                queue.CleanDevice(jobs, true);
                return new CleanDeviceResult();
            }, callback, state);
        }

        public CleanDeviceResult EndCleanDevice(IAsyncResult result) => EndInvoke<CleanDeviceResult>(result);

        /// <summary>
        /// Gets the device states recorded while a job printed, or the queue's current device state.
        /// </summary>
        public IAsyncResult BeginQueryDeviceState(QueryDeviceStateParameters request, AsyncCallback callback, object state)
        {
            return InvokeAsync(() =>
            {
                var queue = DemandQueue(request.QueueId, QueueRights.View);
                IEnumerable<DeviceStateDto> states;
                // Guid.Empty asks for the current device state: one entry when the driver manager
                // has one, none otherwise.
                if (request.JobId == Guid.Empty)
                {
                    var deviceState = queue.GetAsyncDriverManagerState(DriverStateDetails.DeviceState).DeviceState;
                    states = deviceState.HasValue ? new[] { deviceState.Value.DeviceStateDto } : Array.Empty<DeviceStateDto>();
                }
                else if (queue.IsRemote)
                {
                    // The remote server (where the queue has the same id) recorded the device states while the job printed.
                    DemandJob(queue, request.JobId, JobRights.View);
                    QueryDeviceStateResult result = null;
                    // The request goes to the remote server unchanged, so its time and index
                    // bounds apply there. A null result list becomes empty.
                    queue.DoRemoteServiceRequest(service => result = service.EndQueryDeviceState(service.BeginQueryDeviceState(request, null, null)));
                    states = result.DeviceStates ?? Array.Empty<DeviceStateDto>();
                }
                else
                {
                    var job = DemandJob(queue, request.JobId, JobRights.View);
                    // Each bound is inclusive and ignored when null. For example, StartIndex 3 and
                    // EndIndex 5 keep the states with Order 3, 4 and 5.
                    states = queue.PrintDetails.GetDeviceStateRecorder(job).GetDeviceStates()
                        .Where(s => (request.StartTime == null || s.Timestamp >= request.StartTime) && (request.EndTime == null || s.Timestamp <= request.EndTime)
                            && (request.StartIndex == null || s.Order >= request.StartIndex) && (request.EndIndex == null || s.Order <= request.EndIndex));
                }
                // A positive MaxAmount keeps only that many states from the front. With the
                // example above, MaxAmount 2 keeps the first two of those three in the recorder's
                // order. Zero or less means no limit.
                if (request.MaxAmount > 0)
                    states = states.Take(request.MaxAmount);
                return new QueryDeviceStateResult { DeviceStates = states.ToArray() };
            }, callback, state);
        }

        public QueryDeviceStateResult EndQueryDeviceState(IAsyncResult asyncResult) => EndInvoke<QueryDeviceStateResult>(asyncResult);

        public IAsyncResult BeginGetTaskAttachments(TaskAttachmentsRequest request, AsyncCallback callback, object state)
        {
            return InvokeAsync(() =>
            {
                var queue = DemandQueue(request.QueueId, QueueRights.View);
                var job = DemandJob(queue, request.JobId, JobRights.View);
                if (request.TaskType != KnownTask.GetAttachments)
                {
                    // The service keeps a log and attachments of the print task only.
                    return new TaskAttachmentsResponse { Available = false };
                }

                // The queue's provider keeps one getter per job, so repeated requests share one
                // fetch. A remote queue's getter reads from the remote server.
                var getter = queue.PrintDetails.GetAttachmentsGetter(GetGlobalJob(queue, job));
                // PeekOnly reports the state without starting to get the attachments; otherwise
                // getting starts and may wait up to the timeout. A missing file batch gives
                // Guid.Empty and a null directory.
                var attachments = request.PeekOnly ? getter.Peek(request.OperationTimeout) : getter.Get(request.WaitForCompletion, request.OperationTimeout);
                return new TaskAttachmentsResponse
                {
                    Available = attachments.Available,
                    Complete = attachments.Complete,
                    FileBatchId = attachments.FileBatch?.Id ?? Guid.Empty,
                    Directory = attachments.FileBatch?.BaseDirectory,
                    Log = attachments.Log,
                };
            }, callback, state);
        }

        public TaskAttachmentsResponse EndGetTaskAttachments(IAsyncResult result) => EndInvoke<TaskAttachmentsResponse>(result);

        /// <summary>
        /// Gets the job of the print details getters: the details of a job of a remote queue come from the remote server.
        /// </summary>
        private static GlobalJob GetGlobalJob(Queue queue, Job job) => queue.IsRemote ? new GlobalJob(queue, job.Id) : new GlobalJob(job);

        public IAsyncResult BeginGetPrintInformation(PrintInformationRequest request, AsyncCallback callback, object state)
        {
            return InvokeAsync(() =>
            {
                var queue = DemandQueue(request.QueueId, QueueRights.View);
                var getter = queue.PrintDetails.GetInformationGetter(GetGlobalJob(queue, DemandJob(queue, request.JobId, JobRights.View)));
                // Unlike for the attachments, peeking the information takes no timeout.
                var information = request.PeekOnly ? getter.Peek() : getter.Get(request.WaitForCompletion, request.OperationTimeout);
                return new PrintInformationResponse
                {
                    Available = information.Available,
                    Complete = information.Complete,
                    FileBatchId = information.FileBatch?.Id ?? Guid.Empty,
                    Directory = information.FileBatch?.BaseDirectory,
                    Log = information.Log,
                };
            }, callback, state);
        }

        public PrintInformationResponse EndGetPrintInformation(IAsyncResult result) => EndInvoke<PrintInformationResponse>(result);

        #endregion

        #region File transfer

        /// <summary>
        /// Gets a job's file batch, or a transient one (the input and output of resource actions) when no job is given.
        /// </summary>
        private IFileBatch GetTransferFileBatch(Guid jobId, Guid batchId, FileBatchAccess access)
        {
            return jobId == Guid.Empty ? _fileServer.GetTransientFileBatch(batchId, access) : _fileServer.GetJobFileBatch(jobId, batchId, access);
        }

        public Stream DownloadJobFile(Guid jobId, Guid batchId, string relativePath)
        {
            return Invoke(() => GetTransferFileBatch(jobId, batchId, FileBatchAccess.Read).ReadFile(relativePath));
        }

        public void UploadJobFile(JobFileUploadMessage msg)
        {
            Invoke(() =>
            {
                // The message is disposed whether or not storing the file succeeds.
                using (msg)
                {
                    // An existing file at the same path is overwritten, and AutoCommit follows the
                    // FlushToDisk setting.
                    GetTransferFileBatch(msg.JobId, msg.BatchId, FileBatchAccess.Write).AddFile(msg.RelativePath, msg.Stream, new FileBatchAddFileOptions
                    {
                        TimeCreated = msg.TimeCreated,
                        TimeModified = msg.TimeModified,
                        OverwriteExisting = true,
                        AutoCommit = _configuration.FlushToDisk,
                    });
                }
            });
        }

        public JobFileBatchDto GetJobFiles(Guid jobId, Guid batchId)
        {
            // Lists the batch's items with their relative paths, sizes and times. A batch with no
            // items gives an empty array.
            return Invoke(() => new JobFileBatchDto
            {
                Items = GetTransferFileBatch(jobId, batchId, FileBatchAccess.Read).GetItems().Select(i => new JobFileBatchItemDto
                {
                    RelativePath = i.RelativePath,
                    Size = i.Size,
                    TimeCreated = i.TimeCreated,
                    TimeModified = i.TimeModified,
                }).ToArray(),
            });
        }

        #endregion
    }
}
