/*
 * Carries the id of a removed driver to listeners with server view rights. Only the id is kept and
 * sent, so the message never holds a driver DTO; it goes to the first removed-driver filter that
 * matches the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService {
  internal sealed class DriverRemovedNotification : NotificationBase {
    #region Methods

    public DriverRemovedNotification(Driver driver)
    {
      _driverId = driver.Id;
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      // The first matching filter wins, and later filters are not consulted.
      foreach(var filter in filters.OfType<DriverRemovedNotificationFilterDto>()) {
        if (filter.MatchesDriver(_driverId)) {
          var dto = new DriverRemovedNotificationDto {
            DriverId = _driverId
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
    private readonly Guid _driverId;
    #endregion
  }
}
