using System;
using System.Collections.Generic;
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService {
  using Zendeno;

  /// <summary>
  /// A notification the service queues for its listeners: each listener gets the DTO its filters select.
  /// </summary>
  internal abstract class NotificationBase : INotification {
    #region Methods

    public abstract NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters);

    public abstract bool CanBeNotified(ISecurityContext context, WindowsIdentity listener);

    /// <summary>
    /// Tells whether a job passes a filter's browsability and submitting machine conditions.
    /// </summary>
    protected static bool IsJobVisible(bool nonBrowsable, Guid submitMachineId, bool includeNonBrowsable, Guid excludedSubmitMachineId)
    {
      return (includeNonBrowsable || !nonBrowsable)
        && (excludedSubmitMachineId == Guid.Empty || excludedSubmitMachineId != submitMachineId);
    }

    protected static bool IsJobVisible(JobDto job, bool includeNonBrowsable, Guid excludedSubmitMachineId)
    {
      return job == null || IsJobVisible(job.Flags.HasFlag(JobFlag.InvisibleToUI), job.SubmitMachineId, includeNonBrowsable, excludedSubmitMachineId);
    }

    /// <summary>
    /// A local job is seen by who may view it; a job of a remote server by who may view its queue.
    /// </summary>
    protected static bool CanViewJob(ISecurityContext context, Queue queue, Job job, WindowsIdentity listener)
    {
      return job != null
        ? context.AccessCheck(job, JobRights.View, AccessCheckOptions.None, listener)
        : context.AccessCheck(queue, QueueRights.View, AccessCheckOptions.None, listener);
    }

    #endregion

    #region Properties
    public DateTime Timestamp { get; } = DateTime.UtcNow;
    #endregion
  }
}
