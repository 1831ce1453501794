/*
 * Notifies that a device was removed and carries only its id. GetDto returns a DTO for the first
 * DeviceRemoved filter that matches the device, or null if none matches. Listeners need the
 * server-wide View right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService {
  internal sealed class DeviceRemovedNotification : NotificationBase {
    #region Methods

    public DeviceRemovedNotification(Device device)
    {
      // Only the id is kept; the device object is not referenced afterward.
      _deviceId = device.Id;
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      foreach(var filter in filters.OfType<DeviceRemovedNotificationFilterDto>()) {
        // Filters are tried in order, and the first match ends the search.
        if (filter.MatchesDevice(_deviceId)) {
          var dto = new DeviceRemovedNotificationDto {
            DeviceId = _deviceId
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
    #endregion
  }
}
