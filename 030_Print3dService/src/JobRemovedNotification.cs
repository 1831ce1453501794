/*
 * Carries a removed job's id to listeners, built from a local job or from a remote server's
 * notification DTO. From a local job only browsability and the submitting machine are kept, which
 * is what the visibility check in GetDto needs. GetDto answers the first removed-job filter
 * matching queue, job and visibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Print3dService {
  internal sealed class JobRemovedNotification : NotificationBase {
    #region Methods

    public JobRemovedNotification(Job job)
    {
      _queue = job.Queue;
      _job = job;
      _jobId = job.Id;
      _nonBrowsable = job.IsNonBrowsable;
      _submitMachineId = job.SubmitMachineId;
    }

    /// <summary>
    /// Passes on a job removed on the remote server of the queue.
    /// </summary>
    public JobRemovedNotification(Queue queue, JobRemovedNotificationDto dto)
    {
      // Here _nonBrowsable stays false and _submitMachineId stays Guid.Empty. A remote removal
      // therefore passes every visibility check: a set excluded machine id differs from
      // Guid.Empty, and an unset one passes anyway.
      _queue = queue;
      _jobId = dto.JobId;
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      foreach(var filter in filters.OfType<JobRemovedNotificationFilterDto>()) {
        if (filter.MatchesQueue(_queue.Id) && filter.MatchesJob(_jobId)
          && IsJobVisible(_nonBrowsable, _submitMachineId, filter.IncludeNonBrowsable, filter.ExcludedSubmitMachineId)) {
          var dto = new JobRemovedNotificationDto {
            QueueId = _queue.Id,
            JobId = _jobId
          };
          ((NotificationBaseDto)dto).Timestamp = Timestamp;
          return dto;
        }
      }

      return null;
    }

    public override bool CanBeNotified(ISecurityContext context, WindowsIdentity listener)
    {
      return CanViewJob(context, _queue, _job, listener);
    }

    #endregion

    #region Privates
    private readonly Queue _queue;
    private readonly Job _job;
    private readonly Guid _jobId;
    private readonly bool _nonBrowsable;
    private readonly Guid _submitMachineId;
    #endregion
  }
}
