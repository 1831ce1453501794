/*
 * Once a second, a timer pass snapshots every job in the queue, sorts them by priority and, under
 * a write lock, picks for each job the next stage to start. ScheduledTasks runs those stages as
 * long-running tasks. It keeps transfer, upload and print to one running task each, and lets
 * processing run once per job at a time. After the lock is released, jobs that can be deleted have
 * their tasks cancelled, and jobs with nothing running are finalized. GenerateTasks builds the
 * ordered stage list for a job, and GetNextTask reads that list back against the job's status
 * flags. RunAsync must be called before any pass runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nordeno.Threading;
using Nordeno;
using Zendeno;

namespace Print3dService
{
	internal sealed class JobScheduler : IDisposable
	{
		/// <summary>
		/// Input to GenerateTasks; only the first and last entries of ProcessorIds are looked up,
		/// and only when processing is remote or the job is processed locally on a remote queue.
		/// </summary>
		public struct GenerateTaskOptions
		{
			public bool ProcessLocally { get; set; }

			public bool ProcessOnly { get; set; }

			public IEnumerable<Guid> ProcessorIds { get; set; }

			public String MachineName { get; set; }

			public Guid MachineId { get; set; }
		}

		/// <summary>
		/// Built fresh for each pass; ScheduleJob clears a Can* flag after starting a task, so a
		/// single pass starts at most one transfer or transfer back, one upload and one print.
		/// </summary>
		private sealed class SchedulingContext
		{
			public CancellationToken CancellationToken { get; set; }

			public bool IsPaused { get; set; }

			public bool CanTransfer { get; set; }

			public bool CanPrint { get; set; }

			public bool CanProcess { get; set; }

			public bool CanUpload { get; set; }

			public Job PendingPrinting { get; set; }
		}

		/// <summary>
		/// What ScheduleJob does for one job; WaitTillProcessing means a stage of that job is
		/// already running, so nothing new is started.
		/// </summary>
		private enum ScheduledTaskType
		{
			None,
			Process,
			Transfer,
			TransferBack,
			Upload,
			Print,
			WaitTillProcessing,
			Abort
		}

		private sealed class ScheduledTasks : IDisposable
		{
			private readonly List<Unit> _units;
			private readonly CancellationToken _cancellationToken;

			public ScheduledTasks(CancellationToken cancellationToken)
			{
				_cancellationToken = cancellationToken;
				_units = new List<Unit>();
			}

			public void Dispose()
			{
				// Waits for every tracked task; faults and cancellations are swallowed here, since
				// faults are already handled by the fail-fast continuation.
				Task[] tasks = _units.Select(u => u.Task).ToArray();
				try
				{
					Task.WaitAll(tasks);
				}
				catch (AggregateException)
				{
				}

				_units.Clear();
			}

			public void RunAsync(JobTaskBase jobTask)
			{
				// Drops finished units so the list holds only tasks that may still be running.
				_units.RemoveAll(u => u.Task.IsCompleted);

				Unit u = new Unit {JobTask = jobTask};
				// Either the scheduler's shutdown token or the unit's own source (used by
				// CancelTaskAsync) stops the job task.
				CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken, u.TaskCts.Token);
				u.Task = Task.Factory.StartNew(() =>
				{
					try
					{
						jobTask.Execute(cts.Token);
					}
					finally
					{
						// Runs whether Execute returns or throws; TryProcessJob hooks processor
						// release here.
						jobTask.ExecuteAtEnd?.Invoke();
					}
				}, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

				// Fires only when the task faulted, and ends the process instead of leaving the
				// job half done.
				u.Task.ContinueWith((Task t) =>
				{
					EnvironmentEx.FailFast(t.Exception.Message, t.Exception);
				}, cts.Token, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

				_units.Add(u);
			}

			/// <summary>
			/// Requests cancellation of running tasks for the given jobs; idleJobs gets the jobs
			/// with no running task. Example: for jobs A and B, with only A running and not yet
			/// cancelled, A is cancelled, idleJobs is [B] and the result is CancellationRequested.
			/// If A had already been cancelled, the result is PendingCancellation; if neither was
			/// running, the result is NoExecution.
			/// </summary>
			public CancellationStatus CancelTaskAsync(Job[] jobs, out Job[] idleJobs)
			{
				var runningUnits = _units.Where(u => !u.Task.IsCompleted && jobs.Contains(u.JobTask.Job)).ToArray();

				bool canceled = false;
				foreach (var unit in runningUnits)
				{
					if (!unit.TaskCts.IsCancellationRequested)
					{
						unit.TaskCts.Cancel();
						canceled = true;
					}
				}

				idleJobs = jobs.Where(j => !runningUnits.Any(u => u.JobTask.Job == j)).ToArray();

				if (canceled) return CancellationStatus.CancellationRequested;

				if (runningUnits.Any()) return CancellationStatus.PendingCancellation;

				return CancellationStatus.NoExecution;
			}

			public enum CancellationStatus
			{
				NoExecution,
				CancellationRequested,
				PendingCancellation
			}

			private bool IsTaskCompleted<T>() where T : JobTaskBase
			{
				// True when no unfinished task of type T is tracked.
				return !_units.Any(u => u.JobTask is T && !u.Task.IsCompleted);
			}

			public bool CanProcess(Job job)
			{
				// Per job rather than per type, so processing of different jobs can run at the
				// same time.
				return !_units.Any(u => !u.Task.IsCompleted && (u.JobTask as JobTaskProcess)?.Job == job);
			}

			public bool CanTransfer()
			{
				// Transfer and transfer back share one slot.
				return IsTaskCompleted<JobTaskTransfer>() && IsTaskCompleted<JobTaskTransferBack>();
			}

			public bool CanUpload()
			{
				return IsTaskCompleted<JobTaskUpload>();
			}

			public bool CanPrint()
			{
				return IsTaskCompleted<JobTaskPrint>();
			}

			#region Unit

			private sealed class Unit
			{
				public JobTaskBase JobTask { get; set; }

				public Task Task { get; set; }

				public CancellationTokenSource TaskCts { get; } = new CancellationTokenSource();
			}

			#endregion
		}

		private static readonly TimeSpan SchedulingInterval = TimeSpan.FromSeconds(1);

		private readonly Queue _queue;

		private CancellationTokenSource _shutdownCts = new CancellationTokenSource();

		/// <summary>
		/// The scheduling pass holds the write lock, and process tasks take the read lock to
		/// release processors, so a release never interleaves with a pass that is allocating
		/// processors.
		/// </summary>
		private readonly ReaderWriterLockSlim _schedulingProcessingLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private ScheduledTasks _scheduledTasks;

		private LossyTimer _schedulingTimer;

		public JobScheduler(Queue queue)
		{
			_queue = queue;
		}

		/// <summary>
		/// The log is reached through the queue's IObjectContext.
		/// </summary>
		private LogBase Log { get => ((IObjectContext)_queue).Log; }

		public void RunAsync()
		{
			// Created before the timer, because every pass uses it.
			_scheduledTasks = new ScheduledTasks(_shutdownCts.Token);
			_schedulingTimer = new LossyTimer(ScheduleJobs, SchedulingInterval);
		}

		public void Dispose()
		{
			// Cancels first so running tasks stop. The timer is disposed before the task list, so
			// the wait below sees the final set of tasks.
			_shutdownCts?.Cancel();

			if (_schedulingTimer != null)
			{
				_schedulingTimer.Dispose();
				_schedulingTimer = null;
			}

			if (_scheduledTasks != null)
			{
				_scheduledTasks.Dispose();
				_scheduledTasks = null;
			}

			if (_shutdownCts != null)
			{
				_shutdownCts.Dispose();
				_shutdownCts = null;
			}
		}

		private void ScheduleJobs()
		{
			SchedulingContext context = CreateSchedulingContext();

			// Each job is paired with its snapshot and sorted highest priority first, so
			// higher-priority jobs claim the single transfer, upload and print slots in a pass.
			var jobAndStatePairs = _queue.GetJobs()
				.Select(j => Tuple.Create(j.CreateSnapshotForScheduler(), j))
				.ToImmutableArray()
				.OrderByDescending(j => j, JobPriorityComparer.Singleton)
				.ToImmutableArray();

			_schedulingProcessingLock.EnterWriteLock();
			try
			{
				foreach (var jobAndState in jobAndStatePairs)
				{
					// On shutdown, the pass is abandoned by throwing OperationCanceledException.
					context.CancellationToken.ThrowIfCancellationRequested();
					ScheduleJob(context, jobAndState.Item1, jobAndState.Item2);
				}
			}
			finally
			{
				_schedulingProcessingLock.ExitWriteLock();
			}

			// Deletion is checked on the live job, not the snapshot. A job whose task is still
			// running is only asked to cancel here; it is finalized in a later pass, once it shows
			// up as idle.
			Job[] readyForDeletionJobs = jobAndStatePairs.Where(j => j.Item2.CanBeDeleted).Select(j => j.Item2).ToArray();
			if (readyForDeletionJobs.Any())
			{
				Job[] idleJobs;
				_scheduledTasks.CancelTaskAsync(readyForDeletionJobs, out idleJobs);
				if (idleJobs.Any())
				{
					_queue.FinalizeDeletion(idleJobs);
				}
			}
		}

		/// <summary>
		/// While the queue is paused, every Can* flag stays false, so only abort requests are acted
		/// on.
		/// </summary>
		private SchedulingContext CreateSchedulingContext()
		{
			DriverManagerStateSnapshot driverManagerState = _queue.GetAsyncDriverManagerState(DriverStateDetails.DeviceState | DriverStateDetails.Capabilities);

			SchedulingContext context = new SchedulingContext
			{
				CancellationToken = _shutdownCts.Token,
				IsPaused = _queue.IsPaused
			};

			if (!context.IsPaused)
			{
				context.CanPrint = JobTaskPrint.CanStart(driverManagerState) && _scheduledTasks.CanPrint();
				context.CanProcess = true;
				// Transfers need a remote queue that is online and no transfer or transfer back
				// already running.
				context.CanTransfer = _queue.IsRemote && _queue.IsOnline && _scheduledTasks.CanTransfer();
				context.CanUpload = _scheduledTasks.CanUpload();

				if (context.CanPrint)
				{
					// If the device already has a job loaded, only that job may be printed
					// (checked in ScheduleJob).
					context.PendingPrinting = driverManagerState.DeviceState.Value.LoadedJob;
				}
			}

			return context;
		}

		private static ScheduledTaskType GetScheduledTaskType(JobStateSnapshot jobState)
		{
			// The abort request is checked first, so it wins even over a running stage.
			if (jobState.Status.HasFlag(JobStatus.PendingAbortionRemotely)) return ScheduledTaskType.Abort;

			if (jobState.Status.HasFlag(JobStatus.Retracted)) return ScheduledTaskType.None;

			if (jobState.Status.HasFlag(JobStatus.Aborted)) return ScheduledTaskType.None;

			if (jobState.Status.HasFlag(JobStatus.Deleted)) return ScheduledTaskType.None;

			// Any running stage blocks a new one for this job.
			if ((jobState.Status & (JobStatus.Transferring | JobStatus.Processing | JobStatus.Uploading | JobStatus.Printing)) != 0)
			{
				return ScheduledTaskType.WaitTillProcessing;
			}

			// The next stage is then filtered by locality, so each side of a local/remote pair
			// starts only the stages that belong to it.
			switch (GetNextTask(jobState))
			{
				case JobTaskType.Transfer:
					{
						// Transfer and transfer back are driven only from the local job as seen in
						// the remote queue.
						if (jobState.Locality == JobLocality.LocalJobInRemoteQueue) return ScheduledTaskType.Transfer;
						break;
					}

				case JobTaskType.Process:
					{
						if (jobState.Flags.HasFlag(JobFlag.MassImport))
						{
							// in mass import process the job if
							// 1) if it's processed everywhere
							// 2) or locally processed, but located on the remote
							if (jobState.Locality == JobLocality.All || jobState.Locality == JobLocality.LocalJobInRemoteQueue)
								return ScheduledTaskType.Process;
						}
						else
						{
							// in normal mode process the job if
							// 1) it's locally processed
							// 2) or remotely processed, but located locally
							if (jobState.Locality == JobLocality.All || jobState.Locality == JobLocality.RemoteJobInLocalQueue)
								return ScheduledTaskType.Process;
						}

						break;
					}

				case JobTaskType.TransferBack:
					{
						if (jobState.Locality == JobLocality.LocalJobInRemoteQueue) return ScheduledTaskType.TransferBack;
						break;
					}

				case JobTaskType.Upload:
					{
						// Upload and print run where the job is executed locally.
						if (jobState.Locality == JobLocality.All || jobState.Locality == JobLocality.RemoteJobInLocalQueue)
							return ScheduledTaskType.Upload;
						break;
					}

				case JobTaskType.Print:
					{
						if (jobState.Locality == JobLocality.All || jobState.Locality == JobLocality.RemoteJobInLocalQueue)
							return ScheduledTaskType.Print;
						break;
					}
			}

			return ScheduledTaskType.None;
		}

		private void ScheduleJob(SchedulingContext context, JobStateSnapshot jobState, Job job)
		{
			ScheduledTaskType scheduledTaskType = GetScheduledTaskType(jobState);
			switch (scheduledTaskType)
			{
				case ScheduledTaskType.Process:
					{
						if (context.CanProcess)
						{
							if (_scheduledTasks.CanProcess(job))
							{
								// TryProcessJob allocates processors itself and may start nothing
								// if they are occupied.
								TryProcessJob(job, context.CancellationToken);
							}
						}

						break;
					}
				case ScheduledTaskType.Transfer:
					{
						if (context.CanTransfer)
						{
							var task = new JobTaskTransfer(job);
							_scheduledTasks.RunAsync(task);
							// Stops later jobs in this pass from starting a second transfer.
							context.CanTransfer = false;
						}

						break;
					}
				case ScheduledTaskType.TransferBack:
					{
						if (context.CanTransfer)
						{
							var task = new JobTaskTransferBack(job);
							_scheduledTasks.RunAsync(task);
							context.CanTransfer = false;
						}

						break;
					}
				case ScheduledTaskType.Upload:
					{
						if (context.CanUpload)
						{
							var task = new JobTaskUpload(job);
							_scheduledTasks.RunAsync(task);
							context.CanUpload = false;
						}

						break;
					}
				case ScheduledTaskType.Print:
					{
						if (context.CanPrint)
						{
							// If the device has a loaded job, only that job may print.
							if (context.PendingPrinting == null || context.PendingPrinting == job)
							{
								var task = new JobTaskPrint(job);
								_scheduledTasks.RunAsync(task);
								context.CanPrint = false;
							}
						}

						break;
					}
				case ScheduledTaskType.Abort:
					{
						Job[] idleJobs;
						// PendingCancellation waits silently for the task to end.
						// CancellationRequested logs the start of the abort. NoExecution means
						// nothing is running, so the job is marked aborted; it is logged only when
						// MarkAsAborted returns true.
						switch (_scheduledTasks.CancelTaskAsync(new Job[] {job}, out idleJobs))
						{
							case ScheduledTasks.CancellationStatus.PendingCancellation:
								break;

							case ScheduledTasks.CancellationStatus.CancellationRequested:
								Log.Info("Aborting {0}...", job);

								if (TestHelper.IsEnabled)
									TestHelper.DetectThrombus(context.CancellationToken, "Server", job.Name, "Abort", "Enter");
								break;

							case ScheduledTasks.CancellationStatus.NoExecution:
								if (job.MarkAsAborted())
								{
									Log.Info("Aborted {0}.", job);
								}

								if (TestHelper.IsEnabled)
									TestHelper.DetectThrombus(context.CancellationToken, "Server", job.Name, "Abort", "Exit");
								break;
						}

						break;
					}
				case ScheduledTaskType.None:
				case ScheduledTaskType.WaitTillProcessing:
					break;
				default:
					// Every enum value is handled above.
					throw new NotImplementedException("Unexpected job scheduler task.");
			}
		}

		/// <summary>
		/// Processor allocation and task start happen inside a driver operation. The second lambda
		/// passed with it checks whether the job's processors can process. An Occupied result
		/// starts nothing, and a later pass retries. An Allocated result releases the processors
		/// when the task ends. If starting the task throws after allocation, the processors are
		/// released at once and the exception rethrown. Non-fatal driver errors are stored on the
		/// job with the Pause recovery policy.
		/// </summary>
		private void TryProcessJob(Job job, CancellationToken cancellationToken)
		{
			try
			{
				_queue.ExecuteDriverOperation(operationContext =>
				{
					int operationId;
					ProcessorAllocationResult processorAllocationResult = operationContext.DriverContext.AllocateProcessors(job.ProcessorIds, out operationId);
					if (processorAllocationResult == ProcessorAllocationResult.Occupied)
					{
						return;
					}

					try
					{
						JobTaskProcess task = new JobTaskProcess(job, operationId);
						if (processorAllocationResult == ProcessorAllocationResult.Allocated)
						{
							task.ExecuteAtEnd += () =>
							{
								// Blocks while a scheduling pass holds the write lock.
								_schedulingProcessingLock.EnterReadLock();
								try
								{
									operationContext.DriverContext.ReleaseProcessors(operationId);
								}
								finally
								{
									_schedulingProcessingLock.ExitReadLock();
								}
							};
						}

						_scheduledTasks.RunAsync(task);
					}
					catch when (processorAllocationResult == ProcessorAllocationResult.Allocated)
					{
						operationContext.DriverContext.ReleaseProcessors(operationId);
						throw;
					}
				}, operationContext => operationContext.CanProcess(job.ProcessorIds), cancellationToken);
			}
			catch (Exception exc) when (DriverManager.IsNonFatalException(exc))
			{
				job.SetLastError(TaskHelper.GetBaseException(exc).Message, Job.ErrorRecoveryPolicy.Pause);
			}
		}

		public IEnumerable<JobTask> GenerateTasks(GenerateTaskOptions options)
		{
			String machineName = options.MachineName;
			Guid machineId = options.MachineId;
			// Lazy, so capabilities and processor lists are fetched only by branches that use
			// them. None is the thread-safety mode because they are read on this thread.
			Lazy<DriverCapabilities> affiliatedCapabilities = new Lazy<DriverCapabilities>(() => _queue.GetLocalCapabilities(), LazyThreadSafetyMode.None);
			Lazy<IEnumerable<ProcessorInformationDto>> affiliatedProcessors = new Lazy<IEnumerable<ProcessorInformationDto>>(() => _queue.GetLocalProcessors(), LazyThreadSafetyMode.None);

			List<JobTask> tasks = new List<JobTask>();
			if (_queue.IsRemote)
			{
				// Example: a remote queue, not process-only, processed remotely, with a first
				// processor that takes input and a remote side that can upload and print, yields
				// Transfer (local), Process (remote), Upload (remote), Print (remote).
				Lazy<String> remoteMachineName = new Lazy<String>(() => _queue.Synchronizer.GetRemoteServiceInformation().MachineName, LazyThreadSafetyMode.None);
				Lazy<Guid> remoteMachineId = new Lazy<Guid>(() => _queue.Synchronizer.GetRemoteServiceInformation().MachineId, LazyThreadSafetyMode.None);
				Lazy<DriverCapabilities> remoteCapabilities = new Lazy<DriverCapabilities>(() => _queue.GetRemoteCapabilities(), LazyThreadSafetyMode.None);
				Lazy<IEnumerable<ProcessorInformationDto>> remoteProcessors = new Lazy<IEnumerable<ProcessorInformationDto>>(() => _queue.GetRemoteProcessors(), LazyThreadSafetyMode.None);

				if (options.ProcessOnly)
				{
					if (options.ProcessLocally)
					{
						tasks.Add(new JobTask(JobTaskType.Process, machineName, machineId));
					}
					else
					{
						// Single throws if the processor id is missing or duplicated, and First
						// throws on an empty ProcessorIds.
						if (remoteProcessors.Value.Single(p => p.Id == options.ProcessorIds.First()).InputFormatId != ProcessorInputFormat.None)
						{
							tasks.Add(new JobTask(JobTaskType.Transfer, machineName, machineId));
						}

						tasks.Add(new JobTask(JobTaskType.Process, remoteMachineName.Value, remoteMachineId.Value));

						// Transfer back is added only when the last processor produces output.
						if (remoteProcessors.Value.Single(p => p.Id == options.ProcessorIds.Last()).OutputFormatId != ProcessorInputFormat.None)
						{
							tasks.Add(new JobTask(JobTaskType.TransferBack, machineName, machineId));
						}
					}
				}
				else
				{
					if (options.ProcessLocally)
					{
						tasks.Add(new JobTask(JobTaskType.Process, machineName, machineId));

						// A locally processed job for a remote queue is transferred after
						// processing when there is output to send.
						if (affiliatedProcessors.Value.Single(p => p.Id == options.ProcessorIds.Last()).OutputFormatId != ProcessorInputFormat.None)
						{
							tasks.Add(new JobTask(JobTaskType.Transfer, machineName, machineId));
						}
					}
					else
					{
						if (remoteProcessors.Value.Single(p => p.Id == options.ProcessorIds.First()).InputFormatId != ProcessorInputFormat.None)
						{
							tasks.Add(new JobTask(JobTaskType.Transfer, machineName, machineId));
						}

						tasks.Add(new JobTask(JobTaskType.Process, remoteMachineName.Value, remoteMachineId.Value));
					}

					if (remoteCapabilities.Value.CanUpload)
					{
						tasks.Add(new JobTask(JobTaskType.Upload, remoteMachineName.Value, remoteMachineId.Value));
					}

					if (remoteCapabilities.Value.CanPrint || remoteCapabilities.Value.CanMonitor)
					{
						tasks.Add(new JobTask(JobTaskType.Print, remoteMachineName.Value, remoteMachineId.Value));
					}
				}
			}
			else
			{
				if (options.ProcessOnly)
				{
					tasks.Add(new JobTask(JobTaskType.Process, machineName, machineId));
				}
				else
				{
					tasks.Add(new JobTask(JobTaskType.Process, machineName, machineId));

					if (affiliatedCapabilities.Value.CanUpload)
					{
						tasks.Add(new JobTask(JobTaskType.Upload, machineName, machineId));
					}

					if (affiliatedCapabilities.Value.CanPrint || affiliatedCapabilities.Value.CanMonitor)
					{
						tasks.Add(new JobTask(JobTaskType.Print, machineName, machineId));
					}
				}
			}

			return tasks;
		}

		public static JobTaskType GetCurrentTask(JobStateSnapshot jobState)
		{
			var currentTask = JobTaskType.None;
			// Running flags are checked in the order Print, Upload, Process, Transfer, so the
			// later stage wins if several are set.
			if (jobState.Status.HasFlag(JobStatus.Printing))
			{
				// printing
				currentTask = JobTaskType.Print;
			}
			else if (jobState.Status.HasFlag(JobStatus.Uploading))
			{
				// uploading
				currentTask = JobTaskType.Upload;
			}
			else if (jobState.Status.HasFlag(JobStatus.Processing))
			{
				// processing 
				currentTask = JobTaskType.Process;
			}
			else if (jobState.Status.HasFlag(JobStatus.Transferring))
			{
				// A transfer of an already processed job is a forward transfer in mass import and
				// a transfer back otherwise.
				if (jobState.Status.HasFlag(JobStatus.Processed))
				{
					if (jobState.Flags.HasFlag(JobFlag.MassImport))
					{
						currentTask = JobTaskType.Transfer;
					}
					else
					{
						currentTask = JobTaskType.TransferBack;
					}
				}
				else
				{
					// transfer
					currentTask = JobTaskType.Transfer;
				}
			}

			return currentTask;
		}

		/// <summary>
		/// Scans the task list from the end and stops at the first stage whose completion flag is
		/// set; the last unfinished stage seen is the next task. Example: for [Transfer, Process,
		/// Print] with only Transfered set, i=2 gives Print, i=1 gives Process, and i=0 breaks, so
		/// Process is returned. A fully completed or empty list returns None.
		/// </summary>
		public static JobTaskType GetNextTask(JobStateSnapshot jobState)
		{
			JobTaskType nextTask = JobTaskType.None;
			for (int i = jobState.Tasks.Length - 1; i >= 0; --i)
			{
				bool pending = false;
				switch (jobState.Tasks[i])
				{
					case JobTaskType.Transfer:
						pending = jobState.Status.HasFlag(JobStatus.Transfered);
						break;
					case JobTaskType.Process:
						pending = jobState.Status.HasFlag(JobStatus.Processed);
						break;
					case JobTaskType.TransferBack:
						pending = jobState.Status.HasFlag(JobStatus.TransferedBack);
						break;
					case JobTaskType.Upload:
						pending = jobState.Status.HasFlag(JobStatus.UploadedAsync);
						break;
					case JobTaskType.Print:
						pending = jobState.Status.HasFlag(JobStatus.PrintingOrProductionStarted);
						break;
					default:
						throw new NotImplementedException("Unexpected job task type.");
				}

				if (pending) break;
				nextTask = jobState.Tasks[i];
			}

			return nextTask;
		}
	}
}
