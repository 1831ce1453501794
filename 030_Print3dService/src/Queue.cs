/*
 * Runs one 3D printer print queue: it holds the queue's jobs in memory, stores its settings, and
 * coordinates a driver manager, a job scheduler, a per-queue log and, for queues that have a host,
 * a synchronizer with a remote service. An instance comes from one of three factories (new local,
 * mirrored remote, or restored from storage) and must then be started. Start opens the log, starts
 * the driver monitor and the scheduler, and connects the synchronizer. Stop takes these down in
 * roughly reverse order. Driver-manager events feed back into the queue: driver changes commit
 * state, monitor changes publish an update, and device-state reports move uploaded jobs through
 * their print statuses. Name, pause and security changes run inside transactions, fields are read
 * under the inherited read lock, and each change is announced through the notifier.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Nordeno.CodeMaintenance;
using Nordeno.Linq;
using Zendeno;
using Print3dService.Resources;
using Nordeno.Threading;

namespace Print3dService
{
    /// <summary>
    /// Defines a 3D printer print queue.
    /// </summary>
   internal sealed class Queue : PersistentObjectBase<QueuePO>, IQueueContext, IObjectContext, ISecurableObject<QueueSecurity,QueueRights>
   {
        #region Data members
        /// <summary>
        /// Printer this queue targets; set once by every constructor and used for persistence, DTOs
        /// and remote model lookup.
        /// </summary>
        private readonly Device _device;
        /// <summary>
        /// Built by CreateDriverManager in every constructor, so its three state events are already
        /// wired to this queue before Start is called.
        /// </summary>
        private readonly DriverManager _driverManager;
        /// <summary>
        /// Keeps per-job device-state recordings; aborted in StopDriver and told about each job
        /// removed in FinalizeDeletion.
        /// </summary>
        private readonly PrintDetailsProvider _printDetails = new PrintDetailsProvider();
        /// <summary>
        /// Null before StartLog and after StopLog, so the Log property is only usable while the
        /// queue is started.
        /// </summary>
        private Log _log;
        /// <summary>
        /// Created by StartScheduler and disposed and cleared by StopScheduler; the Scheduler
        /// property returns null outside that window.
        /// </summary>
        private JobScheduler _scheduler;
        /// <summary>
        /// Exists only for remote queues between Start and Stop; the Synchronizer property throws
        /// while it is null.
        /// </summary>
        private QueueClientSynchronizer _synchronizer;
        /// <summary>
        /// Jobs keyed by their id; SetRestoredJobs replaces the whole dictionary rather than adding
        /// to it.
        /// </summary>
        private ConcurrentDictionary<Guid, Job> _jobs = EnumerableEx.CreateConcurrentDictionary<Guid, Job>();
        private string _name;
        private string _location;
        private string _comment;
        private bool _paused;
        private bool _nonBrowsable;
        /// <summary>
        /// Null or empty means a local queue; IsRemote is derived only from this field.
        /// </summary>
        private readonly string _host;
        private readonly int _port;
        /// <summary>
        /// SDDL text plus revision, read under the read lock and replaced only through
        /// SetAccessControl inside a transaction.
        /// </summary>
        private SecurityDescriptor _securityDescriptor;
        #endregion

        #region Construction
        /// <summary>
        /// Local queue: it receives a fresh id, has no host or port (so IsRemote is false), and
        /// starts unpaused.
        /// </summary>
        private Queue(IObjectContext ownerContext, Print3dService.QueueCreationDto queue, Device device, DriverManager.CreationInformation driverSetup, QueueSecurity queueSecurity)
            : base(ownerContext, Guid.NewGuid())
        {
            _device = device;
            _driverManager = CreateDriverManager(driverSetup);

            _name = queue.Name;
            _location = queue.Location;
            _comment = queue.Comment;
            _nonBrowsable = queue.NonBrowsable;

            _securityDescriptor = queueSecurity.GetSecurityDescriptor();
        }

        /// <summary>
        /// Remote queue: it takes its id from the creation data, along with the host and port that
        /// make IsRemote true.
        /// </summary>
        private Queue(IObjectContext ownerContext, Print3dService.RemoteQueueCreationDto queue, Device device, DriverManager.CreationInformation driverSetup, QueueSecurity queueSecurity)
            : base(ownerContext, queue.QueueId)
        {
            _device = device;
            _driverManager = CreateDriverManager(driverSetup);
            _name = queue.Name;
            _location = queue.Location;
            _comment = queue.Comment;
            _host = queue.Host;
            _port = queue.Port;
            _nonBrowsable = queue.NonBrowsable;
            _securityDescriptor = queueSecurity.GetSecurityDescriptor();
        }

        /// <summary>
        /// Restores a queue from its stored form, including the paused flag and the security
        /// descriptor rebuilt from its SDDL text and revision.
        /// </summary>
        private Queue(IObjectContext ownerContext, QueuePO queue, Device device, DriverManager.CreationInformation driverSetup)
            : base(ownerContext, queue.Id)
        {
            _device = device;
            _driverManager = CreateDriverManager(driverSetup);

            _name = queue.Name;
            _location = queue.Location;
            _comment = queue.Comment;
            _host = queue.Host;
            _port = queue.Port;
            _paused = queue.Paused;
            _nonBrowsable = queue.NonBrowsable;
            _securityDescriptor = new SecurityDescriptor { SddlForm = queue.SecurityDescriptor, Revision = queue.SecurityDescriptorRevision, };
        }

        /// <summary>
        /// The three factories only select the matching private constructor; none of them starts
        /// the queue, so Start must follow.
        /// </summary>
        public static Queue CreateLocal(IObjectContext ownerContext, Print3dService.QueueCreationDto queueDto, Device device, DriverManager.CreationInformation driverSetup, QueueSecurity queueSecurity)
        {
            return new Queue(ownerContext, queueDto, device, driverSetup, queueSecurity);
        }

        public static Queue CreateRemote(IObjectContext ownerContext, Print3dService.RemoteQueueCreationDto queueDto, Device device, DriverManager.CreationInformation driverSetup, QueueSecurity queueSecurity)
        {
            return new Queue(ownerContext, queueDto, device, driverSetup, queueSecurity);
        }

        public static Queue CreateFromStorage(IObjectContext ownerContext, QueuePO queuePO, Device device, DriverManager.CreationInformation driverSetup)
        {
            return new Queue(ownerContext, queuePO, device, driverSetup);
        }
        #endregion

        #region IQueueContext handling
        /// <summary>
        /// Passed on to the driver monitor so it can tell a fresh queue from one loaded from
        /// storage.
        /// </summary>
        public enum StartReason
        {
            Created,
            Restored,
        }

        /// <summary>
        /// The log is opened first, so the driver and scheduler steps that follow can write to it;
        /// the synchronizer is started only when a host is set.
        /// </summary>
        public void Start(StartReason reason)
        {
            StartLog();
            StartDriver(reason);
            StartScheduler();

            if (IsRemote)
                StartSynchronizer();
        }

        public enum StopReason
        {
            Shutdown,
            Deletion,
        }

        /// <summary>
        /// The scheduler stops first, so no new work begins while the synchronizer and driver go
        /// down; the log closes last so the earlier steps can still write to it.
        /// </summary>
        public void Stop(StopReason reason)
        {
            StopScheduler();

            if (IsRemote)
                StopSynchronizer();

            StopDriver(reason);
            StopLog();

            // Only an actual deletion clears the credential stored for this queue id; a shutdown
            // keeps it for the next start.
            if (reason == StopReason.Deletion)
                DriverHostCredentialVault.ChangeCredentialForQueue(Id, null);
        }

        /// <summary>
        /// Subscribes the queue's handlers to the new manager's events before returning it, so no
        /// state change raised after construction is missed.
        /// </summary>
        private DriverManager CreateDriverManager(DriverManager.CreationInformation driverSetup)
        {
            var result = new DriverManager(this, driverSetup);
            result.MonitorStateChanged += HandleMonitorStateChanged;
            result.DriverStateChanged += HandleDriverStateChanged;
            result.DeviceStateChanged += HandleDeviceStateChanged;
            return result;
        }

        /// <summary>
        /// Starts the driver monitor only; scheduling and logging are started separately by Start.
        /// </summary>
        public void StartDriver(StartReason reason)
        {
            _driverManager.StartMonitor(reason);
        }

        /// <summary>
        /// Pending print-detail work is aborted before the monitor stops.
        /// </summary>
        public void StopDriver(StopReason reason)
        {
            _printDetails.Abort();
            _driverManager.StopMonitor(reason);
        }

        public PrintDetailsProvider PrintDetails
        {
            get { return _printDetails; }
        }

        /// <summary>
        /// Deletes the uploads of the given jobs from the device through a driver that can upload;
        /// it is rejected for remote queues and for a null job list.
        /// </summary>
        public void CleanDevice(IEnumerable<Job> jobs, bool throwOnErrors)
        {
            if (jobs == null)
                throw new ArgumentNullException("jobs");

            if (IsRemote)
                throw new InvalidOperationException("Device cleaning can only be done remotely.");

            // Only jobs with the Uploaded flag have an upload to delete; when none do, the method
            // returns without touching the driver.
            var uploadedJobs = jobs.Where(j => j.Status.HasFlag(JobStatus.Uploaded));
            if (uploadedJobs.Any())
            {
                var errors = new List<Exception>();
                // The second lambda picks the driver: a context whose CanUpload is true ends the
                // search, and any other is skipped (see ExecuteDriverOperation).
                ExecuteDriverOperation(context =>
                {
                    foreach (var job in uploadedJobs)
                    {
                        // Lets a cancelled driver operation stop between uploads instead of after
                        // the whole list.
                        context.CancellationToken.ThrowIfCancellationRequested();
                        var uploadId = job.UploadId;
                        Log.Trace("Deleting upload {0}...", uploadId);
                        try
                        {
                            // No timeout is placed on each deletion.
                            context.DriverContext.DeleteUpload(TimeSpan.MaxValue, uploadId);
                            Log.Info("Deleted upload {0}.", uploadId);
                        }
                        catch (Exception exception)
                        {
                            var exceptionToLog = TaskHelper.GetBaseException(exception);
                            Log.Warning("Cannot delete upload {0}: {1}: {2}", uploadId,
                                exceptionToLog.GetType().Name, exceptionToLog.Message);

                            // A failed deletion is always logged as a warning, but it is kept for
                            // rethrowing only when throwOnErrors is set; otherwise the loop just
                            // goes on to the next upload.
                            if (throwOnErrors)
                                errors.Add(exception);
                        }
                    }
                },
                    operationContext => operationContext.CanUpload, CancellationToken.None);

                // All collected failures are thrown together once every upload has been tried.
                if (errors.Any())
                    throw new AggregateException(errors);
            }
        }
        #endregion

        #region Spooler-specific handling
        /// <summary>
        /// Builds the stored form of the queue: driver bindings are taken from the driver manager
        /// first, outside the lock, and then the queue's own fields are copied under the read lock.
        /// </summary>
        protected override QueuePO GetPersistentState()
        {
            var driverStates = GetAsyncDriverManagerState(DriverStateDetails.Properties);

            // The first driver flagged as a function driver becomes the queue's main driver, and
            // its properties become the queue's properties.
            var functionDriverState = driverStates.DriverStates.FirstOrDefault(s => s.Driver.IsFunction);
            // Every other driver except extensions is stored as a filter binding with its own
            // properties; an empty result is stored as null rather than an empty array.
            var filterDrivers = driverStates.DriverStates
                .Where(s => !s.Driver.IsFunction)
                .Where(s => s.Driver.ClassId != KnownDriverClass.Extension )
                .Select(s => new QueuePO.DriverBindingPO
                {
                    DriverId = s.Driver.Id,
                    Properties = s.Properties?.ToArray(),
                })
                .ToArray();

            // The read lock keeps the copied fields consistent with one another while a
            // transaction may be changing them.
            _thisLock.EnterReadLock();
            try
            {
                return new QueuePO
                {
                    Id = Id,
                    DeviceId = _device.Id,
                    DriverId = functionDriverState.Driver?.Id ?? Guid.Empty,
                    FilterDrivers = filterDrivers.Any() ? filterDrivers : null,
                    Properties = functionDriverState.Properties?.ToArray(),
                    Name = _name,
                    Location = _location,
                    Comment = _comment,
                    Host = _host,
                    Port = _port,
                    Paused = _paused,
                    NonBrowsable = _nonBrowsable,
                    SecurityDescriptor = _securityDescriptor.SddlForm,
                    SecurityDescriptorRevision = _securityDescriptor.Revision,
                };
            }
            finally
            {
                _thisLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Monitor state changes only publish a queue update; nothing is persisted.
        /// </summary>
        private void HandleMonitorStateChanged()
        {
            NotifyObjectUpdated(null);
        }

        /// <summary>
        /// Driver state changes persist the queue, because GetPersistentState reads its driver
        /// bindings from the driver manager.
        /// </summary>
        private void HandleDriverStateChanged()
        {
            CommitChanges();
        }

        /// <summary>
        /// Job statuses are updated before clients are told about the new device state.
        /// </summary>
        private void HandleDeviceStateChanged(DeviceState deviceState)
        {
            UpdateLoadedJob(deviceState);
            Notifier.NotifyDeviceStateChanged(this, deviceState.DeviceStateDto);
        }

        /// <summary>
        /// Derives job print statuses from device reports, and does so only when the driver cannot
        /// control printing itself. Each uploaded job is either the job loaded on the device, whose
        /// status follows the device status, or a job marked Printing that is no longer loaded,
        /// which is marked failed unless the report carries no loaded job at all.
        /// </summary>
        private void UpdateLoadedJob(DeviceState deviceState)
        {
            // When reading the capabilities throws DriverNotAssignedException, no job is updated
            // for this report.
            bool canControlPrint;
            try
            {
                canControlPrint = CanControlPrint;
            }
            catch (DriverNotAssignedException)
            {
                return;
            }

            // Drivers that can control printing handle the job status elsewhere, so device reports
            // are not used for it here.
            if (canControlPrint)
                return;

            // Only jobs already uploaded to the device can be the loaded job or a job in progress.
            var jobs = GetJobs(j => j.Status.HasFlag(JobStatus.Uploaded));
            foreach (var job in jobs)
            {
                bool changeStatus = false;
                bool errorDetected = true;
                // A job counts as loaded only when the report names a loaded job whose id equals
                // this job's id.
                var isJobLoaded = deviceState.LoadedJob != null && deviceState.LoadedJob.Id == job.Id;

                if (isJobLoaded)
                {
                    // The device status is accepted only when the job's print task is in a
                    // compatible state; otherwise errorDetected stays true and the report is
                    // logged as ignored.
                    var printTaskStatus = job.GetTaskStatus(JobTaskType.PrintJob);
                    switch (deviceState.DeviceStateDto.Status)
                    {
                        // Printing or Paused is accepted while the print task is pending or
                        // running; the report is stored and Printing is added without removing
                        // anything.
                        case DeviceStatus.Printing:
                        case DeviceStatus.Paused:
                            if (printTaskStatus == JobTaskStatus.Pending || printTaskStatus == JobTaskStatus.Running)
                            {
                                errorDetected = false;

                                job.UpdateTask(JobTaskType.PrintJob, task => task.Report = deviceState.PrintOperationReport.ToString());
                                _printDetails.GetDeviceStateRecorder(job).AddDeviceState(deviceState);
                                changeStatus = job.ModifyStatus(add: JobStatus.Printing, remove: JobStatus.None);
                            }
                            break;
                        // Completed also accepts an already succeeded task, so a repeated
                        // Completed report is recorded again rather than ignored; Printing is
                        // replaced by Printed.
                        case DeviceStatus.Completed:
                            if (printTaskStatus == JobTaskStatus.Pending || printTaskStatus == JobTaskStatus.Running || printTaskStatus == JobTaskStatus.Succeeded)
                            {
                                errorDetected = false;

                                job.UpdateTask(JobTaskType.PrintJob, task => task.Report = deviceState.PrintOperationReport.ToString());
                                _printDetails.GetDeviceStateRecorder(job).AddDeviceState(deviceState);
                                changeStatus = job.ModifyStatus(add: JobStatus.Printed, remove: JobStatus.Printing);
                            }
                            break;
                        // The abort reason comes from the device description, then the report
                        // description, then the resource text; Printing is replaced by Failed.
                        case DeviceStatus.Aborted:
                            if (printTaskStatus == JobTaskStatus.Pending || printTaskStatus == JobTaskStatus.Running || printTaskStatus == JobTaskStatus.Aborted)
                            {
                                errorDetected = false;

                                // Example: an empty device description with report description
                                // "nozzle jam" gives the reason "nozzle jam".
                                var reason = deviceState.DeviceStateDto.Description;
                                if (string.IsNullOrEmpty(reason))
                                    reason = deviceState.PrintOperationReport.Description;
                                if (string.IsNullOrEmpty(reason))
                                    reason = Common.JobPrintTaskAborted;

                                job.UpdateTask(JobTaskType.PrintJob, task =>
                                {
                                    task.Report = deviceState.PrintOperationReport.ToString();
                                    task.MarkAsAborted(reason);
                                });
                                _printDetails.GetDeviceStateRecorder(job).AddDeviceState(deviceState);
                                changeStatus = job.ModifyStatus(add: JobStatus.Failed, remove: JobStatus.Printing);
                                if (changeStatus)
                                    Log.Warning("Aborted printing {0}.", job);
                            }
                            break;
                        // Handled like Aborted except that the task is marked failed and the
                        // change is logged as an error.
                        case DeviceStatus.Failed:
                            if (printTaskStatus == JobTaskStatus.Pending || printTaskStatus == JobTaskStatus.Running || printTaskStatus == JobTaskStatus.Failed)
                            {
                                errorDetected = false;

                                var reason = deviceState.DeviceStateDto.Description;
                                if (string.IsNullOrEmpty(reason))
                                    reason = deviceState.PrintOperationReport.Description;
                                if (string.IsNullOrEmpty(reason))
                                    reason = Common.JobPrintTaskFailed;

                                job.UpdateTask(JobTaskType.PrintJob, task =>
                                {
                                    task.Report = deviceState.PrintOperationReport.ToString();
                                    task.MarkAsFailed(reason);
                                });
                                _printDetails.GetDeviceStateRecorder(job).AddDeviceState(deviceState);
                                changeStatus = job.ModifyStatus(add: JobStatus.Failed, remove: JobStatus.Printing);
                                if (changeStatus)
                                    Log.Error("Failed printing {0}.", job);
                            }
                            break;
                        // Any other device status for the loaded job is only recorded; the task
                        // and job status stay unchanged.
                        default:
                            errorDetected = false;
                            _printDetails.GetDeviceStateRecorder(job).AddDeviceState(deviceState);
                            break;
                    }
                }
                else if (job.Status.HasFlag(JobStatus.Printing))
                {
                    // For these idle or error statuses, a report with no loaded job cannot confirm
                    // the outcome, so it is flagged and ignored. A report naming some other job
                    // means this job is no longer on the device.
                    if (deviceState.DeviceStateDto.Status == DeviceStatus.Unknown
                        || deviceState.DeviceStateDto.Status == DeviceStatus.Ready
                        || deviceState.DeviceStateDto.Status == DeviceStatus.Failed
                        || deviceState.DeviceStateDto.Status == DeviceStatus.Offline
                        || deviceState.DeviceStateDto.Status == DeviceStatus.Error
                       )
                    {
                        // Example: status Ready with another job loaded gives false here, so this
                        // job is marked failed; status Ready with no loaded job gives true, so
                        // only an "Ignored" warning is logged.
                        errorDetected = deviceState.LoadedJob == null;
                    }
                    else
                    {
                        errorDetected = false;
                    }

                    // Any status outside that list (for example Printing with a different loaded
                    // job) also reaches this point and marks the job failed with the
                    // missed-print-event reason.
                    if (!errorDetected)
                    {
                        job.UpdateTask(JobTaskType.PrintJob,
                            task => task.MarkAsFailed(Print3dService.Resources.Common.MissedJobPrintedEvent));

                        changeStatus = job.ModifyStatus(add: JobStatus.Failed, remove: JobStatus.Printing);

                        if (changeStatus)
                            Log.Error("Failed printing {0}.", job);
                    }
                }
                else
                    errorDetected = false;


                // errorDetected is still true only when the report did not fit the job's current
                // task state.
                if (errorDetected)
                    Log.Warning("Ignored {0} for {1}.", deviceState.DeviceStateDto.Status, job);

                if (changeStatus)
                    Log.Info("Status of {0} changed to {1}.", job, job.Status);
            }
        }


        #region Actions on the whole queue
        /// <summary>
        /// The log is tied to this queue's storage entity.
        /// </summary>
        private void StartLog()
        {
            _log = Configuration.CreateQueueLog(StorageEntity);
        }

        /// <summary>
        /// Calling this twice is harmless, because the field is cleared after closing.
        /// </summary>
        private void StopLog()
        {
            if (_log != null)
            {
                _log.Close();
                _log = null;
            }
        }

        /// <summary>
        /// The scheduler receives this queue as its context and runs asynchronously; the call
        /// returns without waiting for it.
        /// </summary>
        private void StartScheduler()
        {
            _scheduler = new JobScheduler(this);
            _scheduler.RunAsync();
        }

        /// <summary>
        /// Transient jobs are marked for deletion while the scheduler still exists, and only then
        /// is the scheduler disposed.
        /// </summary>
        private void StopScheduler()
        {
            if (_scheduler != null)
            {
                DeleteTransientJobs();
                _scheduler.Dispose();
                _scheduler = null;
            }
        }

        public JobScheduler Scheduler
        {
            get { return _scheduler; }
        }

        /// <summary>
        /// Connection status changes are published as queue updates, so clients see when the queue
        /// goes online or offline.
        /// </summary>
        private void StartSynchronizer()
        {
            _synchronizer = new QueueClientSynchronizer(this, OwnerContext.GetServiceInformation());
            _synchronizer.ConnectionStatusChanged += () => NotifyObjectUpdated(null);
            _synchronizer.Start(OwnerContext.ServerConnectionManager);
        }

        /// <summary>
        /// Uses the same server connection manager that Start passed in; does nothing when no
        /// synchronizer is running.
        /// </summary>
        private void StopSynchronizer()
        {
            if (_synchronizer != null)
            {
                _synchronizer.Stop(OwnerContext.ServerConnectionManager);
                _synchronizer = null;
            }
        }

        /// <summary>
        /// Every remote request in this class goes through this property, so calling one on a local
        /// or stopped queue throws InvalidOperationException.
        /// </summary>
        public QueueClientSynchronizer Synchronizer
        {
            get
            {
                if (_synchronizer == null)
                    throw new InvalidOperationException("Not connected to any remote queue.");

                return _synchronizer;
            }
        }

        public IEnumerable<ProcessorInformationDto> GetLocalProcessors()
        {
            return _driverManager.GetProcessors(CancellationToken.None);
        }

        /// <summary>
        /// Asks the remote service for the processors of its local driver for this queue id; the
        /// result stays null if the request sets nothing.
        /// </summary>
        public IEnumerable<ProcessorInformationDto> GetRemoteProcessors()
        {
            IEnumerable<ProcessorInformationDto> processors = null;
            DoRemoteServiceRequest(service => processors = service.GetProcessors(Id, RequestTarget.LocalDriver));
            return processors;
        }

        /// <summary>
        /// Returns the current per-queue log, which is null outside Start and Stop.
        /// </summary>
        private LogBase Log
        {
            get { return _log; }
        }

        Configuration IObjectContext.Configuration
        {
            get { return Configuration; }
        }

        LogBase IObjectContext.Log
        {
            get { return Log; }
        }

        IServerNotifier IObjectContext.Notifier
        {
            get { return Notifier; }
        }

        IFileServer IObjectContext.FileServer
        {
            get { return this.FileServer; }
        }

        IPerformanceMonitor IObjectContext.Performance
        {
            get { return Configuration.Peformance; }
        }

        Zendeno.Telemetry.ITelemetryService IObjectContext.Telemetry
        {
            get { return Configuration.Telemetry; }
        }

        /// <summary>
        /// The owner context supplied at construction is expected to be a server context; any other
        /// type makes this cast throw.
        /// </summary>
        private IServerContext OwnerContext
        {
            get { return (IServerContext)base.OwnerContext; }
        }
        #endregion

        #region Job handling
        /// <summary>
        /// Registers a job that already exists on the remote side: it creates the storage entry,
        /// stores the job, adds it to the dictionary, and then logs it and notifies clients.
        /// </summary>
        public void AddRemoteJob(Job job)
        {
            // The storage entry is created before anything else, so the catch below can remove it
            // on any failure.
            job.StorageEntity = Configuration.Storage.AddJob(StorageEntity, job.Id);
            try
            {
                job.CommitChanges(null, CommitOptions.Store);
                // A second job with the same id is refused, and the storage entry just created for
                // it is removed by the catch.
                if (!_jobs.TryAdd(job.Id, job))
                    throw new LogicErrorException("This job already in the queue.");
            }
            catch
            {
                // Any failure removes the job from storage before rethrowing, so no stored job is
                // left that the dictionary does not hold.
                ConfigurationHelper.DeleteSafely(this, job);
                throw;
            }

            Log.Info("Added {0} by {1}: {2}", job, job.GetSubmitterForIdentification().GetDisplayName(), job.Flags);
            Notifier.NotifyJobAdded(job);
        }

        /// <summary>
        /// Registers a newly submitted job by copying its input files into the job's write batch,
        /// committing them, storing the job and adding it to the dictionary; on failure its storage
        /// entity is deleted and the exception rethrown.
        /// </summary>
        public void AddNewJob(Job job, IEnumerable<JobFileDto> inputFiles, CancellationToken cancel)
        {
            job.StorageEntity = Configuration.Storage.AddJob(StorageEntity, job.Id);
            try
            {
                if (inputFiles.Any())
                {
                    var fileBatch = job.GetInputFileBatch(FileBatchAccess.Write);
                    // Files that bring their own relative path are added one by one under that
                    // path.
                    foreach (var inputFile in inputFiles.Where(i => i.RelativePath != null))
                        fileBatch.AddNewFile(inputFile.RelativePath, inputFile.AbsolutePath, cancel);

                    // Files without a relative path are added together, with the relative paths
                    // derived by stripping the prefix their absolute paths share.
                    string[] absolutePaths = inputFiles.Where(i => i.RelativePath == null).Select(i => i.AbsolutePath).ToArray();
                    if (absolutePaths.Any())
                    {
                        // The strip call rewrites the array passed by ref, so a clone is passed to
                        // keep the absolute paths unchanged for AddNewFiles.
                        var relativePaths = (string[])absolutePaths.Clone();
                        Zendeno.Utilities.StripCommonPath(ref relativePaths);
                        fileBatch.AddNewFiles(relativePaths, absolutePaths, cancel);
                    }
                    fileBatch.Commit(cancel);
                }

                // The file batch is committed before the job itself is stored and made visible in
                // the dictionary.
                job.CommitChanges(null, CommitOptions.Store);
                if (!_jobs.TryAdd(job.Id, job))
                    throw new LogicErrorException("This job already in the queue.");
            }
            catch
            {
                Configuration.Storage.Delete(job.StorageEntity);
                throw;
            }

            Log.Info("Added {0}: {1}", job, job.Flags);
            Notifier.NotifyJobAdded(job);
        }

        /// <summary>
        /// Used on restore; it replaces any jobs already held instead of merging with them.
        /// </summary>
        public void SetRestoredJobs(IEnumerable<Job> jobs)
        {
            _jobs = jobs.ToConcurrentDictionary(j => j.Id);
        }

        /// <summary>
        /// Sets the paused flag inside a transaction and logs to both the queue log and the owner
        /// log; it does nothing if the queue is already paused.
        /// </summary>
        public void Pause()
        {
            if (!_paused)
            {
                using (var transaction = StartTransaction())
                {
                    // The flag is tested again once the transaction is open, and only a call that
                    // still sees it clear sets it, commits and logs.
                    if (!_paused)
                    {
                        _paused = true;
                        transaction.Commit();
                        Log.Info("Paused");
                        OwnerContext.Log.Info("Paused queue \"{0}\"", _name);
                    }
                }
            }
        }

        public void Resume()
        {
            if (_paused)
            {
                using (var transaction = StartTransaction())
                {
                    if (_paused)
                    {
                        _paused = false;
                        transaction.Commit();
                        Log.Info("Resumed");
                        OwnerContext.Log.Info("Resumed queue \"{0}\"", _name);
                    }
                }
            }
        }

        /// <summary>
        /// These job actions reject jobs owned by another queue and log only when the job reports
        /// that its state changed.
        /// </summary>
        public void PauseJobAsync(Job job)
        {
            if (job.Queue != this)
                throw new ArgumentException("Unknown job.");

            if (job.Pause())
                Log.Info("Pausing {0}...", job);
        }

        public void ResumeJobAsync(Job job, WindowsIdentity userIdentity)
        {
            if (job.Queue != this)
                throw new ArgumentException("Unknown job.");

            if (job.Resume(userIdentity))
                Log.Info("Resumed {0} by {1}.", job, job.GetSubmitterForIdentification().GetDisplayName());
        }

        public void AbortJobAsync(Job job)
        {
            if (job.Queue != this)
                throw new ArgumentException("Unknown job.");

            if (job.MarkForAbortion())
                Log.Info("Aborting {0}...", job);
        }

        /// <summary>
        /// A forced deletion is logged as done, while a normal one is logged as in progress.
        /// </summary>
        public void DeleteJobAsync(Job job, bool force = false)
        {
            if (job.Queue != this)
                throw new ArgumentException("Unknown job.");

            if (job.MarkForDeletion(force))
            {
                if (force)
                    Log.Info("Forced deletion of {0}", job);
                else
                    Log.Info("Deleting {0}...", job);
            }
        }

        /// <summary>
        /// Lazy view over the live dictionary: the filter runs only when the result is enumerated,
        /// so it reflects jobs added or removed up to that point.
        /// </summary>
        public IEnumerable<Job> GetJobs(Func<Job, bool> filter)
        {
            return _jobs.Values.Where(j => filter(j));
        }

        /// <summary>
        /// Only extensions that report themselves enabled for this queue are returned.
        /// </summary>
        IEnumerable<Driver> IQueueContext.GetExtensions()
        {
            return OwnerContext.GetExtensions().Where(e => e.IsEnabledFor(this));
        }
        #endregion

        #region Queue properties
        /// <summary>
        /// Builds the client view of the queue: its own fields under the read lock, the connection
        /// details, any remote state from the synchronizer, then driver-manager state. The first
        /// error found sets the error status and its message.
        /// </summary>
        public QueueDto ToDto()
        {
            var dto = new QueueDto();

            // Only the name, location, comment and paused flag are read under the lock.
            _thisLock.EnterReadLock();
            try
            {
                dto.Name = _name;
                dto.Location = _location;
                dto.Comment = _comment;
                if (_paused)
                    dto.Status |= QueueStatus.Paused;
            }
            finally
            {
                _thisLock.ExitReadLock();
            }

            // A remote queue reports its stored host and port; a local queue reports the service's
            // own port and no host.
            if (IsRemote)
            {
                dto.Host = _host;
                dto.Port = _port;
            }
            else
            {
                dto.Port = Configuration.ServicePort;
            }

            dto.DeviceId = _device.Id;

            if (IsRemote)
            {
                // The field is copied to a local first, so a concurrent StopSynchronizer clearing
                // it cannot cause a null dereference between the check and the call.
                var synchronizer = _synchronizer;
                if (synchronizer != null)
                    synchronizer.QueryRemoteState(ref dto);
            }

            // Device state and properties are requested together in a single snapshot.
            DriverManagerStateSnapshot driverManagerState = GetAsyncDriverManagerState(DriverStateDetails.DeviceState | DriverStateDetails.Properties);

            // A driver-manager error is applied only when the remote state has not already set
            // Error, so the remote message is kept.
            if (driverManagerState.ErrorMessage != null && !dto.Status.HasFlag(QueueStatus.Error))
            {
                dto.Status |= QueueStatus.Error;
                dto.ErrorMessage = driverManagerState.ErrorMessage;
            }

            // Without any driver states, no driver id, properties or device state are filled in.
            if (driverManagerState.DriverStates.Any())
            {
                var functionDriver = driverManagerState.DriverStates.Select(s => s.Driver).FirstOrDefault(d => d.IsFunction);
                if (functionDriver != null)
                    dto.DriverId = functionDriver.Id;

                // Properties from every driver that has them are merged into one set; the set is
                // written only when it is non-empty.
                var allProperties = driverManagerState.DriverStates
                    .Select(s => s.Properties)
                    .Where(p => p != null);

                var combinedProperties = PropertyConverters.Combine(allProperties);

                if (combinedProperties != null && combinedProperties.Any())
                    dto.Properties = PropertyConverters.ToDto(combinedProperties).ToArray();

                if (driverManagerState.DeviceState.HasValue)
                    dto.DeviceState = driverManagerState.DeviceState.Value.DeviceStateDto;

                // When no error has been set yet, the first driver with a driver or monitor error
                // supplies the message, with the driver error taking precedence within one driver.
                if (!dto.Status.HasFlag(QueueStatus.Error))
                {
                    foreach (var driverState in driverManagerState.DriverStates)
                    {
                        var driverError = driverState.DriverError ?? driverState.MonitorError;
                        if (driverError != null)
                        {
                            dto.Status |= QueueStatus.Error;
                            dto.ErrorMessage = TaskHelper.GetBaseException(driverError).Message;
                            break;
                        }
                    }
                }
            }

            return dto;
        }

        /// <summary>
        /// Location and comment are always overwritten and may be null; a rename is logged only
        /// when the name actually differs.
        /// </summary>
        public void UpdateProperties(string name, string location, string comment)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            using (var transaction = StartTransaction())
            {
                if (_name != name)
                {
                    var oldName = _name;
                    _name = name;
                    Log.Info("Renamed to \"{0}\"", _name);
                    OwnerContext.Log.Info("Renamed queue \"{0}\" to \"{1}\"", oldName, _name);
                }
                _location = location;
                _comment = comment;
                transaction.Commit();
            }
        }

        /// <summary>
        /// Runs the driver update in check-only mode and returns whether applying the details would
        /// change anything.
        /// </summary>
        public bool ShouldUpdateDrivers(DriverManager.CreationInformation driverDetails)
        {
            return _driverManager.UpdateDrivers(driverDetails, checkOnly: true);
        }

        /// <summary>
        /// Applies the driver update; ShouldUpdateDrivers runs the same call as a check only.
        /// </summary>
        public void UpdateDrivers(DriverManager.CreationInformation driverDetails)
        {
            _driverManager.UpdateDrivers(driverDetails, checkOnly: false);
        }

        public string Name
        {
            get { return _name; }
        }
        #endregion

        #region Driver-specific functionality
        /// <summary>
        /// Sends the request to the first driver that can process requests, and returns null if the
        /// operation sets no reply.
        /// </summary>
        public string ProcessLocalRequest(string request)
        {
            string reply = null;
            ExecuteDriverOperation(operationContext => 
                reply = operationContext.DriverContext.ProcessRequest(operationContext.CancellationToken, request),
                operationContext => operationContext.CanProcessRequest(), CancellationToken.None);
            return reply;
        }

        /// <summary>
        /// Forwards the request to the remote service's local driver for this queue, limited by the
        /// configured request timeout.
        /// </summary>
        public string ProcessRemoteRequest(string request)
        {
            string reply = null;
            DoRemoteServiceRequest(service =>
                reply = service.ProcessRequest(request, Id, RequestTarget.LocalDriver),
                Configuration.DriverProcessRequestTimeout);
            return reply;
        }
        #endregion

        #region Device-specific functionality
       
        public Device Device
        {
            get { return _device; }
        }
        #endregion


        /// <summary>
        /// Returns null for an unknown id; GetJob throws ObjectNotFoundException instead.
        /// </summary>
        public Job TryGetJob(Guid id)
        {
            Job result = null;
            _jobs.TryGetValue(id, out result);
            return result;
        }

        public Job GetJob(Guid id)
        {
            var job = TryGetJob(id);
            if (job == null)
                throw new ObjectNotFoundException(id, typeof(Job));

            return job;
        }

        /// <summary>
        /// Returns a snapshot array, unlike GetJobs(filter), which stays lazy over the live
        /// dictionary.
        /// </summary>
        public IEnumerable<Job> GetJobs()
        {
            return _jobs.Select(j => j.Value).ToArray();
        }

        public bool IsPaused
        {
            get { return _paused; }
        }

        public bool IsBrowsable
        {
            get { return !_nonBrowsable; }
        }

        /// <summary>
        /// For each job: remove it from the dictionary, update its status, drop its print details,
        /// delete it from storage, log and notify. An unknown job or a refused status change
        /// throws, and jobs handled earlier in the array stay deleted.
        /// </summary>
        public void FinalizeDeletion(Job[] jobs)
        {
            foreach (var job in jobs)
            {
                Job removedJob;
                if (!_jobs.TryRemove(job.Id, out removedJob))
                    throw new LogicErrorException(string.Format("Cannot delete unknown {0}.", job));

                if (!job.ModifyStatus(JobStatus.None, JobStatus.DeletedAndSynchronized))
                    throw new LogicErrorException(string.Format("Cannot delete {0}.", job));

                _printDetails.HandleJobDeletion(job);
                ConfigurationHelper.DeleteSafely(this, job);
                Log.Info("Deleted {0}.", job);
                Notifier.NotifyJobRemoved(job);
            }
        }

        public string Host
        {
            get { return _host; }
        }

        public int Port
        {
            get { return _port; }
        }

        /// <summary>
        /// A queue is remote exactly when a non-empty host was given at creation or restore.
        /// </summary>
        public bool IsRemote
        {
            get { return !string.IsNullOrEmpty(_host); }
        }

        /// <summary>
        /// A queue with no running synchronizer, including any local queue, is reported as offline.
        /// </summary>
        public bool IsOnline
        {
            get { return _synchronizer == null ? false : _synchronizer.IsOnline; }
        }

        /// <summary>
        /// These overloads all route through the Synchronizer property, so they need a started
        /// remote queue.
        /// </summary>
        public void DoRemoteServiceRequest(Action<IServiceContract> action)
        {
            Synchronizer.Connection.DoRequest(action);
        }

        public void DoRemoteServiceRequest(Action<IServiceContract> action, TimeSpan timeout)
        {
            Synchronizer.Connection.DoRequest(action, timeout);
        }

        public void DoRemoteServiceRequest(Action<IServiceContract> action, TimeSpan timeout, IServiceCallbackContract callback)
        {
            Synchronizer.Connection.DoRequest(action, timeout, callback);
        }

        /// <summary>
        /// Runs the blocking request through the configuration's async helper and returns the
        /// resulting task.
        /// </summary>
        public Task DoRemoteServiceRequestAsync(Action<IServiceContract> action)
        {
            return ConfigurationHelper.ExecuteAsync(Configuration, () => DoRemoteServiceRequest(action));
        }

        public void DoRemoteFileTransferRequest(Action<IFileTransferContract> action)
        {
            Synchronizer.Connection.DoFileTransfer(action);
        }

        /// <summary>
        /// Example: a remote queue named Lab gives "remote queue \"Lab\"".
        /// </summary>
        public override string ToString()
        {
            string queueType = IsRemote ? "remote queue" : "queue";
            return string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\"", queueType, Name);
        }

#region IQueueContext Members

        Guid IQueueContext.QueueId
        {
            get { return Id; }
        }

#endregion

#region Driver updates

        /// <summary>
        /// Compares driver ids only, so a driver object with the same id counts as in use.
        /// </summary>
        public bool IsUsingDriver(Driver driver)
        {
            if (driver == null)
                throw new ArgumentNullException("driver");

            var driverManagerState = GetAsyncDriverManagerState(DriverStateDetails.None);

            return driverManagerState.DriverStates.Any(s => s.Driver.Id == driver.Id);
        }

        /// <summary>
        /// Converts the boolean filter into the driver manager's filter result: true becomes Stop
        /// and false becomes Skip.
        /// </summary>
        public void ExecuteDriverOperation(Action<IDriverOperationContext> operation, Func<IDriverOperationContext, bool> driverFilter, CancellationToken cancellationToken)
        {
            _driverManager.ExecuteOperation(operation, context => driverFilter(context) ? DriverFilterResult.Stop : DriverFilterResult.Skip, cancellationToken );
        }
        #endregion


        #region Access control
        /// <summary>
        /// Builds a new security object from the current descriptor under the read lock.
        /// </summary>
        public QueueSecurity GetAccessControl()
        {
            _thisLock.EnterReadLock();
            try
            {
                return new QueueSecurity(_securityDescriptor);
            }
            finally
            {
                _thisLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Commits only when the descriptor actually changed; with the Recursively option, each
        /// current job first inherits the queue's changes through the same options.
        /// </summary>
        public void SetAccessControl(QueueSecurity queueSecurity, UpdateObjectSecurityOptions options)
        {
            using(var transaction = StartTransaction())
            {
                // The descriptor field is passed by ref, so the update writes it in place inside
                // the open transaction.
                bool changed = queueSecurity.UpdateSecurityDescriptor(ref _securityDescriptor);
                if (changed)
                {
                    if (options.HasFlag(UpdateObjectSecurityOptions.Recursively))
                    {
                        foreach (var job in _jobs.Values)
                        {
                            var jobSecurity = job.GetAccessControl();
                            jobSecurity.PropagateParentChanges(queueSecurity, options);
                            job.SetAccessControl(jobSecurity, options);
                        }
                    }

                    transaction.Commit();
                }
            }
        }

        #endregion

        /// <summary>
        /// Ignores the transaction context and always sends a queue-updated notification.
        /// </summary>
        protected override void NotifyObjectUpdated(object transactionContext)
        {
            Notifier.NotifyQueueUpdated(this);
        }

        /// <summary>
        /// Called from StopScheduler; each transient job is only marked for deletion here, and its
        /// removal finishes later through FinalizeDeletion.
        /// </summary>
        private void DeleteTransientJobs()
        {
            var transientJobs = _jobs.Values.Where(j => j.IsTransient);
            foreach (var job in transientJobs)
                DeleteJobAsync(job);
        }

        /// <summary>
        /// False when the driver manager reports no capabilities, as well as when it reports that
        /// printing is not supported.
        /// </summary>
        public bool CanControlPrint
        {
            get
            {
                var driverManagerState = GetAsyncDriverManagerState(DriverStateDetails.Capabilities);

                return driverManagerState.Capabilities?.CanPrint == true;
            }
        }

        /// <summary>
        /// Unlike CanControlPrint, missing capabilities raise DriverNotAssignedException here
        /// instead of returning false.
        /// </summary>
        public DriverCapabilities GetLocalCapabilities()
        {
            var driverManagerState = GetAsyncDriverManagerState(DriverStateDetails.Capabilities);

            if (!driverManagerState.Capabilities.HasValue)
                throw new DriverNotAssignedException();

            return driverManagerState.Capabilities.Value;
        }

        /// <summary>
        /// Reads the capabilities of the remote queue's driver, querying them directly when the
        /// remote service supports driver queries and otherwise taking them from the remote
        /// driver's entry for this device model.
        /// </summary>
        public DriverCapabilities GetRemoteCapabilities()
        {
            var remoteDriverId = Guid.Empty;
            DriverCapabilitiesDto dto = null;

            DoRemoteServiceRequest(service =>
            {
                var queueDto = service.GetQueue(Id);
                remoteDriverId = queueDto.DriverId;

                // A remote queue without a driver has no capabilities, so the request fails before
                // any driver query is made.
                if (remoteDriverId == Guid.Empty)
                    throw new DriverNotAssignedException("No remote driver.");

                if (_synchronizer.GetRemoteServiceInformation().HasQueryDrivers)
                {
                    var parameters = new QueryDriverParameters
                    {
                        IncludeDriverCapabilities = true,
                        QueueId = Id,
                    };
                    // The Begin and End calls run back to back, so this waits for the result; the
                    // result is cast to QueryDriverResult.
                    var operationResult = service.EndControlServer(
                        service.BeginControlServer(parameters,null,null)
                    );
                    var result = (QueryDriverResult)operationResult;

                    dto = result.DriverCapabilities;
                }
                else
                {
                    var driverDto = service.GetDriver(remoteDriverId);
                    // Single requires exactly one supported printer with this device's model id
                    // and throws on none or several.
                    var printerDto = driverDto.SupportedPrinters.Single(p => p.ModelId == _device.ModelId);
                    dto = printerDto.DriverCapabilities;
                }
            }
            );

            // The capabilities are tagged with the remote driver's id.
            return DriverCapabilitiesConverters.FromDto(dto, remoteDriverId);
        }

        /// <summary>
        /// Every driver-dependent read in this class goes through this snapshot, with the flags
        /// choosing which details are filled in.
        /// </summary>
        public DriverManagerStateSnapshot GetAsyncDriverManagerState(DriverStateDetails details)
        {
            return _driverManager.GetAsyncState(details);
        }
        #endregion
   }
}
