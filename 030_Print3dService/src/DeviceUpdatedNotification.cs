/*
 * Carries a device update to listeners. The constructor takes the device's id and DTO,
 * CanBeNotified admits listeners with server view rights, and GetDto builds the message for the
 * first device-updated filter that matches this device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService {
  internal sealed class DeviceUpdatedNotification : NotificationBase {
    #region Methods

    public DeviceUpdatedNotification(Device device)
    {
      _deviceId = device.Id;
      _deviceDto = device.ToDto();
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      // Filters of other notification types are skipped. When no filter matches, GetDto returns
      // null and this listener gets nothing for this notification.
      foreach(var filter in filters.OfType<DeviceUpdatedNotificationFilterDto>()) {
        if (filter.MatchesDevice(_deviceId)) {
          var dto = new DeviceUpdatedNotificationDto {
            DeviceId = _deviceId,
            Device = filter.IncludeDto ? _deviceDto : null
          };
          ((NotificationBaseDto)dto).Timestamp = Timestamp;
          return dto;
        }
      }

      return null;
    }

    public override bool CanBeNotified(ISecurityContext context, WindowsIdentity listener)
    {
      return context.AccessCheck(ServerRights.View, AccessCheckOptions.None, listener);
    }

    #endregion

    #region Privates
    private readonly Guid _deviceId;
    private readonly DeviceDto _deviceDto;
    #endregion
  }
}
