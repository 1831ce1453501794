/*
 * Carries a driver update to listeners with server view rights. The driver's id and DTO are taken
 * once at construction and sent for the first updated-driver filter that matches the driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService {
  internal sealed class DriverUpdatedNotification : NotificationBase {
    #region Methods

    public DriverUpdatedNotification(Driver driver)
    {
      _driverId = driver.Id;
      _driverDto = driver.ToDto();
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      foreach(var filter in filters.OfType<DriverUpdatedNotificationFilterDto>()) {
        if (filter.MatchesDriver(_driverId)) {
          // The filter's IncludeDto decides whether the driver DTO is sent; the id is always sent.
          var dto = new DriverUpdatedNotificationDto {
            DriverId = _driverId,
            Driver = filter.IncludeDto ? _driverDto : null
          };
          ((NotificationBaseDto)dto).Timestamp = Timestamp;
          return dto;
        }
      }

      // Null tells the caller that none of this listener's filters matched.
      return null;
    }

    public override bool CanBeNotified(ISecurityContext context, WindowsIdentity listener)
    {
      return context.AccessCheck(ServerRights.View, AccessCheckOptions.None, listener);
    }

    #endregion

    #region Privates
    private readonly Guid _driverId;
    private readonly DriverDto _driverDto;
    #endregion
  }
}
