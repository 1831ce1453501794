/*
 * Access checks for server, queue and job rights against a Windows identity, each taking the
 * desired rights and options and returning a bool.
 */
using System.Security.Principal;
using Nordeno.Security;

namespace Print3dService
{
   internal interface ISecurityContext
   {
      bool AccessCheck(ServerRights desiredRights, AccessCheckOptions options, WindowsIdentity userIdentity);
      bool AccessCheck(Queue queue, QueueRights desiredRights, AccessCheckOptions options, WindowsIdentity userIdentity);
      bool AccessCheck(Job job, JobRights desiredRights, AccessCheckOptions options, WindowsIdentity userIdentity);
   }
}
