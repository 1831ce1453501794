/*
 * Notifies that a device was added, capturing the device's id and its DTO when the notification is
 * created. Listeners need the server-wide View right. GetDto returns a DTO when at least one
 * DeviceAdded filter is present, otherwise null; the first such filter decides whether the device
 * DTO is included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService {
  internal sealed class DeviceAddedNotification : NotificationBase {
    #region Methods

    public DeviceAddedNotification(Device device)
    {
      _deviceId = device.Id;
      // The DTO is the one ToDto returned at construction.
      _deviceDto = device.ToDto();
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      // Any listener of added objects matches; the first filter decides on the DTO.
      var filter = filters.OfType<DeviceAddedNotificationFilterDto>().FirstOrDefault();
      if (filter != null) {
        var dto = new DeviceAddedNotificationDto {
          DeviceId = _deviceId,
          Device = filter.IncludeDto ? _deviceDto : null
        };
        ((NotificationBaseDto)dto).Timestamp = Timestamp;
        return dto;
      }

      return null;
    }

    public override bool CanBeNotified(ISecurityContext context, WindowsIdentity listener)
    {
      // The check is on server rights, not on any queue.
      return context.AccessCheck(ServerRights.View, AccessCheckOptions.None, listener);
    }

    #endregion

    #region Privates
    private readonly Guid _deviceId;
    private readonly DeviceDto _deviceDto;
    #endregion
  }
}
