/*
 * A notification that builds its DTO from filters and decides, through a security context, whether
 * a listener may receive it.
 */
using System.Collections.Generic;
using System.Security.Principal;

namespace Print3dService
{
   internal interface INotification
   {
      NotificationBaseDto       GetDto(IEnumerable<NotificationFilterBaseDto> filters);
      bool                      CanBeNotified(ISecurityContext context, WindowsIdentity listener);
   }
}
