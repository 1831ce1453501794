using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

#if !NETFRAMEWORK
#endif

namespace Print3dService {
  internal static class QueueServerSynchronizer {
    #region Methods
    public static QueueSynchronizationSnapshot Synchronize(Queue queue, QueueSyncDto context)
    {
      var jobs = new List<Job.SynchronizationSnapshot>();

      var localJobs = context.MachineId != Guid.Empty ? queue.GetJobs().Where(j => j.SubmitMachineId == context.MachineId).ToArray() : queue.GetJobs();

      var access = queue.GetAccessControl();

      foreach(var jobDto in context.ChangedJobs) {
        var j = localJobs.FirstOrDefault(a => a.Id == jobDto.Id);
        if (j == null) {
          if (jobDto.Changes.HasFlag(JobSyncChange.JobMoved)) {
            queue.AddRemoteJob(Job.CreateRemoteReplica(queue, jobDto));
          }
          
          continue;
        }

        if (!context.ServiceInformation.HasJobPriority) {
          jobDto.Priority = j.Priority;
        }

        try {
          j.Synchronize(jobDto, access);
        } catch (ObjectNotFoundException ex) when (ex.ObjectId == j.Id) {
          continue;
        }
        

        Job.SynchronizationSnapshot snapshot;
        if (j.CreateSynchronizationSnapshot(out snapshot) == Job.CreateSnapshotStatus.Created) {
          jobs.Add(snapshot);
        }
      }

      foreach(var jobId in context.UnchangedJobs) {
        var j = localJobs.FirstOrDefault(a => a.Id == jobId);
        Job.SynchronizationSnapshot snapshot;
        if (j != null && j.CreateSynchronizationSnapshot(out snapshot) == Job.CreateSnapshotStatus.Created) {
          jobs.Add(snapshot);
        }
      }

      // There shouldn't be any orphaned jobs when there is no machine ID
      if (context.MachineId != Guid.Empty && !((IObjectContext)queue).Configuration.KeepOrphanedJobs) {
        var orphanedJobs = localJobs.Where(
          j => 
            !context.ChangedJobs.Any(a => a.Id == j.Id) &&
            !context.UnchangedJobs.Contains(j.Id)
        );

        foreach(var orphanedJob in orphanedJobs) {
          ((IObjectContext)queue).Log.Warning("Detected orphaned {0} created by {1} on {2} at {3}.", orphanedJob, orphanedJob.SubmitterName, orphanedJob.SubmitMachineName, orphanedJob.SubmitUtcTime.ToLocalTime());

          orphanedJob.MarkForDeletion(true);
        }
      }

      return new QueueSynchronizationSnapshot(jobs);
    }
    #endregion
  }

  internal sealed class QueueSynchronizationSnapshot {
    public QueueSynchronizationSnapshot(List<Job.SynchronizationSnapshot> jobs)
    {
      _jobs = jobs;
    }

    #region Properties
    public bool AnyChanges => 
      _jobs.Any();
    #endregion

    #region Methods

    public void ConfirmSynchronized()
    {
      foreach(var job in _jobs) {
        job.ConfirmSynchronized();
      }
    }

    #endregion

    #region Properties
    /// <summary>
    /// All jobs affected by this snapshot
    /// </summary>
    public JobSyncDto[] JobDtos =>
      _jobs.Select(j => j.Dto).ToArray();

    #endregion

    #region Privates
    private readonly List<Job.SynchronizationSnapshot> _jobs;
    #endregion
  }
}
