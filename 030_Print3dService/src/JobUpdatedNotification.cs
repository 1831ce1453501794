/*
 * Carries a job update, with the job's status before the update, to listeners. It is built either
 * from a local job and its old status or from a remote server's notification DTO. GetDto answers
 * the first updated-job filter matching queue, job and visibility, and CanBeNotified checks job
 * rights locally and queue rights for remote jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Print3dService {
  using Zendeno;

  internal sealed class JobUpdatedNotification : NotificationBase {
    #region Methods

    public JobUpdatedNotification(Job job, JobStatus oldJobStatus)
    {
      _queue = job.Queue;
      _job = job;
      _jobId = job.Id;
      _jobDto = job.ToDto();
      _oldJobStatus = oldJobStatus;
    }

    /// <summary>
    /// Passes on a job updated on the remote server of the queue.
    /// </summary>
    public JobUpdatedNotification(Queue queue, JobUpdatedNotificationDto dto)
    {
      // No local job is kept here, so CanViewJob falls back to queue view rights.
      _queue = queue;
      _jobId = dto.JobId;
      _jobDto = dto.Job;
      _oldJobStatus = dto.OldJobStatus;
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      foreach(var filter in filters.OfType<JobUpdatedNotificationFilterDto>()) {
        if (filter.MatchesQueue(_queue.Id) && filter.MatchesJob(_jobId)
          && IsJobVisible(_jobDto, filter.IncludeNonBrowsable, filter.ExcludedSubmitMachineId)) {
          // The old status is sent even when the filter leaves out the job DTO.
          var dto = new JobUpdatedNotificationDto {
            QueueId = _queue.Id,
            JobId = _jobId,
            Job = filter.IncludeDto ? _jobDto : null,
            OldJobStatus = _oldJobStatus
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
    private readonly JobDto _jobDto;
    private readonly JobStatus _oldJobStatus;
    #endregion
  }
}
