/*
 * Carries a newly added driver to listeners, taking its id and DTO at construction. Listeners need
 * server view rights, and the message goes to any listener with at least one driver-added filter,
 * whatever driver that filter names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService {
  internal sealed class DriverAddedNotification : NotificationBase {
    #region Methods

    public DriverAddedNotification(Driver driver)
    {
      _driverId = driver.Id;
      _driverDto = driver.ToDto();
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      // Any listener of added objects matches; the first filter decides on the DTO.
      var filter = filters.OfType<DriverAddedNotificationFilterDto>().FirstOrDefault();
      // When the listener has no driver-added filter, GetDto returns null and no message is sent
      // to it.
      if (filter != null) {
        var dto = new DriverAddedNotificationDto {
          DriverId = _driverId,
          Driver = filter.IncludeDto ? _driverDto : null
        };
        ((NotificationBaseDto)dto).Timestamp = Timestamp;
        return dto;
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
    private readonly DriverDto _driverDto;
    #endregion
  }
}
