using System;
using System.Collections.Generic;
using System.Linq;

#if !NETFRAMEWORK
#endif

using System.Security.Principal;

namespace Print3dService {
  using Zendeno;

  internal sealed class ControlDriverResourceNotification : NotificationBase {
    #region Methods

    public ControlDriverResourceNotification(Guid requestId, string report)
    {
      _requestId = requestId;
      _report = report;
    }

    public override NotificationBaseDto GetDto(IEnumerable<NotificationFilterBaseDto> filters)
    {
      foreach(var filter in filters.OfType<ControlDriverResourceNotificationFilterDto>()) {

        if (filter.RequestId == _requestId) {
          var dto = new ControlDriverResourceNotificationDto {
            Report = _report,
            RequestId = _requestId
          };
          ((NotificationBaseDto)dto).Timestamp = Timestamp;
          return dto;
        }
      }

      return null;
    }

    public override bool CanBeNotified(ISecurityContext context, WindowsIdentity listener)
    {
      // Anyone can listen to this notification 
      // however the other side filters the notification
      // to only make the process that wants the notification recieving it.

      return true;
    }

    #endregion

    #region Privates
    private readonly Guid _requestId;
    private readonly string _report;
    #endregion
  }
}
