/*
 * Represents one job of a queue, either one the service already knows by Id or a new one built
 * locally. A new job keeps its settings in a local record and queries nothing until Commit submits
 * it with AddJob; the job then takes the Id and record the service returned. A known job loads its
 * record lazily through Refresh, and its setters edit that cached record, which Commit sends back
 * with UpdateJob. Pause and Resume on a new job only set the flag sent at submission; otherwise
 * they, Abort and Delete call the service at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A job of a queue; a new job (<see cref="Queue.AddJob"/>) is submitted by <see cref="Commit"/>.
    /// </summary>
    public sealed partial class Job
    {
        /// <summary>
        /// This is the cached service record, null until loaded. For a new job it holds the local
        /// settings.
        /// </summary>
        JobDto _dto;
        /// <summary>
        /// True from creation by name until Commit succeeds; while it is set, Refresh does nothing
        /// and Pause or Resume stay local.
        /// </summary>
        bool _isNew;
        bool _paused;

        public Job(Queue queue, Guid id)
            : this(queue, id, null)
        {
        }

        internal Job(Queue queue, Guid id, JobDto dto)
        {
            // Every service call goes through Queue.Id or Queue.Manager, so a null queue is
            // rejected here.
            Queue = queue ?? throw new ArgumentNullException(nameof(queue));
            Id = id;
            _dto = dto;
        }

        /// <summary>
        /// A new job gets a locally generated Id that is sent as the request id; the Id the service
        /// returns replaces it.
        /// </summary>
        internal Job(Queue queue, string name)
            : this(queue, Guid.NewGuid(), new JobDto { Name = name })
        {
            _isNew = true;
        }

        public Queue Queue { get; }

        public Guid Id { get; private set; }

        JobDto Dto
        {
            get
            {
                if (_dto == null)
                    Refresh();
                // If Refresh found no record, reads see a record with status Deleted and default
                // fields, built anew on each read.
                return _dto ?? new JobDto { Id = Id, Status = JobStatus.Deleted };
            }
        }

        public string Name
        {
            get => Dto.Name;
            set => Dto.Name = value;
        }

        public int Priority
        {
            get => Dto.Priority;
            set => Dto.Priority = value;
        }

        public JobFlag Flags
        {
            get => Dto.Flags;
            set => Dto.Flags = value;
        }

        public bool Transient
        {
            get => Dto.Transient;
            set => Dto.Transient = value;
        }

        public string OutputDirectory
        {
            get => Dto.OutputDirectory;
            set => Dto.OutputDirectory = value;
        }

        public Guid[] ProcessorIds
        {
            get => Dto.ProcessorIds;
            set => Dto.ProcessorIds = value;
        }

        /// <summary>
        /// Gets or sets the input files of the job.
        /// </summary>
        public string[] Files
        {
            // Each file is reported by its absolute path when present, otherwise by its relative
            // path.
            get => (Dto.InputFiles ?? Array.Empty<JobFileDto>()).Select(f => f.AbsolutePath ?? f.RelativePath).ToArray();
            // Each path is stored in full, with its bare file name as the relative path;
            // "parts/a.stl" becomes its full path under the current directory plus "a.stl". Null
            // clears the list.
            set => Dto.InputFiles = value?.Select(f => new JobFileDto { AbsolutePath = Path.GetFullPath(f), RelativePath = Path.GetFileName(f) }).ToArray();
        }

        public JobStatus Status => Dto.Status;

        public string ErrorMessage => Dto.ErrorMessage ?? string.Empty;

        public bool IsInError => Status.HasFlag(JobStatus.Error);

        /// <summary>
        /// Gets a value indicating whether the job is no longer in its queue.
        /// </summary>
        public bool IsDeleted { get; internal set; }

        public string Submitter => Dto.Submitter;

        public DateTime SubmitTime => Dto.SubmitUtcTime.ToLocalTime();

        public string SubmitLocation => Dto.SubmitMachineName;

        public JobTask[] Tasks => (Dto.Tasks ?? Array.Empty<JobTaskDto>()).Select(t => JobTask.Create(this, t)).ToArray();

        internal ServiceConnection Connection => Queue.Manager.Connection;

        public void Refresh()
        {
            if (_isNew)
                return;
            // Non-browsable jobs are included so a job hidden from the UI is still found.
            var request = new QueryJobsParameters { QueueId = Queue.Id, JobIds = new[] { Id }, IncludeDto = true, IncludeNonBrowsable = true };
            var dto = Connection.Call(service => service.QueryJobs(request)).Jobs?.FirstOrDefault(j => j.Id == Id);
            // A job missing from the result is marked deleted, but the last cached record is kept.
            IsDeleted = dto == null;
            if (dto != null)
                _dto = dto;
        }

        /// <summary>
        /// Submits a new job, or updates the name and priority of a submitted one.
        /// </summary>
        public void Commit()
        {
            if (!_isNew)
            {
                // A submitted job sends its whole cached record back.
                Connection.Call(service => service.UpdateJob(Queue.Id, Dto));
                return;
            }
            // Each job flag maps to its own boolean in the request. Paused reflects the last Pause
            // or Resume before commit.
            var flags = Flags;
            var request = new AddJobParameters
            {
                RequestId = Id,
                QueueId = Queue.Id,
                Name = Name,
                Submitter = Environment.UserName,
                ProcessLocally = flags.HasFlag(JobFlag.ProcessLocally),
                ProcessOnly = flags.HasFlag(JobFlag.ProcessOnly),
                VisibleRemotely = flags.HasFlag(JobFlag.VisibleRemotely),
                KeepInQueue = flags.HasFlag(JobFlag.KeepInQueue),
                NonBrowsable = flags.HasFlag(JobFlag.InvisibleToUI),
                OverwriteOutput = flags.HasFlag(JobFlag.OverwriteOutput),
                Paused = _paused,
                Transient = Transient,
                Priority = Priority,
                ProcessorIds = ProcessorIds,
                InputFiles = Dto.InputFiles ?? Array.Empty<JobFileDto>(),
                OutputDirectory = OutputDirectory,
            };
            var result = Connection.Call(service => service.AddJob(request));
            // The service's record replaces the local one, so later reads and Refresh use the
            // service's Id.
            Id = result.Job.Id;
            _dto = result.Job;
            _isNew = false;
        }

        public Task CommitAsync(CommitJobOptions options)
        {
            // Commit runs on a thread-pool task; the token only prevents it from starting.
            var task = Task.Run(() => Commit(), options?.CancellationToken ?? default);
            // No options, or a zero, infinite or maximum timeout, means no time limit.
            if (options == null || options.Timeout == System.Threading.Timeout.InfiniteTimeSpan || options.Timeout == TimeSpan.Zero || options.Timeout == TimeSpan.MaxValue)
                return task;
            // If the delay finishes first, including by being cancelled, a TimeoutException is
            // thrown while Commit may still be running. Otherwise any exception from Commit is
            // rethrown.
            return Task.WhenAny(task, Task.Delay(options.Timeout, options.CancellationToken)).ContinueWith(t =>
            {
                if (t.Result != task)
                    throw new TimeoutException();
                task.GetAwaiter().GetResult();
            });
        }

        public void Delete()
        {
            Delete(null);
        }

        public void Delete(DeleteJobOptions options)
        {
            // Without options the job is neither forced out nor cleaned from the device.
            var request = new DeleteJobsParameters
            {
                QueueId = Queue.Id,
                JobIds = new[] { Id },
                IncludeNonBrowsable = true,
                CleanDevice = options?.CleanDevice ?? false,
                Force = options?.Force ?? false,
            };
            Connection.Call(service => service.DeleteJobs(request));
        }

        public void Abort() => ExecuteAction(JobAction.Abort);

        /// <summary>
        /// Pauses the job; a new job is submitted paused.
        /// </summary>
        public void Pause()
        {
            if (_isNew)
                _paused = true;
            else
                ExecuteAction(JobAction.Pause);
        }

        public void Resume()
        {
            if (_isNew)
                _paused = false;
            else
                ExecuteAction(JobAction.Resume);
        }

        void ExecuteAction(JobAction action)
        {
            Connection.Call(service => service.ExecuteJobAction(Queue.Id, Id, action));
        }

        public ObjectSecurity GetAccessControl()
        {
            return RightsSecurity<JobRights>.Query(Queue.Manager, Queue.Id, Id);
        }

        public void SetAccessControl(ObjectSecurity security)
        {
            RightsSecurity<JobRights>.Update(Queue.Manager, Queue.Id, Id, security);
        }

        /// <summary>
        /// Jobs are equal when both the job Id and the queue Id match. The hash uses the Id alone,
        /// which agrees with that equality.
        /// </summary>
        public override bool Equals(object obj) => obj is Job other && other.Id == Id && other.Queue.Id == Queue.Id;

        public override int GetHashCode() => Id.GetHashCode();
    }
}
