/*
 * Models one print job held in a queue: its flags, a status bit set, an ordered task list, links
 * to file batches, a security descriptor, and a journal of changes not yet confirmed by the other
 * side of a synchronization. The job is built in one of three ways: from a client's add request,
 * from a sync DTO as a replica of a remote job, or from persisted state. Workers pair a StartX
 * call with a FinishX call. StartX sets an active status through ModifyStatus and returns a
 * context holding file batches. FinishX records the result in a transaction and switches to the
 * matching completed status. CreateSynchronizationSnapshot freezes the journal,
 * SynchronizationSnapshot.ConfirmSynchronized discards the frozen changes, and Synchronize merges
 * incoming server state. Mutable state is read and written under _thisLock or inside a
 * transaction.
 */
using Nordeno.CodeMaintenance;
using Nordeno.IO;
using Nordeno.Threading;
using Zendeno;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using System.Runtime.InteropServices;
using Print3d.Reporting;
using Nordeno.Globalization;
using Print3dService.Resources;

namespace Print3dService
{
  /// <summary>
  /// A persistent, securable job whose status is a flag set: active, completed, Paused, Failed,
  /// Aborted and deletion bits can all be set at the same time, and ModifyStatus decides which
  /// combinations are legal.
  /// </summary>
  internal sealed class Job : PersistentObjectBase<JobPO>, ISecurableObject<JobSecurity, JobRights>
  {
    /// <summary>
    /// Built on first use and shared by all jobs. FinishProcess assigns it to the Upload task when
    /// processing already produced an upload id, so that task shows as skipped with full progress.
    /// </summary>
    private static readonly Lazy<string> _skippedOperationReport = new Lazy<string>(() => new OperationReport(Common.JobTaskSkipped) { Progress = 1 }.ToString());

    // Statuses of a task that is being executed right now.
    private const JobStatus ActiveStatuses = JobStatus.Transferring | JobStatus.Postprocessing | JobStatus.Uploading | JobStatus.Printing;

    // Statuses of a task that has completed.
    private const JobStatus CompletedStatuses = JobStatus.Transferred | JobStatus.Processed | JobStatus.Uploaded | JobStatus.Printed | JobStatus.Finished;

    /// <summary>
    /// Win32 error codes. CreateOutputDirectory converts them to HRESULTs so its retry filter can
    /// recognise them on an IOException.
    /// </summary>
    private const int ErrorNetNameDeleted = 64;
    private const int ErrorInvalidParameter = 87;

    /// <summary>
    /// Owning queue; it supplies the log, local processors, print control ability and remote-ness
    /// used by Locality.
    /// </summary>
    private readonly Queue _queue;
    /// <summary>
    /// Fixed at construction. The local constructor builds it from client booleans, and the replica
    /// constructor always adds JobFlag.Remote.
    /// </summary>
    private readonly JobFlag _flags;
    private readonly string _submitterName;
    private readonly string _submitMachineName;
    private readonly Guid _submitMachineId;
    /// <summary>
    /// Ordered processor chain. StartProcess reads the input format of the first id and the output
    /// format of the last id.
    /// </summary>
    private readonly Guid[] _processorIds;
    private JobStatus _status;
    private string _name;
    /// <summary>
    /// Order matters: ModifyStatus treats the last task in the list as the one whose completion
    /// finishes the job.
    /// </summary>
    private readonly List<JobTask> _tasks;
    private string _errorMessage;
    /// <summary>
    /// Collects JobSyncChange kinds changed locally and not yet confirmed. A nonzero Changes value
    /// blocks CanBeDeleted and MarkAsAborted for non-local jobs unless deletion is forced.
    /// </summary>
    private JobJournal _journal;
    /// <summary>
    /// Only ever switched to true, by MarkForDeletion(force: true). After that it makes later
    /// non-forced deletions behave as forced and skips the synchronization waits.
    /// </summary>
    private bool _forceDeletion;

    /// <summary>
    /// Batch holding the files submitted with the job. It is Guid.Empty when the client sent none,
    /// and TryGetInputFileBatch falls back to it only while _fileBatchId is empty.
    /// </summary>
    private readonly Guid _inputFileBatchId;
    private readonly string _outputDirectory;
    /// <summary>
    /// Only the client-request constructor sets this; replicas and jobs loaded from storage keep
    /// false.
    /// </summary>
    private readonly bool _transient;

    // Guarded by _thisLock.
    private Guid _fileBatchId;

    // Lazily initialized, guarded by _thisLock. This may require access to the user database,
    // which isn't known in advance. Hence the lazy initialization.
    private WindowsIdentity _submitter;

    // Guarded by _thisLock.
    private SecurityDescriptor _securityDescriptor;

    /// <summary>
    /// Common base constructor. Every other constructor chains here, so each job gets its id and
    /// its queue reference the same way.
    /// </summary>
    private Job(Queue queue, Guid id)
      : base(queue, id)
    {
      _queue = queue;
    }

    /// <summary>
    /// Builds a new local job from a client request under a fresh id. Each boolean in the DTO that
    /// is true adds the matching JobFlag; false values add nothing.
    /// </summary>
    private Job(Queue queue, AddJobParameters dto, IEnumerable<JobTask> tasks, WindowsIdentity submitterIdentity, JobSecurity security)
      : this(queue, Guid.NewGuid())
    {
      // Sanitize data from the client.
      if (dto.ProcessLocally)
      {
        _flags |= JobFlag.ProcessLocally;
      }
      if (dto.ProcessOnly)
      {
        _flags |= JobFlag.ProcessOnly;
      }
      if (dto.VisibleRemotely)
      {
        _flags |= JobFlag.VisibleRemotely;
      }
      if (dto.KeepInQueue)
      {
        _flags |= JobFlag.KeepInQueue;
      }
      if (dto.NonBrowsable)
      {
        _flags |= JobFlag.NonBrowsable;
      }
      if (dto.OverwriteOutput)
      {
        _flags |= JobFlag.OverwriteOutput;
      }
      _submitterName = dto.Submitter;
      SubmitUtcTime = DateTime.UtcNow;
      _submitMachineName = Configuration.MachineName;
      _submitMachineId = Configuration.MachineId;
      _processorIds = dto.ProcessorIds;
      // A job submitted as paused starts with only the Paused bit. Any other job starts with no
      // status bits.
      _status = dto.Paused ? JobStatus.Paused : JobStatus.None;
      _name = dto.Name;
      _tasks = tasks.ToList();
      _errorMessage = null;
      Priority = dto.Priority;

      // This is required for synchronization with the server to work.
      _journal.RecordChange(JobSyncChange.Files);
      // An empty Guid here means the job has no input batch, so GetInputFileBatch will throw until
      // a later task sets _fileBatchId.
      _inputFileBatchId = (dto.InputFiles != null) && dto.InputFiles.Any() ? Guid.NewGuid() : Guid.Empty;
      _outputDirectory = dto.OutputDirectory;
      _transient = dto.Transient;
      _fileBatchId = Guid.Empty;
      _submitter = submitterIdentity;
      // Copies the caller's security into the job's descriptor through the ref parameter.
      security.UpdateSecurityDescriptor(ref _securityDescriptor);
    }

    /// <summary>
    /// Builds the local replica of a job owned by another machine from a sync DTO. The added Remote
    /// flag makes Locality report RemoteJobInLocalQueue and IsVisibleRemotely return true.
    /// </summary>
    private Job(Queue queue, JobSyncDto dto)
      : this(queue, dto.Id)
    {
      _flags = dto.Flags | JobFlag.Remote;
      _submitterName = dto.Submitter;
      SubmitUtcTime = dto.SubmitUtcTime;
      _submitMachineName = dto.SubmitMachineName;
      _submitMachineId = dto.SubmitMachineId;
      _processorIds = dto.ProcessorIds;
      _status = dto.Status;
      _name = dto.Name;
      _tasks = dto.Tasks.Select(t => new JobTask(t)).ToList();
      _errorMessage = dto.ErrorMessage;
      Priority = dto.Priority;
      _inputFileBatchId = Guid.Empty;
      _outputDirectory = null;
      _fileBatchId = dto.FileBatchId;
      var remoteSecurity = new SecurityDescriptor
      {
        SddlForm = dto.SecurityDescriptor,
        Revision = dto.SecurityDescriptorRevision,
      };
      // The remote descriptor is applied only if its revision is newer than the job's own, and it
      // is merged with the queue's security on the way in.
      ApplyRemoteSecurity(remoteSecurity, queue.GetAccessControl());
    }

    /// <summary>
    /// Rebuilds a job from its persisted form. Status comes from GetPersistentState, which masks
    /// out active statuses and Aborted, so a reloaded job never appears to be mid-task.
    /// </summary>
    private Job(Queue queue, JobPO po)
      : this(queue, po.Id)
    {
      _flags = po.Flags;
      _submitterName = po.Submitter;
      SubmitUtcTime = po.SubmitUtcTime;
      _submitMachineName = po.SubmitMachineName;
      _submitMachineId = po.SubmitMachineId;
      _processorIds = po.ProcessorIds;
      _status = po.Status;
      _name = po.Name;
      _tasks = po.Tasks.Select(t => new JobTask(t)).ToList();
      _errorMessage = po.ErrorMessage;
      Priority = po.Priority;

      // No need to persist current changes; they are synchronized with storage by definition.
      _journal.RecordChange(po.NonSynchronizedChanges);
      _inputFileBatchId = po.InputFileBatchId;
      _outputDirectory = po.OutputDirectory;
      _fileBatchId = po.FileBatchId;
      _securityDescriptor = new SecurityDescriptor
      {
        SddlForm = po.SecurityDescriptor,
        Revision = po.SecurityDescriptorRevision,
      };
    }

    public static Job CreateLocal(Queue queue, AddJobParameters dto, IEnumerable<JobTask> tasks, WindowsIdentity userIdentity, JobSecurity security)
    {
      return new Job(queue, dto, tasks, userIdentity, security);
    }

    // Constructor for remote queue replica.
    public static Job CreateRemoteReplica(Queue queue, JobSyncDto dto)
    {
      return new Job(queue, dto);
    }

    // Constructor for loading an on-disk job into a queue.
    public static Job CreateFromStorage(Queue queue, JobPO po)
    {
      return new Job(queue, po);
    }

    /// <summary>
    /// Log of the owning queue, reached through its IObjectContext implementation.
    /// </summary>
    private LogBase Log
    {
      get { return ((IObjectContext)Queue).Log; }
    }

    public Queue Queue
    {
      get { return _queue; }
    }

    public JobStatus Status
    {
      get { return _status; }
    }

    private Exception CreateInvalidStatusSwitchException(JobStatus from, JobStatus to)
    {
      return new LogicErrorException(string.Format("Cannot change {0} status from \"{1}\" to \"{2}\".", this, from, to));
    }

    /// <summary>
    /// Central status switch, returning true only if the stored status actually changed. StartX
    /// callers rely on a false result to detect a second concurrent start: for example, with
    /// Transferring already set, ModifyStatus(None, Transferring) filters add down to None, nothing
    /// changes, and StartTransfer throws.
    /// </summary>
    public bool ModifyStatus(JobStatus remove, JobStatus add)
    {
      _thisLock.EnterUpgradeableReadLock();
      try
      {
        // Filter statuses to change.
        remove &= _status;
        add &= ~_status;

        // Some validations.
        var starting = (add & ActiveStatuses) != 0;
        var completing = (add & CompletedStatuses) != 0;
        if (starting && completing)
        {
          // A task can't be started and completed at once.
          throw CreateInvalidStatusSwitchException(_status, (_status & ~remove) | add);
        }
        // An aborted job may still start a task. Otherwise a job marked Deleted makes the worker
        // cancel, and one already DeletedAndSynchronized is a logic error.
        if (starting && !_status.HasFlag(JobStatus.Aborted))
        {
          if (_status.HasFlag(JobStatus.Deleted))
          {
            throw new OperationCanceledException();
          }
          if (_status.HasFlag(JobStatus.DeletedAndSynchronized))
          {
            throw CreateInvalidStatusSwitchException(_status, (_status & ~remove) | add);
          }
        }

        // The snapshot is taken at most once, when first needed. When completing, it is read
        // before _status changes, so the scheduler reports the task that was running. When
        // starting, it is first read after _status is updated, so it reflects the new active
        // status.
        var stateSnapshot = new Lazy<JobStateSnapshot>(CreateSnapshotForScheduler, LazyThreadSafetyMode.None);

        JobTask finishedTask = null;
        if (completing)
        {
          // The task the scheduler considers current is the one being completed.
          finishedTask = _tasks.FirstOrDefault(t => t.Type == JobScheduler.GetCurrentTask(stateSnapshot.Value));
          if (finishedTask == null)
          {
            // With no current task, completion is accepted only if the next scheduled task is
            // Print. Every other case except the Printed branch is rejected.
            var queuedTask = _tasks.FirstOrDefault(t => t.Type == JobScheduler.GetNextTask(stateSnapshot.Value));
            if (queuedTask != null && queuedTask.Type == JobTaskType.Print)
            {
              finishedTask = queuedTask;
            }
            else if (queuedTask == null && add.HasFlag(JobStatus.Printed))
            {
              if (!_status.HasFlag(JobStatus.Printed | JobStatus.Finished))
              {
                throw CreateInvalidStatusSwitchException(_status, (_status & ~remove) | add);
              }
            }
            else
            {
              throw CreateInvalidStatusSwitchException(_status, (_status & ~remove) | add);
            }
          }
          // Completing the last listed task finishes the whole job. Unless KeepInQueue is set, it
          // is also marked Deleted in the same switch.
          if (_tasks.Last() == finishedTask)
          {
            // The job is printed completely.
            add |= JobStatus.Finished;
            if (!_flags.HasFlag(JobFlag.KeepInQueue))
            {
              add |= JobStatus.Deleted;
            }
          }
        }

        // And finally let's figure out results of the status switch.
        if (starting || completing)
        {
          // Starting or completing any task clears a previous failure. Example: Transferred|Failed
          // with add Postprocessing becomes Transferred|Postprocessing, and _errorMessage is
          // cleared below.
          remove |= JobStatus.Failed;
        }
        var status = (_status & ~remove) | add;
        // A finished job keeps none of the running, aborted, failed or paused bits. Example:
        // Printing|Aborted|Paused plus Finished leaves only Finished and the completed bits.
        if (status.HasFlag(JobStatus.Finished))
        {
          // Processor became idle.
          status &= ~(ActiveStatuses | JobStatus.Aborted);
          status &= ~JobStatus.Failed;
          status &= ~JobStatus.Paused;
        }
        if (status != _status)
        {
          using (var transaction = StartTransaction())
          {
            // The XOR marks every bit that flipped in either direction, so both pausing and
            // resuming record a Pause change.
            var delta = _status ^ status;
            _status = status;

            if (add.HasFlag(JobStatus.Aborted))
            {
              _journal.RecordChange(JobSyncChange.Abort);
            }
            if (delta.HasFlag(JobStatus.Paused))
            {
              _journal.RecordChange(JobSyncChange.Pause);
            }
            if (add.HasFlag(JobStatus.Deleted))
            {
              _journal.RecordChange(JobSyncChange.Delete);
            }
            // Any change to the progress bits is journaled as a State change. Synchronize copies
            // those bits from the other side only when the incoming DTO carries that kind.
            if ((delta & (ActiveStatuses | CompletedStatuses)) != 0)
            {
              _journal.RecordChange(JobSyncChange.State);
            }
            if (remove.HasFlag(JobStatus.Failed))
            {
              _errorMessage = null;
            }

            // Starting and completing are mutually exclusive here, so exactly one task is marked,
            // or none for pure pause, abort or delete switches.
            if (starting)
            {
              _tasks.First(t => t.Type == JobScheduler.GetCurrentTask(stateSnapshot.Value)).MarkAsStarted();
            }
            else if (completing)
            {
              finishedTask.MarkAsFinished();
            }

            // Once the job is DeletedAndSynchronized the change is applied in memory but the
            // transaction is not committed.
            if (!_status.HasFlag(JobStatus.DeletedAndSynchronized))
            {
              transaction.Commit();
            }
            if (add.HasFlag(JobStatus.Finished))
            {
              Log.Trace("Status of {0} changed to {1}.", this, _status);
            }
            // True means the status changed, even when no commit took place.
            return true;
          }
        }
        return false;
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    public string Name
    {
      get { return _name; }
    }

    public JobFlag Flags
    {
      get { return _flags; }
    }

    public bool IsProcessOnly
    {
      get { return Flags.HasFlag(JobFlag.ProcessOnly); }
    }

    public bool IsNonBrowsable
    {
      get { return Flags.HasFlag(JobFlag.NonBrowsable); }
    }

    /// <summary>
    /// Used in log messages and exception texts. The prefix tells transient and remote jobs apart
    /// from ordinary ones.
    /// </summary>
    public override string ToString()
    {
      string entityName;
      if (IsTransient)
      {
        entityName = "transient job";
      }
      else if (Locality == JobLocality.RemoteJobInLocalQueue)
      {
        entityName = "remote job";
      }
      else
      {
        entityName = "job";
      }
      return string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\"", entityName, _name);
    }

    /// <summary>
    /// Looks up the first task of the given type under the read lock, and returns false if the job
    /// has none.
    /// </summary>
    public bool TryGetTask(JobTaskType type, out JobTask task)
    {
      _thisLock.EnterReadLock();
      try
      {
        task = _tasks.FirstOrDefault(t => t.Type == type);
        return task != null;
      }
      finally
      {
        _thisLock.ExitReadLock();
      }
    }

    /// <summary>
    /// Runs the updater on the task of that type inside a transaction and journals it as a State
    /// change. First throws if the job has no such task.
    /// </summary>
    public void UpdateTask(JobTaskType type, Action<JobTask> updater)
    {
      using (var transaction = StartTransaction())
      {
        var task = _tasks.First(t => t.Type == type);
        _journal.RecordChange(JobSyncChange.State);
        updater(task);
        transaction.Commit(CommitOptions.Notify);
      }
    }

    /// <summary>
    /// Captured when a transaction starts so NotifyObjectUpdated can report which status the job
    /// had before the change.
    /// </summary>
    private struct TransactionContext
    {
      public JobStatus OldJobStatus;
    }

    /// <summary>
    /// Refuses to open a transaction on a job already DeletedAndSynchronized, and reports it as not
    /// found.
    /// </summary>
    protected override object CreateTransactionContext()
    {
      if (_status.HasFlag(JobStatus.DeletedAndSynchronized))
      {
        throw new ObjectNotFoundException(Id, GetType(), Localization.LOCALIZE("The job \"" + Name + "\" has been deleted."));
      }
      return new TransactionContext { OldJobStatus = _status };
    }

    protected override void NotifyObjectUpdated(object transactionContext)
    {
      var context = (TransactionContext)transactionContext;
      Notifier.NotifyJobUpdated(this, context.OldJobStatus);
    }

    public enum ErrorRecoveryPolicy
    {
      Pause,
      Retry,
    }

    /// <summary>
    /// Records a task failure. Active statuses are removed and Failed is added; the Pause policy
    /// also adds Paused. Example: Transferred|Postprocessing with Pause becomes
    /// Transferred|Failed|Paused. With Retry, the scheduler may start the task again, which clears
    /// Failed.
    /// </summary>
    public void SetLastError(string errorMessage, ErrorRecoveryPolicy recoveryPolicy)
    {
      JobStatus removeStatuses = ActiveStatuses;

      JobStatus addStatuses = JobStatus.Failed;
      switch (recoveryPolicy)
      {
        case ErrorRecoveryPolicy.Pause:
          addStatuses |= JobStatus.Paused;
          break;

        case ErrorRecoveryPolicy.Retry:
          // Nothing to do.
          break;

        default:
          // Only the two declared policies are accepted.
          throw new ArgumentException("Unknown error recovery policy.");
      }

      using (var transaction = StartTransaction())
      {
        _journal.RecordChange(JobSyncChange.State);

        // Neither starting nor completing applies here, so Failed is added without being cleared,
        // and the message set next stays in place.
        ModifyStatus(removeStatuses, addStatuses);
        _errorMessage = errorMessage;
        transaction.Commit();
      }
    }

    /// <summary>
    /// Prepares the job's output directory and returns its path. A missing directory is created. An
    /// existing one must be empty unless OverwriteOutput is set. The directory is then probed by
    /// writing and deleting a randomly named file. Any UnauthorizedAccessException reaches the
    /// callers, which may retry through impersonation.
    /// </summary>
    private string CreateOutputDirectory()
    {
      if (!Directory.Exists(_outputDirectory))
      {
        // Directory does not exist at all.
        Directory.CreateDirectory(_outputDirectory);
      }
      else if (!Flags.HasFlag(JobFlag.OverwriteOutput))
      {
        // Directory exists but we don't want to overwrite. Throw if it's not empty.
        var isDirectoryEmpty = false;

        // UNC paths get up to 10 attempts two seconds apart; local paths get a single attempt.
        var intervalBetweenAttempts = TimeSpan.FromSeconds(2);
        Utilities.ExecuteWithRecovery(() => isDirectoryEmpty = !Directory.EnumerateFileSystemEntries(_outputDirectory).Any(),
          new Utilities.ExecuteWithRecoveryOptions
          {
            Attempts = Utilities.IsUncPath(_outputDirectory) ? 10 : 1,
            IntervalBetweenAttempts = intervalBetweenAttempts,
            ErrorFilter = e =>
            {
              // Only IOExceptions carrying one of the two listed Win32 codes are retried. Any
              // other error is not filtered in for a retry.
              var error = e as IOException;
              if (error != null && (error.HResult == NativeMethods.HRESULT_FROM_WIN32(ErrorNetNameDeleted) ||
                                    error.HResult == NativeMethods.HRESULT_FROM_WIN32(ErrorInvalidParameter)))
              {
                e = TaskHelper.GetBaseException(e);
                Log.Trace("Cannot access \"{0}\": {1}: {2} Retrying in {3}...", _outputDirectory, e.GetType().Name,
                  e.Message.TrimEnd(), intervalBetweenAttempts);
                return true;
              }
              return false;
            }
          });

        if (!isDirectoryEmpty)
        {
          throw new InvalidOperationException(
            Configuration.FormatUIString(Common.EmptyOutputDirectoryExpected, _outputDirectory));
        }
      }
      // Checks that the current account can actually write here, since existence alone does not
      // prove write access.
      var outputDirectoryAccessTestFile = Path.Combine(_outputDirectory, Path.GetRandomFileName());
      File.WriteAllText(outputDirectoryAccessTestFile, string.Empty);
      File.Delete(outputDirectoryAccessTestFile);
      return _outputDirectory;
    }

    /// <summary>
    /// Starts the processing task and opens its file batches. Input is opened only when the first
    /// processor takes input, and output only when the last processor produces output. Example: a
    /// first processor with InputFormatId None gets a null input batch.
    /// </summary>
    public JobTaskProcessContext StartProcess()
    {
      if (!ModifyStatus(JobStatus.None, JobStatus.Postprocessing))
      {
        throw new LogicErrorException(
          string.Format("Cannot schedule a concurrent processing for the {0}.", this));
      }
      var allProcessors = Queue.GetLocalProcessors();
      var firstInputProcessor = allProcessors.First(p => p.Id == _processorIds.First());
      var needsInput = firstInputProcessor.InputFormatId != ProcessorInputFormat.None;
      var lastOutputProcessor = allProcessors.First(p => p.Id == _processorIds.Last());
      var needsOutput = lastOutputProcessor.OutputFormatId != ProcessorOutputFormat.None;
      // A process-only job that is not a remote replica writes straight into the user's output
      // directory. Other jobs write into a new managed batch under a fresh id.
      var outputCreationNeeded = Flags.HasFlag(JobFlag.ProcessOnly) && Locality != JobLocality.RemoteJobInLocalQueue;
      var input = needsInput ? GetInputFileBatch(FileBatchAccess.Read | FileBatchAccess.Delete) : null;
      IFileBatch impersonationDirectory = null;
      IFileBatch output;
      if (!needsOutput)
      {
        output = null;
      }
      else if (!outputCreationNeeded)
      {
        output = FileServer.GetFileBatch(this, Guid.NewGuid(), FileBatchAccess.Write);
      }
      else
      {
        string outputDirectory;
        try
        {
          outputDirectory = CreateOutputDirectory();
        }
        catch (UnauthorizedAccessException)
        {
          // Without a submitter token usable for impersonation, the original access error is
          // rethrown.
          if (TryGetSubmitterForImpersonation() == null)
          {
            throw;
          }

          // Client account might not have write access to the output directory, but it can use impersonation to do it.
          impersonationDirectory = FileServer.GetFileBatch(DirectoryEx.CreateTemporary(), FileBatchAccess.Read | FileBatchAccess.Write | FileBatchAccess.Delete, FileBatchOptions.NoFlush);
          outputDirectory = _outputDirectory;
        }
        output = FileServer.GetFileBatch(outputDirectory, FileBatchAccess.Write, FileBatchOptions.Flush);
      }
      return new JobTaskProcessContext(input, impersonationDirectory, output);
    }

    /// <summary>
    /// Stores which batch now holds the job's files, moves the job from processing to Processed,
    /// and deletes the input batch after commit unless that input became the job's batch.
    /// </summary>
    public void FinishProcess(JobTaskProcessContext context)
    {
      using (var transaction = StartTransaction())
      {
        _journal.RecordChange(JobSyncChange.State);
        if (!string.IsNullOrEmpty(context.UploadId))
        {
          // Output must be downloaded comprehensively. And we have no place to store client files for a while anyway.
          _fileBatchId = Guid.Empty;
        }
        else if (context.Output == null)
        {
          // No output at all is produced.
          _fileBatchId = Guid.Empty;
        }
        else if (context.AlreadyProcessed)
        {
          // Same as the input, but already processed.
          _fileBatchId = context.Input.Id;
        }
        else if (context.Output.Id != KnownFileBatch.UnmanagedLocation)
        {
          // Generated output.
          _fileBatchId = context.Output.Id;
        }
        else
        {
          // Unmanaged directory used, no need to keep the link.
          _fileBatchId = Guid.Empty;
        }

        // Transferred is removed together with Postprocessing, which is why GetTaskStatus treats
        // Processed as success for TransferInput.
        ModifyStatus(JobStatus.Transferred | JobStatus.Postprocessing, JobStatus.Processed);

        // When processing already uploaded the result, the Upload task is started and completed at
        // once with the skipped report. Print is removed first if not wanted. If Upload then
        // becomes the last task, completing it finishes the job.
        if (!string.IsNullOrEmpty(context.UploadId))
        {
          if (context.NoPrint)
          {
            _tasks.Remove(_tasks.First(t => t.Type == JobTaskType.Print));
          }
          ModifyStatus(JobStatus.None, JobStatus.Uploading);

          var uploadTask = _tasks.First(t => t.Type == JobTaskType.Upload);
          uploadTask.Report = _skippedOperationReport.Value;
          uploadTask.UploadId = context.UploadId;
          ModifyStatus(JobStatus.Uploading, JobStatus.Uploaded);
        }

        transaction.Commit();
      }
      // In the AlreadyProcessed case the input batch id equals _fileBatchId, so the input is kept.
      if (context.Input != null && context.Input.Id != _fileBatchId)
      {
        context.Input.Delete();
      }
    }

    /// <summary>
    /// Sets Transferring and opens the job's current batch for reading and deletion. A false result
    /// from ModifyStatus means a transfer is already running.
    /// </summary>
    public JobTaskTransferContext StartTransfer()
    {
      if (!ModifyStatus(JobStatus.None, JobStatus.Transferring))
      {
        throw new LogicErrorException(
          string.Format("Cannot schedule a concurrent transferring for the {0}.", this));
      }
      return new JobTaskTransferContext(GetInputFileBatch(FileBatchAccess.Read | FileBatchAccess.Delete));
    }

    /// <summary>
    /// Records the id of the transferred input batch as the job's current batch and commits. It
    /// then calls Delete on the context's input batch, outside the transaction.
    /// </summary>
    public void FinishTransfer(JobTaskTransferContext context)
    {
      using (var transaction = StartTransaction())
      {
        _journal.RecordChange(JobSyncChange.State);
        _fileBatchId = context.Input.Id;
        ModifyStatus(JobStatus.Transferring, JobStatus.Transferred);
        transaction.Commit();
      }
      context.Input.Delete();
    }

    /// <summary>
    /// Starts copying output back to the user's directory. It first tries with
    /// SecurityHelper.Anonymous as the identity. If the directory cannot be prepared because access
    /// is denied, it falls back to the submitter's impersonation token, or rethrows if there is
    /// none.
    /// </summary>
    public JobTaskTransferBackContext StartTransferBack()
    {
      if (!ModifyStatus(JobStatus.None, JobStatus.Transferring))
      {
        throw new LogicErrorException(
          string.Format("Cannot schedule a concurrent transferring back for the {0}.", this));
      }
      WindowsIdentity userIdentity;
      string outputDirectory;
      try
      {
        userIdentity = SecurityHelper.Anonymous;
        outputDirectory = CreateOutputDirectory();
      }
      catch (UnauthorizedAccessException)
      {
        userIdentity = TryGetSubmitterForImpersonation();
        if (userIdentity == null)
        {
          throw;
        }

        // Client account might not have write access to the output directory, but it can use impersonation to do it.
        outputDirectory = _outputDirectory;
      }
      var context = new JobTaskTransferBackContext
      {
        Input = GetInputFileBatch(FileBatchAccess.Read),
        Output = FileServer.GetFileBatch(outputDirectory, FileBatchAccess.Write, FileBatchOptions.Flush),
        UserIdentity = userIdentity,
        Overwrite = Flags.HasFlag(JobFlag.OverwriteOutput),
      };
      return context;
    }

    /// <summary>
    /// Completes the transfer back. Unlike FinishTransfer, it neither changes _fileBatchId nor
    /// deletes any batch.
    /// </summary>
    public void FinishTransferBack(JobTaskTransferBackContext context)
    {
      using (var transaction = StartTransaction())
      {
        _journal.RecordChange(JobSyncChange.State);
        ModifyStatus(JobStatus.Transferring, JobStatus.Transferred);
        transaction.Commit();
      }
    }

    /// <summary>
    /// Sets Uploading and opens the current batch for reading and deletion.
    /// </summary>
    public JobTaskUploadContext StartUpload()
    {
      if (!ModifyStatus(JobStatus.None, JobStatus.Uploading))
      {
        throw new LogicErrorException(
          string.Format("Cannot schedule a concurrent uploading for the {0}.", this));
      }
      var input = GetInputFileBatch(FileBatchAccess.Read | FileBatchAccess.Delete);
      // Example: a process-only job whose output went straight to the user's directory has no
      // managed batch on disk. The base directory is created so the upload file can be written
      // there.
      if (!input.Exists && _status.HasFlag(JobStatus.Transferred))
      {
        // After jobs were processed locally, output directory might not exist. Create it to be able to create an upload file there.
        Directory.CreateDirectory(input.BaseDirectory);
      }
      return new JobTaskUploadContext(input);
    }

    /// <summary>
    /// Print is removed before the status switch. If Upload is then the last task, ModifyStatus
    /// also adds Finished, and adds Deleted unless KeepInQueue is set. The input batch is deleted
    /// after commit.
    /// </summary>
    public void FinishUpload(JobTaskUploadContext context)
    {
      using (var transaction = StartTransaction())
      {
        _journal.RecordChange(JobSyncChange.State);
        if (context.NoPrint)
        {
          _tasks.Remove(_tasks.First(t => t.Type == JobTaskType.Print));
        }

        _tasks.First(t => t.Type == JobTaskType.Upload).UploadId = context.UploadId;
        ModifyStatus(JobStatus.Uploading, JobStatus.Uploaded);
        transaction.Commit();
      }
      context.Input.Delete();
    }

    /// <summary>
    /// Starts printing. Files and upload id are both optional: printing may use a local batch, a
    /// server upload id, or both.
    /// </summary>
    public JobTaskPrintContext StartPrint()
    {
      if (!ModifyStatus(JobStatus.None, JobStatus.Printing))
      {
        throw new LogicErrorException(
          string.Format("Cannot schedule a concurrent printing for the {0}.", this));
      }

      // Job files might be missing, if the job has been processed locally or uploaded to server before.
      IFileBatch files;
      TryGetInputFileBatch(FileBatchAccess.Read, out files);

      string uploadId = null;
      var uploadTask = _tasks.FirstOrDefault(t => t.Type == JobTaskType.Upload);
      if (uploadTask != null)
      {
        uploadId = uploadTask.UploadId;
      }

      return new JobTaskPrintContext(files, uploadId);
    }

    /// <summary>
    /// An abort or failure is stored on the Print task, and the job jumps straight to Finished
    /// without Printed. Success adds Printed, which ModifyStatus turns into Finished when Print is
    /// the last task.
    /// </summary>
    public void FinishPrint(JobTaskPrintContext context)
    {
      if (context.AbortionReason != null)
      {
        UpdateTask(JobTaskType.Print, t => t.MarkAsAborted(context.AbortionReason.GetBaseException().Message));
        ModifyStatus(JobStatus.Printing, JobStatus.Finished);
      }
      else if (context.FailureReason != null)
      {
        UpdateTask(JobTaskType.Print, t => t.MarkAsFailed(context.FailureReason.GetBaseException().Message));
        ModifyStatus(JobStatus.Printing, JobStatus.Finished);
      }
      else
      {
        ModifyStatus(JobStatus.Printing, JobStatus.Printed);
      }
    }

    /// <summary>
    /// Reads the batch id under the read lock but opens the batch outside it. Example: after
    /// FinishProcess stores an output id, later tasks read that output rather than the submitted
    /// files.
    /// </summary>
    private bool TryGetInputFileBatch(FileBatchAccess access, out IFileBatch fileBatch)
    {
      Guid fileBatchId;
      _thisLock.EnterReadLock();
      try
      {
        fileBatchId = _fileBatchId != Guid.Empty ? _fileBatchId : _inputFileBatchId;
      }
      finally
      {
        _thisLock.ExitReadLock();
      }
      fileBatch = fileBatchId != Guid.Empty ? FileServer.GetFileBatch(this, fileBatchId, access) : null;
      return fileBatch != null;
    }

    public IFileBatch GetInputFileBatch(FileBatchAccess access)
    {
      IFileBatch fileBatch;
      if (!TryGetInputFileBatch(access, out fileBatch))
      {
        throw new LogicErrorException("No input.");
      }
      return fileBatch;
    }

    /// <summary>
    /// Changes need confirming only for jobs that take part in synchronization. Remote-only state
    /// counts as synchronized once the journal is empty.
    /// </summary>
    private bool AreChangesSynchronized
    {
      get
      {
        // Local queue is always synchronized.
        return Locality == JobLocality.LocalJobInLocalQueue || _journal.Changes == 0;
      }
    }

    /// <summary>
    /// Requests an abort. A job running a task gets Aborted; the exception is printing on a queue
    /// that cannot control the printer, where the call returns false. An idle job is paused
    /// instead. It also returns false when nothing changes, for example when the job is already
    /// paused.
    /// </summary>
    public bool MarkForAbortion()
    {
      _thisLock.EnterUpgradeableReadLock();
      try
      {
        // There are some conditions under which the job can't be aborted.
        if (_status.HasFlag(JobStatus.Aborted) || _status.HasFlag(JobStatus.Deleted) || _status.HasFlag(JobStatus.Finished))
        {
          return false;
        }

        if ((_status & ActiveStatuses) != 0)
        {
          if (_status.HasFlag(JobStatus.Printing) && !_queue.CanControlPrint)
          {
            return false;
          }

          return ModifyStatus(JobStatus.None, JobStatus.Aborted);
        }
        return ModifyStatus(JobStatus.None, JobStatus.Paused);
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// Completes an earlier abort request, returning false while it must still wait. Unless
    /// deletion was forced, it waits until no task is active and all changes are synchronized. The
    /// job then either stays Deleted or becomes Paused, so it does not restart by itself.
    /// </summary>
    public bool MarkAsAborted()
    {
      _thisLock.EnterUpgradeableReadLock();
      try
      {
        if (!_status.HasFlag(JobStatus.Aborted))
        {
          return false;
        }

        // Usually we wait until job machine is synchronized with server before deleting.
        if (!_forceDeletion)
        {
          if ((_status & ActiveStatuses) != 0)
          {
            return false;
          }
          if (!AreChangesSynchronized)
          {
            return false;
          }
        }

        // Mark as deleted if it was marked as such before the server disconnected.
        if (_status.HasFlag(JobStatus.Deleted))
        {
          // Clears only Aborted and leaves Deleted set, so CanBeDeleted can then succeed.
          return ModifyStatus(JobStatus.Aborted, JobStatus.None);
        }
        return ModifyStatus(JobStatus.Aborted, JobStatus.Paused);
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// Finished, deleted and aborting jobs cannot be paused. Pausing an already paused job returns
    /// false because nothing changes.
    /// </summary>
    public bool Pause()
    {
      _thisLock.EnterUpgradeableReadLock();
      try
      {
        if (!_status.HasFlag(JobStatus.Finished) && !_status.HasFlag(JobStatus.Deleted) && !_status.HasFlag(JobStatus.Aborted))
        {
          return ModifyStatus(JobStatus.None, JobStatus.Paused);
        }
        return false;
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// On a successful resume, the resuming user becomes the identity used for later impersonation.
    /// This replaces the identity resolved from the submitter name.
    /// </summary>
    public bool Resume(WindowsIdentity userIdentity)
    {
      _thisLock.EnterUpgradeableReadLock();
      try
      {
        if (ModifyStatus(JobStatus.Paused, JobStatus.None))
        {
          _thisLock.EnterWriteLock();
          try
          {
            _submitter = userIdentity;
          }
          finally
          {
            _thisLock.ExitWriteLock();
          }
          return true;
        }
        return false;
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// True only for jobs marked Deleted with no abort pending. Local jobs can go immediately.
    /// Other jobs wait until the journal is empty, unless deletion was forced.
    /// </summary>
    public bool CanBeDeleted
    {
      get
      {
        _thisLock.EnterReadLock();
        try
        {
          // We can't delete jobs which are not marked as deleted, nor being aborted.
          if (!_status.HasFlag(JobStatus.Deleted))
          {
            return false;
          }
          if (_status.HasFlag(JobStatus.Aborted))
          {
            return false;
          }

          if (Locality == JobLocality.LocalJobInLocalQueue)
          {
            return true;
          }

          if (_forceDeletion)
          {
            return true;
          }

          // If anything is not synchronized yet, we can't delete it.
          if (_journal.Changes != 0)
          {
            return false;
          }
          return true;
        }
        finally
        {
          _thisLock.ExitReadLock();
        }
      }
    }

    /// <summary>
    /// Marks the job Deleted. Forcing is sticky through _forceDeletion, and a repeated call without
    /// force fails once Deleted is set. A running task is aborted at the same time, except when,
    /// under force, the running task belongs to another machine, or when printing on a queue
    /// without print control; in those cases any Aborted bit is removed instead.
    /// </summary>
    public bool MarkForDeletion(bool force = false)
    {
      _thisLock.EnterUpgradeableReadLock();
      try
      {
        if (_status.HasFlag(JobStatus.DeletedAndSynchronized))
        {
          return false;
        }

        if (force)
        {
          // Allow client to delete the job even if it's not synchronized.
          if (!_forceDeletion)
          {
            _thisLock.EnterWriteLock();
            try
            {
              _forceDeletion = true;
            }
            finally
            {
              _thisLock.ExitWriteLock();
            }
          }
        }
        else
        {
          force = _forceDeletion;
        }

        // If not forced and Deleted status is already set, don't allow removal.
        if (_status.HasFlag(JobStatus.Deleted) && !force)
        {
          return false;
        }

        // Default behavior is delete instantly.
        var add = JobStatus.Deleted;
        var remove = JobStatus.None;

        if (!_status.HasFlag(JobStatus.Finished) && (_status & ActiveStatuses) != 0)
        {
          var shouldIgnoreRunningStatus = true;

          // First throws if no task currently reports Running.
          if (force && _tasks.First(t => GetTaskStatus(t) == JobTaskStatus.Running).MachineId != Configuration.MachineId)
          {
            shouldIgnoreRunningStatus = false;
          }

          // If we are printing the job, the queue must be able to control the printer.
          if (_status.HasFlag(JobStatus.Printing) && !_queue.CanControlPrint)
          {
            shouldIgnoreRunningStatus = false;
          }

          // Let daemons know about the removal request.
          if (shouldIgnoreRunningStatus)
          {
            add |= JobStatus.Aborted;
          }
          else
          {
            remove |= JobStatus.Aborted;
          }
        }

        if (ModifyStatus(remove, add))
        {
          // Calls the test helper hook only when TestHelper.IsEnabled.
          if (TestHelper.IsEnabled)
          {
            TestHelper.DetectThrombus(CancellationToken.None, "Server", Name, "Delete", "Enter");
          }
          return true;
        }
        return false;
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// Builds the client view under the read lock. Input file paths are listed only for non-replica
    /// jobs that have an input batch and are not deleted; the other cases get an empty array.
    /// </summary>
    public JobDto ToDto()
    {
      _thisLock.EnterReadLock();
      try
      {
        // Construct input file list for new jobs.
        var files = Array.Empty<JobFileDto>();
        if (Locality != JobLocality.RemoteJobInLocalQueue 
          && _inputFileBatchId != Guid.Empty
          && !_status.HasFlag(JobStatus.Deleted)
          && !_status.HasFlag(JobStatus.DeletedAndSynchronized))
        {
          files = FileServer.GetFileBatch(this, _inputFileBatchId, FileBatchAccess.Read).GetItems().Select(item => new JobFileDto
          {
            RelativePath = item.RelativePath,
          }).ToArray();
        }

        return new JobDto
        {
          Id = Id,
          Name = _name,
          InputFiles = files,
          Status = _status,
          OutputDirectory = _outputDirectory,
          Flags = _flags,
          Transient = _transient,
          Submitter = _submitterName,
          SubmitUtcTime = SubmitUtcTime,
          SubmitMachineName = _submitMachineName,
          SubmitMachineId = _submitMachineId,
          Tasks = _tasks.Select(i => i.ToDto()).ToArray(),
          ErrorMessage = _errorMessage,
          Priority = Priority,
          ProcessorIds = _processorIds,
        };
      }
      finally
      {
        _thisLock.ExitReadLock();
      }
    }

    /// <summary>
    /// Applies a rename and a priority change from the client. Both are journaled as a Name change,
    /// which is how Synchronize later carries both fields. Nothing is committed when neither value
    /// differs.
    /// </summary>
    public void UpdateFromDto(JobDto dto)
    {
      var changed = false;
      using (var transaction = StartTransaction())
      {
        if (_name != dto.Name)
        {
          Log.Info("Renamed {0} to \"{1}\"", this, dto.Name);
          _journal.RecordChange(JobSyncChange.Name);
          _name = dto.Name;
          changed = true;
        }

        if (Priority != dto.Priority)
        {
          Log.Info($"Changed priority of {this} to {dto.Priority}");
          _journal.RecordChange(JobSyncChange.Name);
          Priority = dto.Priority;
          changed = true;
        }

        if (changed)
        {
          transaction.Commit();
        }
      }
    }

    /// <summary>
    /// Immutable copy of the fields the scheduler needs. ModifyStatus uses it to ask JobScheduler
    /// which task is current or next.
    /// </summary>
    public JobStateSnapshot CreateSnapshotForScheduler()
    {
      JobStateSnapshot snapshot;
      _thisLock.EnterReadLock();
      try
      {
        snapshot = new JobStateSnapshot
        {
          Flags = _flags,
          Status = _status,
          Locality = Locality,
          Priority = Priority,
          Tasks = _tasks.Select(t => t.Type).ToImmutableArray(),
        };
      }
      finally
      {
        _thisLock.ExitReadLock();
      }
      return snapshot;
    }

    public Guid[] ProcessorIds
    {
      get { return _processorIds; }
    }

    /// <summary>
    /// Resolves the submitter's identity from the stored name on first use, under the write lock,
    /// and caches it. Resume may later replace the cached value.
    /// </summary>
    private WindowsIdentity GetSubmitter()
    {
      _thisLock.EnterUpgradeableReadLock();
      try
      {
        if (_submitter == null)
        {
          _thisLock.EnterWriteLock();
          try
          {
            _submitter = SecurityHelper.GetIdentityFromUserNameOrAnonymous(_submitterName);
          }
          finally
          {
            _thisLock.ExitWriteLock();
          }
        }
        return _submitter;
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    public WindowsIdentity GetSubmitterForIdentification()
    {
      return GetSubmitter();
    }

    /// <summary>
    /// Returns null unless the token allows full impersonation. The output-directory callers then
    /// rethrow the original access error.
    /// </summary>
    public WindowsIdentity TryGetSubmitterForImpersonation()
    {
      var submitter = GetSubmitter();
      if (submitter.ImpersonationLevel != TokenImpersonationLevel.Impersonation)
      {
        return null;
      }
      return submitter;
    }

    public string SubmitterName
    {
      get { return _submitterName; }
    }

    public DateTime SubmitUtcTime { get; }

    public string SubmitMachineName
    {
      get { return _submitMachineName; }
    }

    public Guid SubmitMachineId
    {
      get { return _submitMachineId; }
    }

    public sealed override bool IsTransient
    {
      get { return _transient; }
    }

    public int Priority { get; private set; }

    /// <summary>
    /// Throws unless the job has reached Uploaded. It then returns the id stored on the Upload
    /// task.
    /// </summary>
    public string UploadId
    {
      get
      {
        _thisLock.EnterReadLock();
        try
        {
          if (!_status.HasFlag(JobStatus.Uploaded))
          {
            throw new InvalidOperationException(Common.UploadedJobRequired);
          }
          return _tasks.First(t => t.Type == JobTaskType.Upload).UploadId;
        }
        finally
        {
          _thisLock.ExitReadLock();
        }
      }
    }

    /// <summary>
    /// A failure reason wins over an abort reason, and both win over status flags. Otherwise each
    /// task type maps to its own Running and Succeeded bits, and anything else is Pending.
    /// </summary>
    private JobTaskStatus GetTaskStatus(JobTask task)
    {
      var failureReason = task.FailureReason;
      if (!string.IsNullOrEmpty(failureReason))
      {
        return JobTaskStatus.Failed;
      }
      var abortionReason = task.AbortionReason;
      if (!string.IsNullOrEmpty(abortionReason))
      {
        return JobTaskStatus.Aborted;
      }

      switch (task.Type)
      {
        case JobTaskType.Process:
          if (_status.HasFlag(JobStatus.Postprocessing))
          {
            return JobTaskStatus.Running;
          }
          else if(_status.HasFlag(JobStatus.Processed))
          {
            return JobTaskStatus.Succeeded;
          }
          break;

        case JobTaskType.Upload:
          if (_status.HasFlag(JobStatus.Uploading))
          {
            return JobTaskStatus.Running;
          }
          else if (_status.HasFlag(JobStatus.Uploaded))
          {
            return JobTaskStatus.Succeeded;
          }
          break;

        case JobTaskType.Print:
          if (_status.HasFlag(JobStatus.Printing))
          {
            return JobTaskStatus.Running;
          }
          else if (_status.HasFlag(JobStatus.Printed))
          {
            return JobTaskStatus.Succeeded;
          }
          break;

        case JobTaskType.TransferInput:
          // Processed is checked first because FinishProcess removes Transferred. Example:
          // Processed|Transferring gives TransferInput Succeeded, while the same flags give
          // TransferBackOutput Running.
          if (_status.HasFlag(JobStatus.Processed))
          {
            return JobTaskStatus.Succeeded;
          }
          else if (_status.HasFlag(JobStatus.Transferring))
          {
            return JobTaskStatus.Running;
          }
          else if (_status.HasFlag(JobStatus.Transferred))
          {
            return JobTaskStatus.Succeeded;
          }
          break;

        case JobTaskType.TransferBackOutput:
          // Transfer back reuses the Transferring and Transferred bits, so they count for it only
          // after processing has completed.
          if (_status.HasFlag(JobStatus.Processed))
          {
            if (_status.HasFlag(JobStatus.Transferring))
            {
              return JobTaskStatus.Running;
            }
            if (_status.HasFlag(JobStatus.Transferred))
            {
              return JobTaskStatus.Succeeded;
            }
          }
          break;

        default:
          throw new LogicErrorException("Unexpected job task type: " + task.Type);
      }
      return JobTaskStatus.Pending;
    }

    /// <summary>
    /// Returns JobTaskStatus.None when the job has no task of that type, instead of throwing.
    /// </summary>
    public JobTaskStatus TryGetTaskStatus(JobTaskType taskType)
    {
      _thisLock.EnterReadLock();
      try
      {
        var task = _tasks.FirstOrDefault(t => t.Type == taskType);
        if (task == null)
        {
          return JobTaskStatus.None;
        }
        return GetTaskStatus(task);
      }
      finally
      {
        _thisLock.ExitReadLock();
      }
    }

    public JobTaskStatus GetTaskStatus(JobTaskType taskType)
    {
      var status = TryGetTaskStatus(taskType);
      if (status == JobTaskStatus.None)
      {
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The job has no '{0}' task.", taskType));
      }
      return status;
    }

    /// <summary>
    /// Failed, Aborted and Succeeded are terminal; Pending and Running are not. Any other value,
    /// including None, throws.
    /// </summary>
    private static bool IsTerminalStatus(JobTaskStatus status)
    {
      switch (status)
      {
        case JobTaskStatus.Pending:
        case JobTaskStatus.Running:
          return false;

        case JobTaskStatus.Failed:
        case JobTaskStatus.Aborted:
        case JobTaskStatus.Succeeded:
          return true;
      }
      throw new ArgumentException("Invalid job task status.");
    }

    public bool IsTaskCompleted(JobTaskType taskType)
    {
      return IsTerminalStatus(GetTaskStatus(taskType));
    }

    public GlobalJob AsGlobalJob()
    {
      return new GlobalJob(this);
    }

    public JobSecurity GetAccessControl()
    {
      _thisLock.EnterReadLock();
      try
      {
        // Wraps the job's current descriptor in a new JobSecurity object while holding the read
        // lock.
        return new JobSecurity(_securityDescriptor);
      }
      finally
      {
        _thisLock.ExitReadLock();
      }
    }

    public void SetAccessControl(JobSecurity security, UpdateObjectSecurityOptions options)
    {
      using (var transaction = StartTransaction())
      {
        // The commit happens only when UpdateSecurityDescriptor reports that the descriptor
        // changed.
        if (security.UpdateSecurityDescriptor(ref _securityDescriptor))
        {
          transaction.Commit();
        }
      }
    }

    /// <summary>
    /// Active statuses and Aborted are not persisted, so a job reloaded from storage comes back
    /// idle but keeps its completed, paused, failed and deletion bits.
    /// </summary>
    protected override JobPO GetPersistentState()
    {
      _thisLock.EnterReadLock();
      try
      {
        return new JobPO
        {
          Id = Id,
          Name = _name,
          Flags = _flags,
          Status = _status & ~(ActiveStatuses | JobStatus.Aborted),
          Submitter = _submitterName,
          SubmitUtcTime = SubmitUtcTime,
          SubmitMachineName = _submitMachineName,
          SubmitMachineId = _submitMachineId,
          Tasks = _tasks.Select(i => i.ToPO()).ToArray(),
          ErrorMessage = _errorMessage,
          Priority = Priority,
          FileBatchId = _fileBatchId,
          InputFileBatchId = _inputFileBatchId,
          OutputDirectory = _outputDirectory,
          NonSynchronizedChanges = _journal.Changes,
          ProcessorIds = _processorIds,
          SecurityDescriptor = _securityDescriptor.SddlForm,
          SecurityDescriptorRevision = _securityDescriptor.Revision,
        };
      }
      finally
      {
        _thisLock.ExitReadLock();
      }
    }

    public JobLocality Locality
    {
      get
      {
        // A replica of another machine's job is always remote, whatever its other flags say.
        if (_flags.HasFlag(JobFlag.Remote))
        {
          return JobLocality.RemoteJobInLocalQueue;
        }
        if (_queue.IsRemote)
        {
          if (_flags.HasFlag(JobFlag.VisibleRemotely))
          {
            return JobLocality.LocalJobInRemoteQueue;
          }
          // HasFlag with both bits needs both to be set. Example: on a remote queue, ProcessOnly
          // alone gives LocalJobInRemoteQueue, while ProcessLocally together with ProcessOnly
          // gives LocalJobInLocalQueue.
          if (!_flags.HasFlag(JobFlag.ProcessLocally | JobFlag.ProcessOnly))
          {
            return JobLocality.LocalJobInRemoteQueue;
          }
        }

        // Even if job has VisibleRemotely flag, then for local client queue it's just a local job.
        return JobLocality.LocalJobInLocalQueue;
      }
    }

    public bool IsVisibleRemotely
    {
      get
      {
        if (Flags.HasFlag(JobFlag.Remote))
        {
          return true;
        }
        if (Flags.HasFlag(JobFlag.VisibleRemotely))
        {
          return true;
        }
        return false;
      }
    }

    public enum CreateSnapshotStatus
    {
      Created,
      NoChanges,
      JobDeleted,
    }

    /// <summary>
    /// Freezes pending journal changes under the write lock and copies the job into a sync DTO. It
    /// returns NoChanges or JobDeleted without a snapshot. The caller later confirms delivery
    /// through the returned snapshot.
    /// </summary>
    public CreateSnapshotStatus CreateSynchronizationSnapshot(out SynchronizationSnapshot snapshot)
    {
      JobSyncDto dto;
      _thisLock.EnterWriteLock();
      try
      {
        // Caller already checked that there are changes, but let's force freezing.
        var changes = _journal.FreezeChanges();
        if (changes == 0)
        {
          snapshot = null;
          return CreateSnapshotStatus.NoChanges;
        }

        // Don't wait for changes that will occur after deletion.
        if (_status.HasFlag(JobStatus.DeletedAndSynchronized))
        {
          snapshot = null;
          return CreateSnapshotStatus.JobDeleted;
        }

        dto = new JobSyncDto
        {
          Id = Id,
          Changes = changes,
          Name = _name,
          Flags = _flags,
          Status = _status,
          FileBatchId = _fileBatchId,
          Submitter = _submitterName,
          SubmitUtcTime = SubmitUtcTime,
          SubmitMachineName = _submitMachineName,
          SubmitMachineId = _submitMachineId,
          Tasks = _tasks.Select(i => i.ToDto()).ToArray(),
          ErrorMessage = _errorMessage,
          Priority = Priority,
          ProcessorIds = _processorIds,
          SecurityDescriptor = _securityDescriptor.SddlForm,
          SecurityDescriptorRevision = _securityDescriptor.Revision,
        };
      }
      finally
      {
        _thisLock.ExitWriteLock();
      }
      snapshot = new SynchronizationSnapshot(this, dto);
      return CreateSnapshotStatus.Created;
    }

    /// <summary>
    /// Pairs a sent DTO with its job. ConfirmSynchronized, called after the other side accepts the
    /// DTO, discards the changes frozen when the snapshot was created.
    /// </summary>
    public sealed class SynchronizationSnapshot
    {
      private readonly Job _job;

      public SynchronizationSnapshot(Job job, JobSyncDto dto)
      {
        _job = job;
        Dto = dto;
      }

      public void ConfirmSynchronized()
      {
        _job._thisLock.EnterWriteLock();
        try
        {
          _job._journal.DiscardFrozenChanges();
        }
        finally
        {
          _job._thisLock.ExitWriteLock();
        }
      }

      public JobSyncDto Dto { get; }
    }

    /// <summary>
    /// Merges the other side's state. For each change kind, the incoming value is applied only if
    /// the local journal has no pending change of that kind, so unconfirmed local edits win. State
    /// changes are applied whenever they arrive. The status is set directly, without ModifyStatus
    /// and without journaling, so merged changes are not sent back.
    /// </summary>
    public void Synchronize(JobSyncDto dto, QueueSecurity queueSecurity)
    {
      using (var Transaction = StartTransaction())
      {

        // Job name change.
        if (!_journal.Changes.HasFlag(JobSyncChange.Name) && dto.Changes.HasFlag(JobSyncChange.Name))
        {
          _name = dto.Name;
          Priority = dto.Priority;
        }
        var serverStatus = dto.Status;
        var localStatus = _status;

        // Job abortion requested by the other side.
        if (!_journal.Changes.HasFlag(JobSyncChange.Abort) && dto.Changes.HasFlag(JobSyncChange.Abort) &&
          !localStatus.HasFlag(JobStatus.Deleted) && !localStatus.HasFlag(JobStatus.Finished))
        {
          localStatus |= JobStatus.Aborted;
        }

        // Job deletion requested by the other side.
        if (!_journal.Changes.HasFlag(JobSyncChange.Delete) && dto.Changes.HasFlag(JobSyncChange.Delete))
        {
          localStatus |= JobStatus.Deleted;
        }

        if (!_journal.Changes.HasFlag(JobSyncChange.Pause) && dto.Changes.HasFlag(JobSyncChange.Pause))
        {
          // An incoming pause is applied only to a job that is not finished, deleted or aborting;
          // an incoming resume always clears Paused.
          if (serverStatus.HasFlag(JobStatus.Paused))
          {
            if (!localStatus.HasFlag(JobStatus.Finished) &&
              !localStatus.HasFlag(JobStatus.Deleted) &&
              !localStatus.HasFlag(JobStatus.Aborted))
            {
              localStatus |= JobStatus.Paused;
            }
          }
          else
          {
            // Resume.
            localStatus &= ~JobStatus.Paused;
          }
        }

        if (dto.Changes.HasFlag(JobSyncChange.State))
        {
          // Mask containing statuses which are to be updated from server to client.
          var highLevelState = ActiveStatuses | CompletedStatuses | JobStatus.Failed;

          // Update progress and error state from server.
          localStatus = (localStatus & ~highLevelState) | (serverStatus & highLevelState);

          _tasks.Clear();
          _tasks.AddRange(dto.Tasks.Select(t => new JobTask(t)));
          _fileBatchId = dto.FileBatchId;
          _errorMessage = dto.ErrorMessage;
        }

        // For a remote process-only replica, the batch now named by _fileBatchId is deleted when
        // this update is the first to bring Transferred and Processed together.
        if (dto.Changes.HasFlag(JobSyncChange.State) &&
          Locality == JobLocality.RemoteJobInLocalQueue &&
          _flags.HasFlag(JobFlag.ProcessOnly) &&
          !_flags.HasFlag(JobFlag.ProcessLocally) &&
          !_status.HasFlag(JobStatus.Transferred | JobStatus.Processed) &&
          localStatus.HasFlag(JobStatus.Transferred | JobStatus.Processed) &&
          _fileBatchId != Guid.Empty)
        {
          FileServer.GetFileBatch(this, _fileBatchId, FileBatchAccess.Delete).Delete();
        }

        // Apply changed status, if any.
        if (_status != localStatus)
        {
          _status = localStatus;
        }

        var remoteSecurity = new SecurityDescriptor
        {
          SddlForm = dto.SecurityDescriptor,
          Revision = dto.SecurityDescriptorRevision,
        };
        if (ApplyRemoteSecurity(remoteSecurity, queueSecurity))
        {
          Log.Trace("Updated {0} security.", this);
        }

        Transaction.Commit();
      }
    }

    /// <summary>
    /// Adopts the remote descriptor only when its revision is newer, merging in the queue's
    /// inherited settings. The local revision is then set to the remote one. Example: local 3 and
    /// remote 5 are applied and leave 5, and a later remote 5 is skipped.
    /// </summary>
    private bool ApplyRemoteSecurity(SecurityDescriptor remoteSecurityDescriptor, QueueSecurity queueSecurity)
    {
      if (_securityDescriptor.Revision < remoteSecurityDescriptor.Revision)
      {
        var remoteSecurity = new JobSecurity(remoteSecurityDescriptor);
        remoteSecurity.PropagateParentChanges(queueSecurity, UpdateObjectSecurityOptions.None);
        remoteSecurity.UpdateSecurityDescriptor(ref _securityDescriptor);
        _securityDescriptor.Revision = remoteSecurityDescriptor.Revision;
        return true;
      }
      return false;
    }
  }
}
