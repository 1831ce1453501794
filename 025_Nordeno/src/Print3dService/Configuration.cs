using System.Diagnostics;
using Nordeno.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Print3dService
{
    public sealed class Configurator
    {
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
            var dto = creationInformation.Remote.QueueId == Guid.Empty ?
                new QueueCreationDto() :
                new RemoteQueueCreationDto
                {
                    Host = creationInformation.Remote.Host,
                    Port = creationInformation.Remote.Port,
                    QueueId = creationInformation.Remote.QueueId
                };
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

        [Obsolete("remove this method when BPS 3.0 becomes minimum requirement")]
        public void UnassignFunctionDriver(Guid queueId, bool waitForCompletion)
        {
            QueueDriverSetup setup = GetDriverSetup(queueId);
            if (setup.DriverClassIds != null)
            {
                for (int i = 0; i < setup.DriverClassIds.Length; ++i)
                {
                    if (setup.DriverClassIds[i] == KnownDriverClass.Function)
                    {
                        var driverId = setup.DriverIds[i];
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

        public void UpdateDriverSetup(Guid queueId, QueueDriverSetupUpdate driverSetup, bool waitForCompletion,
            bool driverMayAbsent = false)
        {
            _ = driverMayAbsent;

            _connection.DoRequest(service =>
            {
                UpdateDriverParameters request = new UpdateDriverParameters
                {
                    QueueId = queueId,
                    AddDriverIds = driverSetup.AddDriverIds,
                    RemoveDriverIds = driverSetup.RemoveDriverIds,
                    WaitForCompletion = waitForCompletion
                };

                var asyncResult = service.BeginControlServer(request, null, null);
                try
                {
                    service.EndControlServer(asyncResult);
                }
                catch (FaultException<NoSuchObjectFaultContract> ex)
                    when (driverMayAbsent && ex.Detail.ObjectId == request.RemoveDriverIds[0])
                {
                    Trace.TraceWarning(ex.ToString());
                }
            });
        }

        public QueueDriverSetup GetDriverSetup(Guid queueId)
        {
            QueryDriverParameters request = new QueryDriverParameters { QueueId = queueId, IncludeDto = true };
            QueryDriverResult response = null;

            _connection.DoRequest(service =>
            {
                var asyncResult = service.BeginControlServer(request, null, null);
                response = (QueryDriverResult)service.EndControlServer(asyncResult);
            });

            return new QueueDriverSetup
            {
                DriverIds = response.Drivers?.Select(d => d.Id).ToArray(),
                DriverClassIds = response.Drivers?.Select(d => d.ClassId).ToArray()
            };
        }

        public void StartDriver(Guid queueId, Guid driverId)
        {
            _connection.DoRequest(service =>
            {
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
                var request = new ConfigureDriverHostParameters { QueryOnly = true };
                var asyncResult = service.BeginControlServer(request, null, null);
                response = (ConfigureDriverHostResult)service.EndControlServer(asyncResult);
            });

            return new DriverHostStartupInformation(response);
        }

        public void SetDriverHostStartupInformation(DriverHostStartupInformation startupInformation)
        {
            ConfigureDriverHostParameters request = startupInformation.ToServerRequest();
            _connection.DoRequest(service =>
            {
                var asyncResult = service.BeginControlServer(request, null, null);
                service.EndControlServer(asyncResult);
            });
        }

        public ServerHealthReport QueryServerHealth(bool acknowledge = false)
        {
            QueryHealthResult response = null;
            _connection.DoRequest(service =>
            {
                var asyncResult = service.BeginControlServer(
                    new QueryHealthParameters() { Acknowledged = acknowledge }, null, null);
                response = (QueryHealthResult)service.EndControlServer(asyncResult);
            });

            return new ServerHealthReport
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

            return response.Drivers.Select(d => d.Id);
        }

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

    [Serializable]
    public struct QueueDriverSetupUpdate
    {
        public Guid[] AddDriverIds { get; set; }
        public Guid[] RemoveDriverIds { get; set; }
    }

    [Serializable]
    public struct QueueDriverSetup
    {
        public Guid[] DriverIds { get; set; }
        public Guid[] DriverClassIds { get; set; }
    }
    

    public struct DeviceCreationInformation
    {
        public string Name { get; set; }
        public Guid ModelId { get; set; }
    }

    [Serializable]
    public sealed class DriverHostStartupInformation
    {
        byte[] _defaultEncryptedCredential;
        bool _defaultEncryptedCredentialSet;
        readonly Dictionary<Guid, byte[]> _driverEncryptedCredentials = new Dictionary<Guid, byte[]>();
        readonly Dictionary<Guid, byte[]> _queueEncryptedCredentials = new Dictionary<Guid, byte[]>();

        public DriverHostStartupInformation()
        { }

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
            _driverEncryptedCredentials[driverId] = credential != null ?
                  Nordeno.Security.CredentialHelper.EncryptCredential(credential) : null;
        }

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
            _queueEncryptedCredentials[queueId] = credential != null ?
                Nordeno.Security.CredentialHelper.EncryptCredential(credential) : null;
        }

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

        public struct RemoteInformation
        {
            public Guid QueueId { get; set; }
            public string Host { get; set; }
            public int Port { get; set; }
        }
    }

    public struct ServerHealthReport
    {
        public bool StorageCorrupted { get; internal set; }
        public bool UnexpectedShutdown { get; internal set; }
    }

    internal sealed class ServiceConnection
    {
        readonly DuplexChannelFactory<IServiceContract> _channelFactory;

        public ServiceConnection(string host, int port)
        {
            _channelFactory = Configuration.CreateServiceChannelFactory(host, port, NullServiceCallbackChannel.Singleton);
        }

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
            }
        }
    }
}
