/*
 * Client-side handle on one queue, identified by Id. Its details are read lazily through Dto on
 * first access and cached until Refresh or an update notification replaces them. Property setters
 * change only the cached copy; Commit sends it to the service. Adding a handler to any public
 * event registers this object with Manager.Subscribe. The manager's dispatcher then calls the
 * internal On* methods, which update the cache and raise the events. The cached processors are
 * dropped whenever the details are replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A print queue of a service: its printer (device and driver), its jobs and its notifications.
    /// </summary>
    public sealed partial class Queue
    {
        /// <summary>
        /// Null until the first read, unless the constructor was given a DTO; Refresh and OnUpdated
        /// replace it.
        /// </summary>
        QueueDto _dto;
        /// <summary>
        /// Cleared with each replacement of _dto, so the next read of Processors asks the service
        /// again.
        /// </summary>
        Processor[] _processors;
        EventHandler<QueueEventArgs> _updated;
        EventHandler<QueueEventArgs> _removed;
        EventHandler<JobEventArgs> _jobAdded;
        EventHandler<JobEventArgs> _jobRemoved;
        EventHandler<JobEventArgs> _jobUpdated;
        /// <summary>
        /// Raised by OnDeviceStateChanged. Adding a handler here does not subscribe;
        /// GetDeviceMonitor does that.
        /// </summary>
        internal event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        public Queue(Manager manager, Guid id)
            : this(manager, id, null)
        {
        }

        internal Queue(Manager manager, Guid id, QueueDto dto)
        {
            // The DTO may be null and is then fetched on first use; the manager may not be.
            Manager = manager ?? throw new ArgumentNullException(nameof(manager));
            Id = id;
            _dto = dto;
        }

        public Manager Manager { get; }

        public Guid Id { get; }

        QueueDto Dto
        {
            get
            {
                // Only the first access calls the service; later reads return the cached copy,
                // however old.
                if (_dto == null)
                    Refresh();
                return _dto;
            }
        }

        public string Name
        {
            get => Dto.Name;
            // Changes the local copy only; Refresh or an update notification before Commit
            // discards the edit.
            set => Dto.Name = value;
        }

        public string Location
        {
            get => Dto.Location;
            set => Dto.Location = value;
        }

        public string Comment
        {
            get => Dto.Comment;
            set => Dto.Comment = value;
        }

        /// <summary>
        /// Gets the host of the remote server the queue mirrors, or <c>null</c> for a local queue.
        /// </summary>
        public string Host => Dto.Host;

        public int Port => Dto.Port;

        public QueueStatus Status => Dto.Status;

        public bool IsPaused => Status.HasFlag(QueueStatus.Paused);

        public bool IsOffline => Status.HasFlag(QueueStatus.Offline);

        public bool IsInError => Status.HasFlag(QueueStatus.Error);

        public string ErrorMessage => Dto.ErrorMessage;

        /// <summary>
        /// With no device state, the enum's zero value is returned.
        /// </summary>
        public DeviceStatus DeviceStatus => Dto.DeviceState?.Status ?? default(DeviceStatus);

        public string DeviceStatusDescription => Dto.DeviceState?.Description;

        /// <summary>
        /// Guid.Empty means no driver; every read creates a new Driver object.
        /// </summary>
        public Driver Driver => Dto.DriverId == Guid.Empty ? null : new Driver(Manager, Dto.DriverId);

        public Device Device => Dto.DeviceId == Guid.Empty ? null : new Device(Manager, Dto.DeviceId);

        /// <summary>
        /// Builds a new array on every read.
        /// </summary>
        public IEnumerable<Property> Properties => (Dto.Properties ?? Array.Empty<PropertyDto>()).Select(p => new Property(p)).ToArray();

        /// <summary>
        /// Gets the job processors of the queue's driver.
        /// </summary>
        public IEnumerable<Processor> Processors
        {
            get
            {
                // The first read after construction, Refresh or a DTO-bearing update asks the
                // service for the local driver's processors.
                if (_processors == null)
                    _processors = Manager.Connection.Call(service => service.GetProcessors(Id, RequestTarget.LocalDriver))
                        .Select(p => new Processor(p)).ToArray();
                return _processors;
            }
        }

        public event EventHandler<QueueEventArgs> Updated
        {
            // Every addition calls Subscribe, which ignores repeats; removing the last handler
            // does not unsubscribe.
            add { _updated += value; Manager.Subscribe(this); }
            remove { _updated -= value; }
        }

        public event EventHandler<QueueEventArgs> Removed
        {
            add { _removed += value; Manager.Subscribe(this); }
            remove { _removed -= value; }
        }

        public event EventHandler<JobEventArgs> JobAdded
        {
            add { _jobAdded += value; Manager.Subscribe(this); }
            remove { _jobAdded -= value; }
        }

        public event EventHandler<JobEventArgs> JobRemoved
        {
            add { _jobRemoved += value; Manager.Subscribe(this); }
            remove { _jobRemoved -= value; }
        }

        public event EventHandler<JobEventArgs> JobUpdated
        {
            add { _jobUpdated += value; Manager.Subscribe(this); }
            remove { _jobUpdated -= value; }
        }

        public void Refresh()
        {
            // Replaces the cache wholesale, uncommitted edits included.
            _dto = Manager.Connection.Call(service => service.GetQueue(Id));
            _processors = null;
        }

        public void Commit()
        {
            // Goes through Dto, so a Commit before any read fetches the details and sends them
            // back unchanged.
            Manager.Connection.Call(service => service.UpdateQueue(Id, Dto));
        }

        public void Pause() => ExecuteAction(QueueAction.Pause);

        public void Resume() => ExecuteAction(QueueAction.Resume);

        public void Purge() => ExecuteAction(QueueAction.Purge);

        void ExecuteAction(QueueAction action)
        {
            Manager.Connection.Call(service => service.ExecuteQueueAction(Id, action));
        }

        /// <summary>
        /// Creates a job for this queue; it is submitted by <see cref="Job.Commit"/>.
        /// </summary>
        public Job AddJob(string name)
        {
            return new Job(this, name);
        }

        public IEnumerable<Job> GetJobs()
        {
            // IncludeDetails makes each job carry its DTO, so reading it needs no further call.
            var jobs = new JobCollection(this) { IncludeDetails = true };
            jobs.Refresh();
            return jobs.ToArray();
        }

        public void CleanDevice(CleanDeviceOptions options)
        {
            // A null options or null Jobs sends null JobIds.
            var request = new CleanDeviceParameters { QueueId = Id, JobIds = options?.Jobs?.Select(j => j.Id).ToArray() };
            // Begin and End are called back to back, so this blocks until the service finishes the
            // request.
            Manager.Connection.Call(service => service.EndCleanDevice(service.BeginCleanDevice(request, null, null)));
        }

        public DeviceMonitor GetDeviceMonitor()
        {
            var monitor = new DeviceMonitor(this);
            // Subscribing makes the manager request this queue's device-state notifications, which
            // reach the internal DeviceStateChanged event.
            Manager.Subscribe(this);
            return monitor;
        }

        public ObjectSecurity GetAccessControl()
        {
            return RightsSecurity<QueueRights>.Query(Manager, Id, Guid.Empty);
        }

        public string ProcessLocalDriverRequest(string request)
        {
            return Manager.Connection.Call(service => service.ProcessRequest(request, Id, RequestTarget.LocalDriver));
        }

        public string ProcessRemoteDriverRequest(string request)
        {
            return Manager.Connection.Call(service => service.ProcessRequest(request, Id, RequestTarget.RemoteDriver));
        }

        /// <summary>
        /// Prepares a newly created queue: starts its driver and reads what it offers.
        /// </summary>
        void Initialize(IQueueInitializer initializer)
        {
            // Progress goes 0, then 0.5 after the details are read, then 1 after the processors
            // are read.
            initializer.ReportProgress(0, Name);
            Refresh();
            initializer.ReportProgress(0.5, Name);
            // Count forces the lazy Processors getter to query the service; the number is
            // discarded.
            Processors.Count();
            initializer.ReportProgress(1, Name);
        }

        /// <summary>
        /// Reads the field, not Dto, so it is null when nothing is loaded yet and never calls the
        /// service.
        /// </summary>
        internal DeviceStateDto LastDeviceState => _dto?.DeviceState;

        internal void OnUpdated(QueueDto dto)
        {
            // A null DTO keeps the cached data, but Updated is still raised.
            if (dto != null)
            {
                _dto = dto;
                _processors = null;
            }
            _updated?.Invoke(this, new QueueEventArgs(this));
        }

        internal void OnRemoved() => _removed?.Invoke(this, new QueueEventArgs(this));

        internal void OnDeviceStateChanged(DeviceStateDto dto)
        {
            // Patches the cached details only when they are loaded; otherwise the next read of Dto
            // fetches them.
            if (_dto != null)
                _dto.DeviceState = dto;
            // A null state reaches handlers as a null DeviceState.
            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(dto == null ? null : new DeviceState(this, dto)));
        }

        internal void OnJobAdded(Guid jobId, JobDto dto) => _jobAdded?.Invoke(this, new JobEventArgs(new Job(this, jobId, dto)));

        /// <summary>
        /// The service sends no job DTO on removal, so the Job carries only its id and is marked
        /// deleted.
        /// </summary>
        internal void OnJobRemoved(Guid jobId) => _jobRemoved?.Invoke(this, new JobEventArgs(new Job(this, jobId, null) { IsDeleted = true }));

        internal void OnJobUpdated(Guid jobId, JobDto dto, JobStatus oldStatus) =>
            _jobUpdated?.Invoke(this, new JobEventArgs(new Job(this, jobId, dto), oldStatus));
    }
}
