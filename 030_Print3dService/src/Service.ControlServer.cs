/*
 * Runs the service's server-control requests. A Begin/End pair runs ControlServer through
 * InvokeAsync and EndInvoke. ControlServer picks a handler by the runtime type of the parameters
 * and demands server, queue or job rights either there or inside the handler. The handlers probe
 * write access to a directory, read or change the driver-host credentials in
 * DriverHostCredentialVault, list drivers, start or stop drivers on chosen queues, apply driver
 * and filter-driver updates, and read or write security descriptors. The shared state is
 * _objectManager, _configuration.Storage and the credential vault.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using Nordeno.Security;

namespace Print3dService
{
    internal sealed partial class Service
    {
        #region Server control

        /// <summary>
        /// The caller passes the returned IAsyncResult to EndControlServer, which gets the
        /// ControlServerResult through EndInvoke with that type.
        /// </summary>
        public IAsyncResult BeginControlServer(ControlServerParameters request, AsyncCallback callback, object state)
        {
            return InvokeAsync(() => ControlServer(request), callback, state);
        }

        public ControlServerResult EndControlServer(IAsyncResult asyncResult) => EndInvoke<ControlServerResult>(asyncResult);

        private ControlServerResult ControlServer(ControlServerParameters request)
        {
            // Rights are checked in one of two places. CheckAccess, QueryHealth and UpdateDriver
            // are guarded in this switch; the other cases demand their rights inside their
            // handlers. A null request reaches default, and its message then ends with an empty
            // name.
            switch (request)
            {
                case CheckAccessParameters p:
                    DemandServer(ServerRights.Manage);
                    return CheckAccess(p);
                case ConfigureDriverHostParameters p:
                    return ConfigureDriverHost(p);
                case QueryDriverParameters p:
                    return QueryDriver(p);
                case QueryHealthParameters p:
                    DemandServer(ServerRights.View);
                    return QueryHealth(p);
                case QueryObjectSecurityParameters p:
                    return QueryObjectSecurity(p);
                case StartDriverParameters p:
                    // GetDriverQueues demands the rights itself: queue Manage when a queue id is
                    // given, server Manage otherwise.
                    foreach (var queue in GetDriverQueues(p.QueueId, p.DriverId))
                        queue.StartDriver(Queue.StartReason.Created);
                    return ControlServerResult.Empty;
                case StopDriverParameters p:
                    foreach (var queue in GetDriverQueues(p.QueueId, p.DriverId))
                        queue.StopDriver(Queue.StopReason.Shutdown);
                    return ControlServerResult.Empty;
                case UpdateDriverParameters p:
                    // Manage is demanded once, before any command runs. The commands run in order
                    // and nothing here undoes them, so if a later command throws, the earlier ones
                    // stay applied.
                    DemandServer(ServerRights.Manage);
                    foreach (var command in p.Commands)
                        UpdateDriver(command);
                    return ControlServerResult.Empty;
                case UpdateObjectSecurityParameters p:
                    UpdateObjectSecurity(p);
                    return ControlServerResult.Empty;
                default:
                    throw new NotSupportedException("Unknown server control: " + request?.GetType().Name);
            }
        }

        /// <summary>
        /// Probes write access. It creates the directory, which also succeeds when the directory
        /// already exists, then writes and deletes an empty file. Only the four caught exception
        /// types become MayModifyDirectoryError; any other exception propagates. With a null path,
        /// the result is empty.
        /// </summary>
        private static CheckAccessResult CheckAccess(CheckAccessParameters request)
        {
            var result = new CheckAccessResult();
            if (request.MayModifyDirectoryPath != null)
            {
                try
                {
                    // A fresh Guid for the name keeps the probe from hitting an existing file.
                    var probe = Path.Combine(Directory.CreateDirectory(request.MayModifyDirectoryPath).FullName, Guid.NewGuid() + ".tmp");
                    File.WriteAllBytes(probe, Array.Empty<byte>());
                    File.Delete(probe);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    result.MayModifyDirectoryError = e.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets or sets the accounts the driver hosts run under: the default one, per driver and per queue.
        /// </summary>
        private ConfigureDriverHostResult ConfigureDriverHost(ConfigureDriverHostParameters request)
        {
            // Manage is required even when QueryOnly is set; QueryOnly only skips the changes, and
            // the current state is still returned.
            DemandServer(ServerRights.Manage);
            if (!request.QueryOnly)
            {
                // A credential without an encrypted part is passed to the vault as null.
                Func<ObjectCredential, System.Net.NetworkCredential> decrypt = c => c.EncryptedCredential != null ? CredentialHelper.DecryptCredential(c.EncryptedCredential) : null;
                // A null DefaultCredential leaves the default alone; null driver or queue arrays
                // are treated as empty.
                if (request.DefaultCredential != null)
                    DriverHostCredentialVault.ChangeCredential(decrypt(request.DefaultCredential.Value));
                foreach (var credential in request.DriverCredentials ?? Array.Empty<ObjectCredential>())
                    DriverHostCredentialVault.ChangeCredentialForDriver(credential.ObjectId, decrypt(credential));
                foreach (var credential in request.QueueCredentials ?? Array.Empty<ObjectCredential>())
                    DriverHostCredentialVault.ChangeCredentialForQueue(credential.ObjectId, decrypt(credential));
            }

            // encrypt gives null when there is no credential, so the Where clauses drop those
            // objects. For example, with three drivers of which only one has its own credential,
            // DriverCredentials holds one entry. The default credential carries Guid.Empty as its
            // ObjectId.
            Func<Guid, System.Net.NetworkCredential, ObjectCredential?> encrypt = (id, c) => c != null ? new ObjectCredential { ObjectId = id, EncryptedCredential = CredentialHelper.EncryptCredential(c) } : (ObjectCredential?)null;
            return new ConfigureDriverHostResult
            {
                DefaultCredential = encrypt(Guid.Empty, DriverHostCredentialVault.GetCredential()),
                DriverCredentials = _objectManager.Drivers.Select(d => encrypt(d.Id, DriverHostCredentialVault.GetCredentialForDriver(d.Id))).Where(c => c != null).Select(c => c.Value).ToArray(),
                QueueCredentials = _objectManager.Queues.Select(q => encrypt(q.Id, DriverHostCredentialVault.GetCredentialForQueue(q.Id))).Where(c => c != null).Select(c => c.Value).ToArray(),
            };
        }

        /// <summary>
        /// Gets the installed drivers (those of a queue when given) with their details, their runtime information in the same order.
        /// </summary>
        private QueryDriverResult QueryDriver(QueryDriverParameters request)
        {
            // A given queue also needs queue View; its drivers come from the queue's driver
            // manager state, read without details.
            DemandServer(ServerRights.View);
            var result = new QueryDriverResult();
            IEnumerable<Driver> drivers;
            if (request.QueueId != Guid.Empty)
            {
                var queue = DemandQueue(request.QueueId, QueueRights.View);
                drivers = queue.GetAsyncDriverManagerState(DriverStateDetails.None).DriverStates.Select(s => s.Driver);
                if (request.IncludeDriverCapabilities)
                    result.DriverCapabilities = DriverCapabilitiesConverters.ToDto(queue.IsRemote ? queue.GetRemoteCapabilities() : queue.GetLocalCapabilities());
            }
            else
                drivers = _objectManager.Drivers;

            // The filters apply in this order: listed ids, then function drivers only unless
            // filter drivers are included, then valid state only. For example, two function
            // drivers and one filter driver with IncludeFilterDrivers false leave two.
            if (request.DriverIds != null)
                drivers = drivers.Where(d => request.DriverIds.Contains(d.Id));
            if (!request.IncludeFilterDrivers)
                drivers = drivers.Where(d => d.IsFunction);
            if (request.ExcludeMisconfigured)
                drivers = drivers.Where(d => d.IsStateValid());

            // The sequence is materialized once, so Drivers and RuntimeInformations are built from
            // the same array; index i in both names the same driver. Without IncludeDto, each
            // DriverDto carries only its Id.
            var selected = drivers.ToArray();
            result.Drivers = selected.Select(d => request.IncludeDto ? d.ToDto() : new DriverDto { Id = d.Id }).ToArray();
            if (request.IncludeRuntimeInformation)
                result.RuntimeInformations = selected.Select(d => d.ToRuntimeInformation(request.IncludeFilterDrivers)).ToArray();
            // FilterDriverEnabled is filled only when filter drivers are requested.
            if (request.IncludeFilterDrivers)
                result.FilterDriverEnabled = _configuration.Storage.FilterDriverEnabled;
            return result;
        }

        /// <summary>
        /// Gets the given queue, or with no queue given, the queues using the given driver (all queues with no driver given).
        /// </summary>
        private IEnumerable<Queue> GetDriverQueues(Guid queueId, Guid driverId)
        {
            // A queue id wins over a driver id. An empty driver id selects every queue; otherwise
            // the queues using that driver are selected. ToArray snapshots the selection before
            // the caller changes it.
            if (queueId != Guid.Empty)
                return new[] { DemandQueue(queueId, QueueRights.Manage) };
            DemandServer(ServerRights.Manage);
            var driver = driverId != Guid.Empty ? _objectManager.GetDriver(driverId) : null;
            return _objectManager.Queues.Where(q => driver == null || q.IsUsingDriver(driver)).ToArray();
        }

        private void UpdateDriver(UpdateDriverParameters.Command command)
        {
            switch (command)
            {
                case UpdateDriverParameters.AssignDriver c:
                    // The driver ids are resolved once and used for either adding or removing. A
                    // queue's monitor is enabled only when the queue is not remote.
                    var drivers = c.DriverIds.Select(_objectManager.GetDriver).ToArray();
                    if (c.Assign)
                    {
                        var queue = _objectManager.GetQueue(c.QueueId);
                        queue.UpdateDrivers(new DriverManager.CreationInformation { AddDrivers = drivers, IsMonitorEnabled = !queue.IsRemote });
                    }
                    else
                    {
                        // With no queue given, the drivers leave every queue.
                        foreach (var queue in c.QueueId != Guid.Empty ? new[] { _objectManager.GetQueue(c.QueueId) } : _objectManager.Queues.Where(q => drivers.Any(q.IsUsingDriver)).ToArray())
                            queue.UpdateDrivers(new DriverManager.CreationInformation { RemoveDrivers = drivers, IsMonitorEnabled = !queue.IsRemote });
                    }
                    break;
                case UpdateDriverParameters.EnableFilterDriver c:
                    // With no drivers given, the switch of all filter drivers.
                    if (c.DriverIds == null || !c.DriverIds.Any())
                        _configuration.Storage.FilterDriverEnabled = c.Enable;
                    else
                        foreach (var driver in c.DriverIds.Select(_objectManager.GetDriver))
                            driver.UpdateConfiguration(c.Enable, Enumerable.Empty<Driver>(), Enumerable.Empty<Driver>(), Enumerable.Empty<Queue>(), Enumerable.Empty<Queue>());
                    // Every filter-driver command ends with UpdateExtensions.
                    UpdateExtensions();
                    break;
                // With Enable true, the drivers go in the second argument; with Enable false, in
                // the third. The first argument is null rather than a flag.
                case UpdateDriverParameters.EnableFilterDriverForDriver c:
                    var forDrivers = c.DriverIds.Select(_objectManager.GetDriver).ToArray();
                    _objectManager.GetDriver(c.FilterDriverId).UpdateConfiguration(null,
                        c.Enable ? forDrivers : Enumerable.Empty<Driver>(), c.Enable ? Enumerable.Empty<Driver>() : forDrivers,
                        Enumerable.Empty<Queue>(), Enumerable.Empty<Queue>());
                    UpdateExtensions();
                    break;
                // This works like the driver case, with the resolved queues placed in the fourth
                // argument when enabling and the fifth when disabling.
                case UpdateDriverParameters.EnableFilterDriverForQueue c:
                    var forQueues = c.QueueIds.Select(_objectManager.GetQueue).ToArray();
                    _objectManager.GetDriver(c.FilterDriverId).UpdateConfiguration(null,
                        Enumerable.Empty<Driver>(), Enumerable.Empty<Driver>(),
                        c.Enable ? forQueues : Enumerable.Empty<Queue>(), c.Enable ? Enumerable.Empty<Queue>() : forQueues);
                    UpdateExtensions();
                    break;
                default:
                    throw new NotSupportedException("Unknown driver update: " + command?.GetType().Name);
            }
        }

        #endregion

        #region Object security

        private QueryObjectSecurityResult QueryObjectSecurity(QueryObjectSecurityParameters request)
        {
            // The caller's identity is passed to the default queue and job descriptors.
            var identity = CallerIdentity;
            SecurityDescriptor securityDescriptor;
            // The level is chosen by which ids are empty. No queue means the server, and any JobId
            // is ignored. A queue without a job means the queue. Both mean the job. Default builds
            // a fresh descriptor from the parent's access control instead of reading the object's
            // own.
            if (request.QueueId == Guid.Empty)
            {
                DemandServer(ServerRights.ReadPermissions);
                securityDescriptor = (request.Default ? ServerSecurity.CreateDefault(SecurityHelper.ServerIdentity) : _objectManager.GetAccessControl()).GetSecurityDescriptor();
            }
            else if (request.JobId == Guid.Empty)
            {
                var queue = DemandQueue(request.QueueId, QueueRights.ReadPermissions);
                securityDescriptor = (request.Default ? QueueSecurity.CreateDefault(_objectManager.GetAccessControl(), identity) : queue.GetAccessControl()).GetSecurityDescriptor();
            }
            else
            {
                // On the job path, the queue needs only View; ReadPermissions is demanded on the
                // job.
                var queue = DemandQueue(request.QueueId, QueueRights.View);
                var job = DemandJob(queue, request.JobId, JobRights.ReadPermissions);
                securityDescriptor = (request.Default ? JobSecurity.CreateDefault(queue.GetAccessControl(), identity) : job.GetAccessControl()).GetSecurityDescriptor();
            }
            // The revision is returned together with the SDDL; UpdateObjectSecurity takes it back
            // as SecurityDescriptorRevision.
            return new QueryObjectSecurityResult { SecurityDescriptor = securityDescriptor.SddlForm, SecurityDescriptorRevision = securityDescriptor.Revision };
        }

        /// <summary>
        /// Applies the modified parts of a security descriptor read at the given revision; the change passes on to the children.
        /// </summary>
        private void UpdateObjectSecurity(UpdateObjectSecurityParameters request)
        {
            // The mask lists only the parts the caller marked as modified. For example, with
            // OwnerModified and AccessRulesModified set, it is Owner|Access, and the group in the
            // request SDDL is not applied.
            var sections = (request.OwnerModified ? AccessControlSections.Owner : 0) | (request.GroupModified ? AccessControlSections.Group : 0) | (request.AccessRulesModified ? AccessControlSections.Access : 0);
            // Recursively is always set. With ResetSubTree, the DACL reset is added only when
            // access rules changed, and the owner reset only when the owner changed; the group has
            // no reset.
            var options = UpdateObjectSecurityOptions.Recursively;
            if (request.ResetSubTree)
                options |= (request.AccessRulesModified ? UpdateObjectSecurityOptions.ResetSubTreeDacl : 0) | (request.OwnerModified ? UpdateObjectSecurityOptions.ResetSubTreeOwner : 0);
            // Keeps the stored SDDL but stamps it with the revision the caller read, so
            // SetAccessControl receives the caller's revision rather than the current one.
            Func<SecurityDescriptor, SecurityDescriptor> atRequestRevision = current => new SecurityDescriptor { SddlForm = current.SddlForm, Revision = request.SecurityDescriptorRevision };

            if (request.QueueId == Guid.Empty)
            {
                DemandServer(ServerRights.ChangePermissions);
                var security = new ServerSecurity(atRequestRevision(_objectManager.GetAccessControl().GetSecurityDescriptor()));
                // Only the sections in the mask are taken from the request's SDDL onto the current
                // descriptor.
                security.SetSecurityDescriptorSddlForm(request.SecurityDescriptor, sections);
                _objectManager.SetAccessControl(security, options);
            }
            else if (request.JobId == Guid.Empty)
            {
                var queue = DemandQueue(request.QueueId, QueueRights.ChangePermissions);
                var security = new QueueSecurity(atRequestRevision(queue.GetAccessControl().GetSecurityDescriptor()));
                security.SetSecurityDescriptorSddlForm(request.SecurityDescriptor, sections);
                queue.SetAccessControl(security, options);
            }
            else
            {
                // As in the query, the job path requires queue View and job ChangePermissions.
                var job = DemandJob(DemandQueue(request.QueueId, QueueRights.View), request.JobId, JobRights.ChangePermissions);
                var security = new JobSecurity(atRequestRevision(job.GetAccessControl().GetSecurityDescriptor()));
                security.SetSecurityDescriptorSddlForm(request.SecurityDescriptor, sections);
                job.SetAccessControl(security, options);
            }
        }

        #endregion
    }
}
