/*
 * Notifies a new state of a queue's device. A filter matches when it accepts both the queue id and
 * the device id, and either allows non-browsable queues or the queue is browsable. The first
 * matching filter decides whether the state DTO is included; with no match, GetDto returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService {
  internal sealed class DeviceStateChangedNotification : NotificationBase {
    #region Methods

    public DeviceStateChangedNotification(Queue queue, DeviceStateDto deviceState)
    {
      _queue = queue;
      // A queue without a device gives Guid.Empty, so filters are matched against Guid.Empty.
      _deviceId = queue.Device?.Id ?? Guid.Empty;
      // Browsability is read once here, while the queue id is read from the queue each time GetDto
      // runs.
      _isBrowsable = queue.IsBrowsable;
      _deviceState = deviceState;
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      foreach(var filter in filters.OfType<DeviceStateChangedNotificationFilterDto>()) {
        if (filter.MatchesQueue(_queue.Id) && filter.MatchesDevice(_deviceId)
          && (filter.IncludeNonBrowsable || _isBrowsable)) {
          var dto = new DeviceStateChangedNotificationDto {
            QueueId = _queue.Id,
            DeviceId = _deviceId,
            DeviceState = filter.IncludeDto ? _deviceState : null
          };
          ((NotificationBaseDto)dto).Timestamp = Timestamp;
          return dto;
        }
      }

      return null;
    }

    public override bool CanBeNotified(ISecurityContext context, WindowsIdentity listener)
    {
      // Access is checked against this queue's View right, not the server's.
      return context.AccessCheck(_queue, QueueRights.View, AccessCheckOptions.None, listener);
    }

    #endregion

    #region Privates
    private readonly Queue _queue;
    private readonly Guid _deviceId;
    private readonly bool _isBrowsable;
    private readonly DeviceStateDto _deviceState;
    #endregion
  }
}
