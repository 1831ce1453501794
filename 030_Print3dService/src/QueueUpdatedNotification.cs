/*
 * Captures a queue's id, browsability and DTO when created. It then builds a per-listener
 * notification DTO from the first matching filter, and lets only listeners with View rights on the
 * queue receive it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService {
  internal sealed class QueueUpdatedNotification : NotificationBase {
    #region Methods

    public QueueUpdatedNotification(Queue queue)
    {
      _queue = queue;
      _queueId = queue.Id;
      _isBrowsable = queue.IsBrowsable;
      _queueDto = queue.ToDto();
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      // The first filter that matches the queue and allows its browsability wins, and null is
      // returned when no filter does. The queue DTO is included only when that filter asks for it.
      foreach(var filter in filters.OfType<QueueUpdatedNotificationFilterDto>()) {
        if (filter.MatchesQueue(_queueId) && (filter.IncludeNonBrowsable || _isBrowsable)) {
          var dto = new QueueUpdatedNotificationDto {
            QueueId = _queueId,
            Queue = filter.IncludeDto ? _queueDto : null
          };
          ((NotificationBaseDto)dto).Timestamp = Timestamp;
          return dto;
        }
      }

      return null;
    }

    public override bool CanBeNotified(ISecurityContext context, WindowsIdentity listener)
    {
      return context.AccessCheck(_queue, QueueRights.View, AccessCheckOptions.None, listener);
    }

    #endregion

    #region Privates
    private readonly Queue _queue;
    private readonly Guid _queueId;
    private readonly bool _isBrowsable;
    private readonly QueueDto _queueDto;
    #endregion
  }
}
