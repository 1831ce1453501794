/*
 * Carries an added job to listeners, built either from a local job or from a remote server's
 * notification DTO. GetDto answers the first added-job filter that matches the queue and passes
 * the visibility checks. CanBeNotified checks job rights for a local job and queue rights
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Print3dService {
  internal sealed class JobAddedNotification : NotificationBase {
    #region Methods

    public JobAddedNotification(Job job)
    {
      _queue = job.Queue;
      _job = job;
      _jobId = job.Id;
      _jobDto = job.ToDto();
    }

    /// <summary>
    /// Passes on a job added on the remote server of the queue.
    /// </summary>
    public JobAddedNotification(Queue queue, JobAddedNotificationDto dto)
    {
      // A remote job leaves _job null, so CanViewJob checks queue view rights instead of job
      // rights.
      _queue = queue;
      _jobId = dto.JobId;
      _jobDto = dto.Job;
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      foreach(var filter in filters.OfType<JobAddedNotificationFilterDto>()) {
        // If the job DTO is null, IsJobVisible counts the job as visible.
        if (filter.MatchesQueue(_queue.Id) && IsJobVisible(_jobDto, filter.IncludeNonBrowsable, filter.ExcludedSubmitMachineId)) {
          var dto = new JobAddedNotificationDto {
            QueueId = _queue.Id,
            JobId = _jobId,
            Job = filter.IncludeDto ? _jobDto : null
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
    #endregion
  }
}
