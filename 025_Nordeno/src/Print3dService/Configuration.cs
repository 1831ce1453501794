/*
 * Wraps a WCF duplex service in synchronous calls that register devices, drivers and queues,
 * change and query driver setups, and read or write driver-host credentials. Each Configurator
 * method builds a request, hands a lambda to ServiceConnection.DoRequest, and reads the reply from
 * a local variable that the lambda assigned, once DoRequest has returned. DoRequest creates a
 * channel for that one request, disposes it when done, and rethrows known service faults as
 * ordinary .NET exceptions. Most control calls pair BeginControlServer with an immediate
 * EndControlServer and cast the result to the reply type the request expects. The structs and
 * DriverHostStartupInformation carry data between callers and these requests.
 */
using System.Diagnostics;
using Nordeno.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace Print3dService
{
    public sealed class Configurator
    {
        /// <summary>
        /// Holds only the channel factory, so a Configurator keeps no per-request state.
        /// </summary>
        readonly ServiceConnection _connection;

        public Configurator(string host, int port)
        {
            _connection = new ServiceConnection(host, port);
        }

        public Guid RegisterDevice(DeviceCreationInformation creationInformation)
        {
            DeviceDto dto = new DeviceDto
            {
                Name = creationInformation.Name, 
                ModelId = creationInformation.ModelId
            };

            // Guid.Empty is only a placeholder: the lambda overwrites it, and if DoRequest throws,
            // the method never returns it.
            Guid id = Guid.Empty;
            _connection.DoRequest(service => id = service.RegisterDevice(dto));

            return id;
        }

        public void UnregisterDevice(Guid id)
        {
            _connection.DoRequest(service => service.UnregisterDevice(id));
        }

        public Guid RegisterDriver(string definitionPath)
        {
            Guid id = Guid.Empty;
            _connection.DoRequest(service => id = service.RegisterDriver(definitionPath));
            return id;
        }

        /// <summary>
        /// The catch sits inside the lambda, so it runs before DoRequest would turn the fault into
        /// a KeyNotFoundException, and only when the missing object is this driver; a fault about
        /// any other object still propagates.
        /// </summary>
        public void UnregisterDriver(Guid id, bool driverMayAbsent = false)
        {
            _connection.DoRequest(service =>
            {
                try
                {
                    service.UnregisterDriver(id);
                }
                catch (FaultException<NoSuchObjectFaultContract> ex)
                    when (driverMayAbsent && ex.Detail.ObjectId == id)
                {
                    Trace.TraceWarning(ex.ToString());
                }
            });
        }

        public Guid RegisterQueue(QueueCreationInformation creationInformation)
        {
            // A default RemoteInformation has a Guid.Empty QueueId, so callers that never set
            // Remote get a plain local queue. Only a non-empty QueueId selects the remote variant
            // with its host and port.
            var dto = creationInformation.Remote.QueueId == Guid.Empty ?
                new QueueCreationDto() :
                new RemoteQueueCreationDto
                {
                    Host = creationInformation.Remote.Host,
                    Port = creationInformation.Remote.Port,
                    QueueId = creationInformation.Remote.QueueId
                };
            // The shared fields are assigned after the choice so both variants receive them.
            dto.Comment = creationInformation.Comment;
            dto.DeviceId = creationInformation.DeviceId;
            dto.DriverIds = creationInformation.DriverIds;
            dto.Location = creationInformation.Location;
            dto.Name = creationInformation.Name;
            dto.NonBrowsable = creationInformation.NonBrowsable;

            Guid id = Guid.Empty;
            _connection.DoRequest(service => id = service.RegisterQueue(dto));

            return id;
        }

        public void UnregisterQueue(Guid id)
        {
            // Unregistering a queue is sent as a queue action, not as a call of its own.
            _connection.DoRequest(service => service.ExecuteQueueAction(id, QueueAction.Unregister));
        }

        internal IEnumerable<Guid> GetDependentQueues(IEnumerable<Guid> driverIds)
        {
            QueryQueuesParameters request = new QueryQueuesParameters
            {
                DriverIds = driverIds.ToArray()
            };

            QueryQueuesResult reply = null;
            _connection.DoRequest(service => reply = service.QueryQueues(request));

            return reply.QueueIds;
        }

        /// <summary>
        /// Same query as GetDependentQueues, plus ExcludeIdle; a null driverIds stays null in the
        /// request.
        /// </summary>
        internal IEnumerable<Guid> GetBusyQueues(IEnumerable<Guid> driverIds)
        {
            QueryQueuesParameters request = new QueryQueuesParameters
            {
                DriverIds = driverIds?.ToArray(),
                ExcludeIdle = true
            };

            QueryQueuesResult reply = null;
            _connection.DoRequest(service => reply = service.QueryQueues(request));

            return reply.QueueIds;
        }

        /// <summary>
        /// Two round trips: reads the queue's driver setup, then removes only the first driver
        /// whose class is Function and stops. With no such driver, nothing is sent.
        /// </summary>
        [Obsolete("remove this method when BPS 3.0 becomes minimum requirement")]
        public void UnassignFunctionDriver(Guid queueId, bool waitForCompletion)
        {
            DriverSetup setup = GetDriverSetup(queueId);
            if (setup.Drivers != null)
            {
                for (int i = 0; i < setup.Drivers.Length; ++i)
                {
                    if (setup.Drivers[i].ClassId == KnownDriverClass.Function)
                    {
                        var driverId = setup.Drivers[i].Id;
                        UpdateDriverSetup(queueId, new QueueDriverSetupUpdate
                        {
                            RemoveDriverIds = new[] {driverId}
                        },
                        waitForCompletion);

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the commands through a DriverSetupUpdater chain, assignments for AddDriverIds
        /// first and removals for RemoveDriverIds after. It then waits synchronously on the
        /// Begin/End pair.
        /// </summary>
        public void UpdateDriverSetup(Guid queueId, QueueDriverSetupUpdate driverSetup, bool waitForCompletion,
            bool driverMayAbsent = false)
        {
            _ = driverMayAbsent;

            _connection.DoRequest(service =>
            {
                UpdateDriverParameters request = new UpdateDriverParameters
                {
                    Commands = UpdateDriverSetup().AssignDriverToQueue(queueId, driverSetup.AddDriverIds)
                        .UnassignDriverFromQueue(queueId, driverSetup.RemoveDriverIds).Commands,
                    WaitForCompletion = waitForCompletion
                };

                var asyncResult = service.BeginControlServer(request, null, null);
                try
                {
                    service.EndControlServer(asyncResult);
                }
                catch (FaultException<NoSuchObjectFaultContract> ex)
                    when (driverMayAbsent && ex.Detail.ObjectId == driverSetup.RemoveDriverIds[0])
                {
                    Trace.TraceWarning(ex.ToString());
                }
            });
        }

        /// <summary>
        /// Returns a fluent builder bound to this Configurator; the overload above uses it only to
        /// collect commands.
        /// </summary>
        public DriverSetupUpdater UpdateDriverSetup() => new DriverSetupUpdater(this);

        /// <summary>
        /// Variant with cancellation and an optional timeout. The timeout is applied to this
        /// request's channel alone, because DoRequest creates a new channel per call.
        /// </summary>
        internal void UpdateDriverSetup(UpdateDriverParameters request, CancellationToken cancellationToken, TimeSpan? timeout)
        {
            _connection.DoRequest(service =>
            {
                if (timeout != null)
                {
                    ((IContextChannel)service).OperationTimeout = timeout.Value;
                }

                var asyncResult = service.BeginControlServer(request, null, null);
                // Blocks until either the reply arrives or the token is cancelled. If the token is
                // cancelled, OperationCanceledException is thrown and EndControlServer is skipped;
                // this is not a fault, so DoRequest lets it through while its using block still
                // disposes the channel.
                WaitHandle.WaitAny(new[] { asyncResult.AsyncWaitHandle, cancellationToken.WaitHandle });
                cancellationToken.ThrowIfCancellationRequested();
                // Reached only when not cancelled; any service fault surfaces here and is mapped
                // by DoRequest.
                service.EndControlServer(asyncResult);
            });
        }

        /// <summary>
        /// Guid.Empty is passed as the queue id; the default security descriptor queries use the
        /// same value for the server level.
        /// </summary>
        public DriverSetup GetDriverSetup() => GetDriverSetup(Guid.Empty);

        public DriverSetup GetDriverSetup(Guid queueId)
        {
            QueryDriverParameters request = new QueryDriverParameters
            {
                QueueId = queueId, IncludeDto = true, IncludeFilterDrivers = true, IncludeRuntimeInformation = true
            };
            QueryDriverResult response = null;

            _connection.DoRequest(service =>
            {
                var asyncResult = service.BeginControlServer(request, null, null);
                response = (QueryDriverResult)service.EndControlServer(asyncResult);
            });

            // The runtime informations come in the order of the drivers.
            return new DriverSetup
            {
                Drivers = (response.Drivers ?? new DriverDto[0])
                    .Zip(response.RuntimeInformations ?? new DriverRuntimeInformationDto[0], (d, r) => new DriverRuntimeInformation
                    {
                        Id = d.Id,
                        ClassId = r.ClassId,
                        ClassInterfaceIds = r.ClassInterfaceIds ?? new Guid[0],
                        Enabled = r.Enabled,
                        ExcludedDriverIds = r.ExcludedDriverIds ?? new Guid[0],
                        ExcludedQueueIds = r.ExcludedQueueIds ?? new Guid[0]
                    })
                    .ToArray(),
                FilterDriverEnabled = response.FilterDriverEnabled
            };
        }

        public void StartDriver(Guid queueId, Guid driverId)
        {
            _connection.DoRequest(service =>
            {
                // The request is built inside the lambda but needs only the captured ids, so each
                // attempt sends the same values.
                var request = new StartDriverParameters { QueueId = queueId, DriverId = driverId };
                var asyncResult = service.BeginControlServer(request, null, null);
                service.EndControlServer(asyncResult);
            });
        }

        public void StopDriver(Guid queueId, Guid driverId)
        {
            _connection.DoRequest(service =>
            {
                var request = new StopDriverParameters { QueueId = queueId, DriverId = driverId };
                var asyncResult = service.BeginControlServer(request, null, null);
                service.EndControlServer(asyncResult);
            });
        }

        public void EnsureMayModifyDirectory(string path)
        {
            CheckAccessResult response = null;
            _connection.DoRequest(service =>
            {
                var request = new CheckAccessParameters { MayModifyDirectoryPath = path };
                var asyncResult = service.BeginControlServer(request, null, null);
                response = (CheckAccessResult)service.EndControlServer(asyncResult);
            });

            // A non-null error string from the server becomes an InvalidOperationException with
            // that text; null means access was granted.
            if (response.MayModifyDirectoryError != null)
            {
                throw new InvalidOperationException(response.MayModifyDirectoryError);
            }
        }

        public DriverHostStartupInformation GetDriverHostStartupInformation()
        {
            ConfigureDriverHostResult response = null;
            _connection.DoRequest(service =>
            {
                // QueryOnly asks for the current configuration; the reply is copied into a new
                // DriverHostStartupInformation.
                var request = new ConfigureDriverHostParameters { QueryOnly = true };
                var asyncResult = service.BeginControlServer(request, null, null);
                response = (ConfigureDriverHostResult)service.EndControlServer(asyncResult);
            });

            return new DriverHostStartupInformation(response);
        }

        public void SetDriverHostStartupInformation(DriverHostStartupInformation startupInformation)
        {
            // The request, with its encrypted credentials, is built once before the channel is
            // opened.
            ConfigureDriverHostParameters request = startupInformation.ToServerRequest();
            _connection.DoRequest(service =>
            {
                var asyncResult = service.BeginControlServer(request, null, null);
                service.EndControlServer(asyncResult);
            });
        }

        public ServerHealth QueryServerHealth(bool acknowledge = false)
        {
            QueryHealthResult response = null;
            _connection.DoRequest(service =>
            {
                // The acknowledge argument is forwarded as the Acknowledged flag; the two reply
                // flags are copied into ServerHealth.
                var asyncResult = service.BeginControlServer(
                    new QueryHealthParameters() { Acknowledged = acknowledge }, null, null);
                response = (QueryHealthResult)service.EndControlServer(asyncResult);
            });

            return new ServerHealth
            {
                StorageCorrupted = response.StorageCorruption,
                UnexpectedShutdown = response.UnexpectedShutdown
            };
        }

        public IEnumerable<Guid> QueryValidDrivers()
        {
            QueryDriverResult response = null;
            _connection.DoRequest(service =>
            {
                var asyncResult = service.BeginControlServer(
                    new QueryDriverParameters() { ExcludeMisconfigured = true }, null, null);
                response = (QueryDriverResult)service.EndControlServer(asyncResult);
            });

            // Returns a deferred projection over the array already received; enumerating it makes
            // no further server call.
            return response.Drivers.Select(d => d.Id);
        }

        /// <summary>
        /// Guid.Empty for either id selects a broader level: the server wrapper passes both empty,
        /// the queue wrapper only an empty job id.
        /// </summary>
        public string QueryDefaultObjectSecurityDescriptorSddlForm(Guid queueId, Guid jobId)
        {
            var request = new QueryObjectSecurityParameters
            {
                QueueId = queueId,
                JobId = jobId,
                Default = true
            };

            QueryObjectSecurityResult response = null;
            _connection.DoRequest(service =>
            {
                var asyncResult = service.BeginControlServer(request, null, null);
                response = (QueryObjectSecurityResult)service.EndControlServer(asyncResult);
            });

            return response.SecurityDescriptor;
        }

        public string QueryDefaultServerSecurityDescriptorSddlForm() =>
            QueryDefaultObjectSecurityDescriptorSddlForm(Guid.Empty, Guid.Empty);

        public string QueryDefaultQueueSecurityDescriptorSddlForm(Guid queueId) =>
            QueryDefaultObjectSecurityDescriptorSddlForm(queueId, Guid.Empty);

        public string QueryDefaultJobSecurityDescriptorSddlForm(Guid queueId, Guid jobId) =>
            QueryDefaultObjectSecurityDescriptorSddlForm(queueId, jobId);
    }

    /// <summary>
    /// Either array may be left null by callers; AssignDriver fills only AddDriverIds,
    /// UnassignDriver only RemoveDriverIds.
    /// </summary>
    [Serializable]
    public struct QueueDriverSetupUpdate
    {
        public Guid[] AddDriverIds { get; set; }
        public Guid[] RemoveDriverIds { get; set; }
    }

    [Serializable]
    public struct DriverSetup
    {
        public DriverRuntimeInformation[] Drivers { get; set; }
        public bool? FilterDriverEnabled { get; set; }
    }

    [Serializable]
    public struct DriverRuntimeInformation
    {
        public Guid Id { get; set; }
        public Guid ClassId { get; set; }
        public Guid[] ClassInterfaceIds { get; set; }
        public bool Enabled { get; set; }
        public Guid[] ExcludedDriverIds { get; set; }
        public Guid[] ExcludedQueueIds { get; set; }
    }
    

    public struct DeviceCreationInformation
    {
        public string Name { get; set; }
        public Guid ModelId { get; set; }
    }

    /// <summary>
    /// Keeps credentials only as encrypted bytes and decrypts them through CredentialHelper when
    /// read. It holds three stores: one default credential and two maps keyed by driver id and
    /// queue id, which round-trip to and from the server request.
    /// </summary>
    [Serializable]
    public sealed class DriverHostStartupInformation
    {
        byte[] _defaultEncryptedCredential;
        /// <summary>
        /// Tells "never touched" apart from "explicitly cleared": setting DefaultCredential to null
        /// still marks it set, so ToServerRequest sends a default credential with null bytes, while
        /// an untouched default is omitted.
        /// </summary>
        bool _defaultEncryptedCredentialSet;
        readonly Dictionary<Guid, byte[]> _driverEncryptedCredentials = new Dictionary<Guid, byte[]>();
        readonly Dictionary<Guid, byte[]> _queueEncryptedCredentials = new Dictionary<Guid, byte[]>();

        public DriverHostStartupInformation()
        { }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the reply lists the same object id twice in
        /// one credential list.
        /// </summary>
        internal DriverHostStartupInformation(ConfigureDriverHostResult serverResponse)
        {
            if (serverResponse.DefaultCredential != null)
            {
                _defaultEncryptedCredential = serverResponse.DefaultCredential.Value.EncryptedCredential;
                _defaultEncryptedCredentialSet = true;
            }

            if (serverResponse.DriverCredentials != null)
            {
                foreach (var credential in serverResponse.DriverCredentials)
                {
                    _driverEncryptedCredentials.Add(credential.ObjectId, credential.EncryptedCredential);
                }
            }

            if (serverResponse.QueueCredentials != null)
            {
                foreach (var credential in serverResponse.QueueCredentials)
                {
                    _queueEncryptedCredentials.Add(credential.ObjectId, credential.EncryptedCredential);
                }
            }
        }

        /// <summary>
        /// Empty maps leave their request array null, so nothing is sent for them. A map entry
        /// holding null is sent as an ObjectCredential with null bytes.
        /// </summary>
        internal ConfigureDriverHostParameters ToServerRequest()
        {
            var request = new ConfigureDriverHostParameters();
            
            if (_defaultEncryptedCredentialSet)
            {
                request.DefaultCredential = new ObjectCredential { EncryptedCredential = _defaultEncryptedCredential };
            }

            if (_driverEncryptedCredentials.Any())
            {
                request.DriverCredentials = _driverEncryptedCredentials
                    .Select(c => new ObjectCredential { ObjectId = c.Key, EncryptedCredential = c.Value })
                    .ToArray();
            }

            if (_queueEncryptedCredentials.Any())
            {
                request.QueueCredentials = _queueEncryptedCredentials
                    .Select(c => new ObjectCredential { ObjectId = c.Key, EncryptedCredential = c.Value })
                    .ToArray();
            }

            return request;
        }

        public NetworkCredential DefaultCredential
        {
            // No stored bytes, whether never set or cleared, read as null.
            get
            {
                if (_defaultEncryptedCredential != null)
                {
                    return Nordeno.Security.CredentialHelper.DecryptCredential(_defaultEncryptedCredential);
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    _defaultEncryptedCredential = Nordeno.Security.CredentialHelper.EncryptCredential(value);
                }
                else
                {
                    _defaultEncryptedCredential = null;
                }

                _defaultEncryptedCredentialSet = true;
            }
        }

        public void SetDriverCredential(Guid driverId, NetworkCredential credential)
        {
            // A null credential is stored as a null entry, not removed, so the key stays present
            // and is sent to the server as a cleared credential.
            _driverEncryptedCredentials[driverId] = credential != null ?
                  Nordeno.Security.CredentialHelper.EncryptCredential(credential) : null;
        }

        /// <summary>
        /// A true result with a null credential means an explicit null entry, while false means the
        /// driver has no entry at all.
        /// </summary>
        public bool TryGetDriverCredential(Guid driverId, out NetworkCredential credential)
        {
            credential = null;
            if (_driverEncryptedCredentials.TryGetValue(driverId, out byte[] encryptedCredential))
            {
                if (encryptedCredential != null)
                {
                    credential = Nordeno.Security.CredentialHelper.DecryptCredential(encryptedCredential);
                }

                return true;
            }

            return false;
        }

        public void SetQueueCredential(Guid queueId, NetworkCredential credential)
        {
            // Same null-entry rule as SetDriverCredential, for queues.
            _queueEncryptedCredentials[queueId] = credential != null ?
                Nordeno.Security.CredentialHelper.EncryptCredential(credential) : null;
        }

        /// <summary>
        /// Same return convention as TryGetDriverCredential: true with null means an explicitly
        /// cleared entry.
        /// </summary>
        public bool TryGetQueueCredential(Guid queueId, out NetworkCredential credential)
        {
            credential = null;
            if (_queueEncryptedCredentials.TryGetValue(queueId, out byte[] encryptedCredential))
            {
                if (encryptedCredential != null)
                {
                    credential = Nordeno.Security.CredentialHelper.DecryptCredential(encryptedCredential);
                }

                return true;
            }

            return false;
        }
    }

    public struct QueueCreationInformation
    {
        public Guid DeviceId { get; set; }
        public Guid[] DriverIds { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Comment { get; set; }
        public bool NonBrowsable { get; set; }

        public RemoteInformation Remote { get; set; }

        /// <summary>
        /// RegisterQueue treats a Guid.Empty QueueId as "not remote" and ignores Host and Port
        /// then.
        /// </summary>
        public struct RemoteInformation
        {
            public Guid QueueId { get; set; }
            public string Host { get; set; }
            public int Port { get; set; }
        }
    }

    public struct ServerHealth
    {
        /// <summary>
        /// Setters are internal, so only QueryServerHealth fills these flags.
        /// </summary>
        public bool StorageCorrupted { get; internal set; }
        public bool UnexpectedShutdown { get; internal set; }
    }

    internal sealed class ServiceConnection
    {
        /// <summary>
        /// Created once per connection; each request gets its own channel from it.
        /// </summary>
        readonly DuplexChannelFactory<IServiceContract> _channelFactory;

        public ServiceConnection(string host, int port)
        {
            // The duplex factory needs a callback object; one shared instance serves every
            // connection.
            _channelFactory = Configuration.CreateServiceChannelFactory(host, port, NullServiceCallbackChannel.Singleton);
        }

        /// <summary>
        /// Runs one action on a new channel and disposes the channel afterwards, even when the
        /// action throws. Typed faults are caught from most specific down, and catches inside the
        /// caller's lambda run before these.
        /// </summary>
        public void DoRequest(Action<IServiceContract> action)
        {
            var channel = _channelFactory.CreateChannel();

            using (var autoCloseChannel = new AutoCloseChannel(channel))
            {
                try
                {
                    action(channel);
                }
                catch (FaultException<TimeoutFaultContract> ex)
                {
                    throw new TimeoutException(ex.Message);
                }
                catch (FaultException<OperationCanceledFaultContract> ex)
                {
                    throw new OperationCanceledException(ex.Message);
                }
                catch (FaultException<UnauthorizedAccessFaultContract> ex)
                {
                    throw new UnauthorizedAccessException(ex.Message);
                }
                catch (FaultException<NoSuchObjectFaultContract> ex)
                {
                    throw new KeyNotFoundException(ex.Message);
                }
                catch (FaultException<ServiceFaultContract> ex)
                {
                    throw new InvalidOperationException(ex.Message);
                }
                catch (FaultException ex) when (ex.GetType() == typeof(FaultException))
                {
                    // Mono delivers the faults untyped: map them by the fault contract their action or code names.
                    string name = ex.Action + "/" + ex.Code?.Name;
                    // The checks run in order and the first match wins. For example, an action
                    // ending in "TimeoutFaultContract" with a null code gives a name ending in "/"
                    // and maps to TimeoutException; a name with no match falls through to
                    // InvalidOperationException.
                    if (name.Contains(nameof(TimeoutFaultContract)))
                        throw new TimeoutException(ex.Message);
                    if (name.Contains(nameof(OperationCanceledFaultContract)))
                        throw new OperationCanceledException(ex.Message);
                    if (name.Contains(nameof(UnauthorizedAccessFaultContract)))
                        throw new UnauthorizedAccessException(ex.Message);
                    if (name.Contains(nameof(NoSuchObjectFaultContract)))
                        throw new KeyNotFoundException(ex.Message);
                    throw new InvalidOperationException(ex.Message);
                }
            }
        }
    }
}
