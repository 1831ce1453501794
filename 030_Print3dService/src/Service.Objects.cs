/*
 * Implements the contract's operations on devices, drivers and queues, as well as the requests
 * sent to a queue's drivers. Each public operation runs inside Invoke, so its exceptions reach the
 * client as contract faults. Most operations first check the caller's server or queue rights. They
 * then act through the object manager, log the change and queue a notification for subscribed
 * clients. Registering or unregistering a driver also reconfigures the queues that use it.
 * ControlDriverResourceCore either forwards a request to the server behind a remote queue, moving
 * input and output files through the file server, or runs it here with a DriverResourceController.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nordeno.Security;
using Zendeno;

namespace Print3dService
{
    internal sealed partial class Service
    {
        #region Service management

        public ServiceInformationDto GetServiceInformation()
        {
            // Reports the server's capability flags and file transfer port; this operation makes
            // no access check.
            return Invoke(() => new ServiceInformationDto
            {
                FileTransferPort = _configuration.FileTransferPort,
                MachineName = _configuration.MachineName,
                MachineId = _configuration.MachineId,
                CanNotify = true,
                HasQueryJobs = true,
                HasDeleteJobs = true,
                HasJobPriority = true,
                HasQueryQueues = true,
                HasQueryDrivers = true,
            });
        }

        public Guid RegisterDevice(DeviceDto dto)
        {
            return Invoke(() =>
            {
                // Throws when the caller lacks Manage rights, and Invoke turns that into an
                // unauthorized-access fault.
                DemandServer(ServerRights.Manage);
                var device = new Device(this, dto);
                // The device is registered before clients are notified, so a client told of it can
                // already fetch it by id.
                _objectManager.RegisterDevice(device);
                Log.Info("Registered {0}", device);
                NotifyDeviceAdded(device);
                return device.Id;
            });
        }

        public void UnregisterDevice(Guid id)
        {
            Invoke(() =>
            {
                DemandServer(ServerRights.Manage);
                var device = _objectManager.GetDevice(id);
                // A device used by any queue cannot be unregistered; the error names the first
                // such queue found.
                var queue = _objectManager.Queues.FirstOrDefault(q => q.Device == device);
                if (queue != null)
                    throw new InvalidOperationException(string.Format("The {0} is used by the {1}.", device, queue));
                _objectManager.UnregisterDevice(device);
                Log.Info("Unregistered {0}", device);
                NotifyDeviceRemoved(device);
            });
        }

        public Guid[] GetDevices()
        {
            return Invoke(() =>
            {
                DemandServer(ServerRights.View);
                // Returns ids only; clients fetch each device's details with GetDevice.
                return _objectManager.Devices.Select(d => d.Id).ToArray();
            });
        }

        public DeviceDto GetDevice(Guid id)
        {
            // Unlike GetDevices, this makes no rights check of its own.
            return Invoke(() => _objectManager.GetDevice(id).ToDto());
        }

        #endregion

        #region Driver management

        /// <summary>
        /// Registers the driver of a definition file, whose module paths are relative to the file; a newer version replaces the registered one.
        /// </summary>
        public Guid RegisterDriver(string definitionPath)
        {
            return Invoke(() =>
            {
                DemandServer(ServerRights.Manage);
                // The definition is loaded from the XML file at the given path.
                var definition = XmlSerialization.LoadObjectFromXmlFile<DriverPO>(definitionPath);
                var directory = Path.GetDirectoryName(Path.GetFullPath(definitionPath));
                // Resolves module paths against the definition file's directory; null or empty
                // values stay as they are. With the definition at D:\drv\def.xml, "x.dll" becomes
                // D:\drv\x.dll, while an absolute path passes unchanged through Path.Combine.
                Func<string, string> resolve = path => string.IsNullOrEmpty(path) ? path : Path.Combine(directory, path);
                definition.DriverDll = resolve(definition.DriverDll);
                definition.MonitorDll = resolve(definition.MonitorDll);
                definition.UserDriverDll = resolve(definition.UserDriverDll);
                // Validation warnings are written to the log.
                Configuration.ValidateDriverDefinition(definition, warning => Log.Warning(warning));

                var driver = Driver.CreateFromDefinition(this, definition);
                driver.EnsureSupported();
                // On a false result, the code below treats the id as already registered and looks
                // the driver up by the same id.
                if (_objectManager.TryRegisterDriver(driver))
                {
                    Log.Info("Registered {0}", driver);
                    NotifyDriverAdded(driver);
                    return driver.Id;
                }

                var oldDriver = _objectManager.GetDriver(driver.Id);
                // A registered driver with a greater version blocks the update. An equal or older
                // registered version is replaced by the one from the file.
                if (Driver.CompareVersions(oldDriver, driver) > 0)
                    throw new InvalidOperationException(string.Format("A newer {0} is registered.", oldDriver));
                // The affected queues are collected from the old driver before the object manager
                // swaps it out.
                var queues = _objectManager.Queues.Where(q => q.IsUsingDriver(oldDriver)).ToArray();
                _objectManager.ReplaceDriver(oldDriver, driver);
                foreach (var queue in queues)
                    queue.UpdateDrivers(new DriverManager.CreationInformation { RemoveDrivers = new[] { oldDriver }, AddDrivers = new[] { driver }, IsMonitorEnabled = !queue.IsRemote });
                Log.Info("Updated {0} to {1}", oldDriver, driver);
                NotifyDriverUpdated(driver);
                return driver.Id;
            });
        }

        public void UnregisterDriver(Guid id)
        {
            Invoke(() =>
            {
                DemandServer(ServerRights.Manage);
                var driver = _objectManager.GetDriver(id);
                var queue = _objectManager.Queues.FirstOrDefault(q => q.IsUsingDriver(driver));
                // Extension drivers may be removed even while a queue uses them. Any other driver
                // in use blocks unregistration.
                if (queue != null && !driver.IsExtension)
                    throw new InvalidOperationException(string.Format("The {0} is used by the {1}.", driver, queue));
                _objectManager.UnregisterDriver(driver);
                if (driver.IsExtension)
                    UpdateExtensions();
                Log.Info("Unregistered {0}", driver);
                NotifyDriverRemoved(driver);
            });
        }

        public Guid[] GetDrivers()
        {
            return Invoke(() =>
            {
                DemandServer(ServerRights.View);
                return _objectManager.Drivers.Select(d => d.Id).ToArray();
            });
        }

        public DriverDto GetDriver(Guid id)
        {
            return Invoke(() => _objectManager.GetDriver(id).ToDto());
        }

        /// <summary>
        /// Lets the queues pick up the extension drivers as now enabled.
        /// </summary>
        private void UpdateExtensions()
        {
            // Remote queues are skipped. Local queues get a refresh with nothing added or removed
            // and the monitor enabled.
            foreach (var queue in _objectManager.Queues.Where(q => !q.IsRemote))
                queue.UpdateDrivers(new DriverManager.CreationInformation { IsMonitorEnabled = true });
        }

        #endregion

        #region Queue management

        public Guid RegisterQueue(QueueCreationDto dto)
        {
            return Invoke(() =>
            {
                DemandServer(ServerRights.Manage);
                var device = _objectManager.GetDevice(dto.DeviceId);
                // Null DriverIds means a queue with no drivers; each given id is resolved through
                // the object manager.
                var drivers = (dto.DriverIds ?? Array.Empty<Guid>()).Select(_objectManager.GetDriver).ToArray();
                // A RemoteQueueCreationDto makes a remote queue, which gets no monitor.
                var remoteDto = dto as RemoteQueueCreationDto;
                var driverSetup = new DriverManager.CreationInformation { AddDrivers = drivers, IsMonitorEnabled = remoteDto == null };
                // The default security comes from the server's access control and the creating
                // caller.
                var security = QueueSecurity.CreateDefault(_objectManager.GetAccessControl(), CallerIdentity);
                var queue = remoteDto != null
                    ? Queue.CreateRemote(this, remoteDto, device, driverSetup, security)
                    : Queue.CreateLocal(this, dto, device, driverSetup, security);
                _objectManager.RegisterQueue(queue);
                // The queue is registered before it starts, and it starts before clients hear of
                // it.
                queue.Start(Queue.StartReason.Created);
                Log.Info("Registered {0}", queue);
                NotifyQueueAdded(queue);
                return queue.Id;
            });
        }

        public Guid[] GetQueues()
        {
            return Invoke(() => GetVisibleQueues(false).Select(q => q.Id).ToArray());
        }

        private IEnumerable<Queue> GetVisibleQueues(bool includeNonBrowsable)
        {
            // The caller's identity is read now, outside the lambda, because the query below is
            // deferred until enumerated.
            var identity = CallerIdentity;
            // Non-browsable queues are hidden unless requested, and each queue needs the caller's
            // View right.
            return _objectManager.Queues.Where(q => (includeNonBrowsable || q.IsBrowsable) && AccessCheck(q, QueueRights.View, AccessCheckOptions.None, identity));
        }

        public QueryQueuesResult QueryQueues(QueryQueuesParameters request)
        {
            return Invoke(() =>
            {
                var queues = GetVisibleQueues(request.IncludeNonBrowsable);
                // Filters combine as AND, and a null list means no filter. An empty QueueIds or
                // DriverIds array matches no queue.
                if (request.QueueIds != null)
                    queues = queues.Where(q => request.QueueIds.Contains(q.Id));
                if (request.DriverIds != null)
                {
                    var drivers = request.DriverIds.Select(_objectManager.GetDriver).ToArray();
                    queues = queues.Where(q => drivers.Any(q.IsUsingDriver));
                }
                if (request.ExcludeIdle)
                    queues = queues.Where(q => q.GetJobs().Any(j => !j.Status.HasFlag(JobStatus.Finished) && !j.Status.HasFlag(JobStatus.Failed)));
                // Materialized once, so the ids and the DTOs come from the same set of queues.
                var result = queues.ToArray();
                return new QueryQueuesResult
                {
                    QueueIds = result.Select(q => q.Id).ToArray(),
                    Queues = request.IncludeDto ? result.Select(q => q.ToDto()).ToArray() : null,
                };
            });
        }

        public QueueDto GetQueue(Guid id)
        {
            return Invoke(() => DemandQueue(id, QueueRights.View).ToDto());
        }

        public void UpdateQueue(Guid id, QueueDto dto)
        {
            Invoke(() =>
            {
                var queue = DemandQueue(id, QueueRights.Manage);
                queue.UpdateProperties(dto.Name, dto.Location, dto.Comment);
                // Guid.Empty leaves the drivers alone, and remote queues ignore a driver change.
                if (dto.DriverId != Guid.Empty && !queue.IsRemote)
                {
                    var driver = _objectManager.GetDriver(dto.DriverId);
                    // The driver is only added, and only if the queue doesn't use it yet; no
                    // driver is removed here.
                    if (!queue.IsUsingDriver(driver))
                        queue.UpdateDrivers(new DriverManager.CreationInformation { AddDrivers = new[] { driver }, IsMonitorEnabled = true });
                }
            });
        }

        public void ExecuteQueueAction(Guid id, QueueAction action)
        {
            Invoke(() =>
            {
                var queue = DemandQueue(id, QueueRights.Manage);
                switch (action)
                {
                    case QueueAction.Pause:
                        queue.Pause();
                        break;
                    case QueueAction.Resume:
                        queue.Resume();
                        break;
                    case QueueAction.Purge:
                        // Calls DeleteJobAsync for each job and ignores what it returns.
                        foreach (var job in queue.GetJobs())
                            queue.DeleteJobAsync(job);
                        break;
                    case QueueAction.Unregister:
                        // The queue is stopped before it is unregistered and before clients are
                        // told.
                        queue.Stop(Queue.StopReason.Deletion);
                        _objectManager.UnregisterQueue(queue);
                        Log.Info("Unregistered {0}", queue);
                        NotifyQueueRemoved(queue);
                        break;
                    default:
                        // An unknown action reaches the client as a ServiceFaultContract fault,
                        // the default case of ToFault.
                        throw new ArgumentOutOfRangeException(nameof(action));
                }
            });
        }

        /// <summary>
        /// Serves the synchronization of a remote queue of another server with this server's queue.
        /// </summary>
        public QueueSyncDto SynchronizeQueue(Guid queueId, QueueSyncDto queueDto)
        {
            return Invoke(() =>
            {
                // View rights are enough to synchronize with this queue.
                var queue = DemandQueue(queueId, QueueRights.View);
                var snapshot = QueueServerSynchronizer.Synchronize(queue, queueDto);
                var security = queue.GetAccessControl().GetSecurityDescriptor();
                var result = new QueueSyncDto
                {
                    ServiceInformation = GetServiceInformation(),
                    ChangedJobs = snapshot.JobDtos,
                    UnchangedJobs = Array.Empty<Guid>(),
                    MachineId = _configuration.MachineId,
                    SecurityDescriptor = security.SddlForm,
                    SecurityDescriptorRevision = security.Revision,
                };
                // The snapshot is confirmed only after the reply is built, so a failure while
                // building it leaves the snapshot unconfirmed.
                snapshot.ConfirmSynchronized();
                return result;
            });
        }

        #endregion

        #region Driver requests

        public string ProcessRequest(string request, Guid queueId, RequestTarget target)
        {
            return Invoke(() =>
            {
                var queue = DemandQueue(queueId, QueueRights.View);
                // Goes to the remote server only when the remote driver is targeted and the queue
                // is remote. Otherwise, including a remote-driver request on a local queue, the
                // local driver handles it.
                return target == RequestTarget.RemoteDriver && queue.IsRemote ? queue.ProcessRemoteRequest(request) : queue.ProcessLocalRequest(request);
            });
        }

        public ProcessorInformationDto[] GetProcessors(Guid queueId, RequestTarget target)
        {
            return Invoke(() =>
            {
                var queue = DemandQueue(queueId, QueueRights.View);
                return (target == RequestTarget.RemoteDriver && queue.IsRemote ? queue.GetRemoteProcessors() : queue.GetLocalProcessors()).ToArray();
            });
        }

        public ControlDriverResourceResult ControlDriverResource(ControlDriverResourceParameters parameters)
        {
            return Invoke(() => ControlDriverResourceCore(parameters));
        }

        /// <summary>
        /// Runs a resource action of the queue's driver; a remote queue passes it on with its input files to its server, and brings the output back.
        /// </summary>
        private ControlDriverResourceResult ControlDriverResourceCore(ControlDriverResourceParameters parameters)
        {
            var queue = DemandQueue(parameters.QueueId, QueueRights.Manage);
            var local = parameters as ControlLocalDriverResourceParameters;
            // Only a timeout above zero and under one day arms the token. A 30-second timeout
            // cancels after 30 s, while zero, a negative value or two days never cancels.
            var cancellation = parameters.Timeout > TimeSpan.Zero && parameters.Timeout < TimeSpan.FromDays(1) ? new CancellationTokenSource(parameters.Timeout) : new CancellationTokenSource();
            // Each call gets a new writable output batch, whose id goes back to the caller.
            var output = _fileServer.GetTransientFileBatch(Guid.NewGuid(), FileBatchAccess.Write);
            IEnumerable<PropertyDto> outputProperties;
            // Forwarded only for local-type parameters on a remote queue that don't ask for the
            // local resource; parameters of any other type run here.
            if (queue.IsRemote && local != null && !local.LocalResource)
            {
                // All input files go up as one batch, each named by its relative path or else its
                // file name. With no inputs, Guid.Empty is sent.
                var inputBatchId = local.InputItems != null && local.InputItems.Any()
                    ? global::Print3dService.FileServer.UploadFiles(cancellation.Token, queue, local.InputItems.Select(i => new global::Print3dService.FileServer.UploadFile { FullPath = i.FullPath, RelativePath = i.RelativePath ?? Path.GetFileName(i.FullPath) }).ToArray())
                    : Guid.Empty;
                ControlDriverResourceResult remoteResult = null;
                // The remote call waits for the request's timeout if positive, otherwise for the
                // configured default.
                queue.DoRemoteServiceRequest(service => remoteResult = service.ControlDriverResource(new ControlRemoteDriverResourceParameters
                {
                    RequestId = parameters.RequestId,
                    QueueId = parameters.QueueId,
                    ResourceName = parameters.ResourceName,
                    Action = parameters.Action,
                    InputParameters = parameters.InputParameters,
                    Timeout = parameters.Timeout,
                    InputFileBatchId = inputBatchId,
                }), parameters.Timeout > TimeSpan.Zero ? parameters.Timeout : Configuration.ServiceOperationDefaultTimeout);
                // Remote output is copied into this server's batch, so the caller always downloads
                // from this server.
                if (remoteResult.OutputFileBatchId != Guid.Empty)
                    _fileServer.DownloadFileBatch(cancellation.Token, queue, remoteResult.OutputFileBatchId, output);
                outputProperties = remoteResult.OutputProperties;
            }
            else
            {
                // Local inputs map each relative path, defaulting to the file name, to the full
                // path of the file.
                var inputItems = local?.InputItems?.Select(i => new KeyValuePair<string, string>(i.RelativePath ?? Path.GetFileName(i.FullPath), i.FullPath));
                var remote = parameters as ControlRemoteDriverResourceParameters;
                // An input batch uploaded by another server replaces any local inputs.
                if (remote != null && remote.InputFileBatchId != Guid.Empty)
                    inputItems = _fileServer.GetTransientFileBatch(remote.InputFileBatchId, FileBatchAccess.Read).GetItems().Select(i => new KeyValuePair<string, string>(i.RelativePath, i.FullPath)).ToArray();
                var controller = new DriverResourceController
                {
                    ResourceName = parameters.ResourceName,
                    Action = parameters.Action,
                    InputParameters = parameters.InputParameters?.Select(p => new KeyValuePair<string, string>(p.Name, p.Value)).ToArray(),
                    InputItems = inputItems,
                    OutputItems = output,
                    ProgressChanged = report => QueueNotification(new ControlDriverResourceNotification(parameters.RequestId, report)),
                };
                controller.Execute(queue, cancellation.Token);
                outputProperties = controller.OutputProperties;
            }

            return new ControlDriverResourceResult
            {
                FileServerAddress = Configuration.CreateFileTransferEndpoint(_configuration.MachineName, _configuration.FileTransferPort, this).Address.Uri,
                OutputFileBatchId = output.Id,
                OutputProperties = outputProperties?.ToArray(),
            };
        }

        #endregion
    }
}
