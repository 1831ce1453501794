/*
 * Wraps an object's security descriptor in an ObjectSecurity, using TRights as its rights type.
 * Query fetches the SDDL string from the service and parses it; Update serializes the descriptor
 * back. Queue and job ids select the object; Manager passes Guid.Empty for both to mean the
 * server.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// The security descriptor of a server, queue or job, read from and written to the service in SDDL form.
    /// </summary>
    internal sealed class RightsSecurity<TRights> : ObjectSecurity<TRights>
        where TRights : struct
    {
        RightsSecurity(string sddl)
            : base(false, ResourceType.Unknown)
        {
            SetSecurityDescriptorSddlForm(sddl);
        }

        internal static RightsSecurity<TRights> Query(Manager manager, Guid queueId, Guid jobId)
        {
            var request = new QueryObjectSecurityParameters { QueueId = queueId, JobId = jobId };
            // Begin and End run back to back, so this blocks; a result of another type makes the
            // cast throw InvalidCastException.
            var response = manager.Connection.Call(service => (QueryObjectSecurityResult)service.EndControlServer(service.BeginControlServer(request, null, null)));
            return new RightsSecurity<TRights>(response.SecurityDescriptor);
        }

        internal static void Update(Manager manager, Guid queueId, Guid jobId, ObjectSecurity security)
        {
            // For an ObjectSecurity not built here, nothing is known about what changed, so all
            // four sections are sent as modified.
            var rightsSecurity = security as RightsSecurity<TRights>;
            var request = new UpdateObjectSecurityParameters
            {
                QueueId = queueId,
                JobId = jobId,
                SecurityDescriptor = security.GetSecurityDescriptorSddlForm(AccessControlSections.All),
                GroupModified = rightsSecurity?.GroupModified ?? true,
                OwnerModified = rightsSecurity?.OwnerModified ?? true,
                AccessRulesModified = rightsSecurity?.AccessRulesModified ?? true,
                AuditRulesModified = rightsSecurity?.AuditRulesModified ?? true,
            };
            manager.Connection.Call(service => service.EndControlServer(service.BeginControlServer(request, null, null)));
        }
    }
}
