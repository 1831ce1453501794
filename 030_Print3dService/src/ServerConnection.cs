/*
 * Manages one shared WCF duplex connection per remote host and port, used by every queue on that
 * server. ServerConnectionManager keys connections by lower-cased host and port, creates one on
 * the first Connect and disposes it when the last queue disconnects. ServerConnection lazily opens
 * a shared service channel and recreates it after it drops. It re-sends the notification filters
 * for all registered queues whenever they change or a new channel opens, and routes incoming
 * notifications to each queue's handler. It also offers per-call channels for requests with other
 * timeouts or callbacks, and a file transfer channel whose port is read from the service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Nordeno.CodeMaintenance;
using Nordeno.Diagnostics;
using Nordeno.ServiceModel;
using Zendeno;

namespace Print3dService
{
    internal static class ServerConnectionExtensions
    {
        /// <summary>
        /// Turns the void DoRequest into one that returns a value, by capturing the action's result
        /// in a closure.
        /// </summary>
        public static TResponse DoRequest<TResponse>(
            this IServerConnection connection,
            Func<IServiceContract, TResponse> action)
        {
            var response = default(TResponse);
            connection.DoRequest(service => response = action(service));
            return response;
        }

    }

    internal sealed class ServerConnection :
        IDisposable,
        IServerConnection
    {

        /// <summary>
        /// Guards creation of the shared channel and listener, and every change to the handler map
        /// and notification filters.
        /// </summary>
        readonly object _serviceLock = new object();
        readonly Guid _machineId;
        readonly string _host;
        readonly int _port;
        readonly CancellationTokenSource _serviceListenerCts =
            new CancellationTokenSource();
        DuplexChannelFactory<IServiceContract> _serviceChannelFactory;
        IServiceContract _serviceChannel;
        RemoteServerListener _serviceListener;
        /// <summary>
        /// Replaced by a new copy on every change rather than edited, so DispatchNotifications
        /// reads it without the lock and never sees a half-updated map.
        /// </summary>
        Dictionary<Guid, IServerNotificationHandler> _queueIdToNotificationHandler =
            new Dictionary<Guid, IServerNotificationHandler>();
        NotificationFilterBaseDto[] _notificationFilters =
            Array.Empty<NotificationFilterBaseDto>();
        /// <summary>
        /// Set when the filters have changed since they were last sent; GetSharedServiceChannel
        /// sends them on the next request.
        /// </summary>
        bool _notificationFiltersUpdated;
        readonly object _fileTransferLock = new object();
        ChannelFactory<IFileTransferContract>
            _fileTransferChannelFactory;
        IFileTransferContract _fileTransferChannel;

        public ServerConnection(
            Guid machineId,
            string host,
            int port)
        {
            _machineId = machineId;
            _host = host;
            _port = port;
        }

        /// <summary>
        /// Cancels the listener token first, so dispatching stops. It then unsubscribes with an
        /// empty filter list if any filters exist or are pending, but only over a live channel, and
        /// connection errors during that step are just traced.
        /// </summary>
        public void Dispose()
        {
            _serviceListenerCts.Cancel();
            if (_notificationFilters.Any() ||
                _notificationFiltersUpdated)
            {
                if (_serviceChannel != null &&
                    ((ICommunicationObject)_serviceChannel).IsConnectionAlive())
                {
                    try
                    {
                        _serviceChannel.SetNotificationParameters(
                            new NotificationParametersDto
                            {
                                Filters =
                                    Array.Empty<NotificationFilterBaseDto>()
                            });
                    }
                    catch (Exception e) when (e.IsConnectionError())
                    {
                        Trace.TraceWarning($"Failed to unsubscribe: {e}");
                    }
                }
            }
            _serviceChannelFactory?.CloseConnection();
            _serviceListener?.Dispose();
            _fileTransferChannelFactory?.CloseConnection();
            _serviceListenerCts.Dispose();
        }

        /// <summary>
        /// A channel counts as disconnected when it was never created or its communication object
        /// is no longer alive.
        /// </summary>
        static bool IsDisconnected(object channel) => channel == null ||
                                                      !((ICommunicationObject)channel).IsConnectionAlive();

        /// <summary>
        /// Callers hold _serviceLock. The one factory is reused for every channel, shared or
        /// per-call.
        /// </summary>
        void InitializeServiceChannelFactoryOnce()
        {
            if (_serviceChannelFactory == null)
            {
                _serviceChannelFactory = Configuration
                    .CreateServiceChannelFactory(
                        _host, _port, NullServiceCallbackChannel.Singleton);
            }
        }

        /// <summary>
        /// Double-checked: the unlocked test skips the lock on the common path, and the check is
        /// repeated inside. A dead channel gets a new listener and channel, with the filters marked
        /// for sending if any exist. Pending filters are then sent before the channel is returned.
        /// </summary>
        IServiceContract GetSharedServiceChannel()
        {
            if (IsDisconnected(_serviceChannel) ||
                _notificationFiltersUpdated)
            {
                lock (_serviceLock)
                {
                    if (IsDisconnected(_serviceChannel))
                    {
                        InitializeServiceChannelFactoryOnce();
                        // The old listener is disposed before a new one is created and attached to
                        // the new channel's instance context.
                        _serviceListener?.Dispose();
                        _serviceListener =
                            new RemoteServerListener(_serviceListenerCts.Token);
                        _serviceListener.Notified +=
                            DispatchNotifications;
                        _serviceChannel = _serviceChannelFactory.CreateChannel(
                            new InstanceContext(_serviceListener.Channel));
                        _notificationFiltersUpdated =
                            _notificationFilters.Any();
                    }
                    if (_notificationFiltersUpdated)
                    {
                        _serviceChannel.SetNotificationParameters(
                            new NotificationParametersDto
                            {
                                Filters = _notificationFilters
                            });
                        _notificationFiltersUpdated = false;
                    }
                }
            }
            return _serviceChannel;
        }

        /// <summary>
        /// Creates a separate channel whose callbacks go to the given object instead of the shared
        /// listener.
        /// </summary>
        IServiceContract CreateServiceChannel(
            IServiceCallbackContract callbackChannel)
        {
            if (_serviceChannelFactory == null)
            {
                lock (_serviceLock)
                {
                    InitializeServiceChannelFactoryOnce();
                }
            }
            return _serviceChannelFactory.CreateChannel(
                new InstanceContext(callbackChannel));
        }

        #region Implementation of IServerConnection

        /// <summary>
        /// Registering a second handler for the same queue id replaces the first. The full filter
        /// list is rebuilt from all queue ids and sent on the next request.
        /// </summary>
        public void AddNotificationListener(
            Guid queueId, IServerNotificationHandler handler)
        {
            lock (_serviceLock)
            {
                var queueIdToNotificationHandler =
                    new Dictionary<Guid, IServerNotificationHandler>(
                        _queueIdToNotificationHandler);
                queueIdToNotificationHandler[queueId] = handler;
                _queueIdToNotificationHandler = queueIdToNotificationHandler;
                _notificationFilters = queueIdToNotificationHandler.Keys
                    .SelectMany(GetNotificationFilters).ToArray();
                _notificationFiltersUpdated = true;
            }
        }

        /// <summary>
        /// lastRemoved reports whether no queues remain, which the manager uses to decide whether
        /// to dispose the connection.
        /// </summary>
        public void RemoveNotificationListener(
            Guid queueId, out bool lastRemoved)
        {
            lock (_serviceLock)
            {
                var queueIdToNotificationHandler =
                    new Dictionary<Guid, IServerNotificationHandler>(
                        _queueIdToNotificationHandler);
                DebugHelper.Verify(
                    queueIdToNotificationHandler.Remove(queueId));
                _queueIdToNotificationHandler = queueIdToNotificationHandler;
                _notificationFilters = queueIdToNotificationHandler.Keys
                    .SelectMany(GetNotificationFilters).ToArray();
                _notificationFiltersUpdated = true;
                lastRemoved =
                    !_queueIdToNotificationHandler.Any();
            }
        }

        /// <summary>
        /// Five filters per queue. The three job filters include non-browsable jobs and exclude
        /// jobs submitted from this machine, and every filter except job removal asks for the full
        /// DTO.
        /// </summary>
        IEnumerable<NotificationFilterBaseDto> GetNotificationFilters(
            Guid queueId)
        {
            return new NotificationFilterBaseDto[]
                   {
                       new QueueUpdatedNotificationFilterDto
                       {
                           QueueId = queueId,
                           IncludeDto = true
                       },
                       new DeviceStateChangedNotificationFilterDto
                       {
                           QueueId = queueId,
                           IncludeDto = true
                       },
                       new JobAddedNotificationFilterDto
                       {
                           QueueId = queueId,
                           IncludeDto = true,
                           IncludeNonBrowsable = true,
                           ExcludedSubmitMachineId = _machineId
                       },
                       new JobRemovedNotificationFilterDto
                       {
                           QueueId = queueId,
                           IncludeNonBrowsable = true,
                           ExcludedSubmitMachineId = _machineId
                       },
                       new JobUpdatedNotificationFilterDto
                       {
                           QueueId = queueId,
                           IncludeDto = true,
                           IncludeNonBrowsable = true,
                           ExcludedSubmitMachineId = _machineId
                       },
                   };
        }

        /// <summary>
        /// Handles the listener's Notified event and stops mid-batch once the connection is
        /// disposed. Each notification goes to the handler registered for its queue id; the
        /// dictionary indexer throws for an id with no handler, and an unknown notification type is
        /// a logic error.
        /// </summary>
        void DispatchNotifications(
            IEnumerable<NotificationBaseDto> notifications)
        {
            foreach (var notification in notifications)
            {
                if (_serviceListenerCts.IsCancellationRequested)
                {
                    return;
                }

                switch (notification)
                {
                    case QueueUpdatedNotificationDto dto:
                        _queueIdToNotificationHandler[dto.QueueId].QueueUpdated(
                            dto);
                        continue;
                    case DeviceStateChangedNotificationDto dto:
                        _queueIdToNotificationHandler[dto.QueueId]
                            .DeviceStateChanged(dto);
                        continue;
                    case JobAddedNotificationDto dto:
                        _queueIdToNotificationHandler[dto.QueueId]
                            .JobAdded(dto);
                        continue;
                    case JobRemovedNotificationDto dto:
                        _queueIdToNotificationHandler[dto.QueueId]
                            .JobRemoved(dto);
                        continue;
                    case JobUpdatedNotificationDto dto:
                        _queueIdToNotificationHandler[dto.QueueId]
                            .JobUpdated(dto);
                        continue;

                    default:
                        throw new LogicErrorException(
                            "Unexpected notification: " + notification);
                }
            }
        }

        /// <summary>
        /// Every request at the default timeout shares one channel.
        /// </summary>
        public void DoRequest(Action<IServiceContract> action)
        {
            try
            {
                var channel = GetSharedServiceChannel();
                action.Invoke(channel);
            }
            catch (Exception e) when (e is System.Net.Sockets.SocketException || e is System.IO.IOException)
            {
                // Mono: a refused or lost connection comes as the socket's error and leaves the channel open: fail as WCF does, and the next request opens a new channel.
                _serviceChannel = null;
                throw new CommunicationException(e.Message, e);
            }
        }

        /// <summary>
        /// A fresh channel is opened for this call alone and disposed through AutoCloseChannel when
        /// the block exits.
        /// </summary>
        public void DoRequest(
            Action<IServiceContract> action,
            TimeSpan timeout,
            IServiceCallbackContract callback)
        {
            var channel = CreateServiceChannel(callback);
            using (new AutoCloseChannel(channel))
            {
                // Mono sets the socket's send timeout from it in milliseconds: an infinite timeout becomes the longest it takes.
                ((IContextChannel)channel).OperationTimeout = timeout == TimeSpan.MaxValue ? TimeSpan.FromMilliseconds(int.MaxValue) : timeout;
                action.Invoke(channel);
            }
        }

        /// <summary>
        /// Requests at the configured default timeout go through the shared channel. Any other
        /// timeout gets a per-call channel with no callbacks.
        /// </summary>
        public void DoRequest(Action<IServiceContract> action, TimeSpan timeout)
        {
            if (Configuration.ServiceOperationDefaultTimeout == timeout)
            {
                DoRequest(action);
            }
            else
            {
                DoRequest(action, timeout, NullServiceCallbackChannel.Singleton);
            }
        }
        /// <summary>
        /// On first use this builds the file transfer factory, asking the service for its file port
        /// over the shared channel, so the port is read once per connection. The action is handed a
        /// FileTransferPerCallChannel built over that factory.
        /// </summary>
        public void DoFileTransfer(
            Action<IFileTransferContract> action)
        {
            if (IsDisconnected(_fileTransferChannel))
            {
                lock (_fileTransferLock)
                {
                    if (IsDisconnected(_fileTransferChannel))
                    {
                        if (_fileTransferChannelFactory == null)
                        {
                            var fileTransferPort = 0;
                            DoRequest(service =>
                            {
                                fileTransferPort =
                                    service.GetServiceInformation()
                                        .FileTransferPort;
                            });
                            _fileTransferChannelFactory = Configuration
                                .CreateFileTransferChannelFactory(
                                    _host, fileTransferPort);
                        }
                        _fileTransferChannel =
                            _fileTransferChannelFactory.CreateChannel();
                    }
                }
            }
            action.Invoke(new FileTransferPerCallChannel(_fileTransferChannelFactory));
        }

        #endregion

    }

    sealed class ServerConnectionManager : IServerConnectionManager
    {
        readonly Guid _machineId;

        /// <summary>
        /// Lower-cases the host so different spellings of one server map to one connection: "Host"
        /// and "host" on port 80 both give "host:80".
        /// </summary>
        static string FormatAddress(string host, int port)
        {
            return $"{host.ToLowerInvariant()}:{port}";
        }

        readonly object _addressToConnectionLock = new object();
        readonly Dictionary<string, ServerConnection>
            _addressToConnection =
                new Dictionary<string, ServerConnection>();

        public ServerConnectionManager(Guid machineId)
        {
            _machineId = machineId;
        }

        #region Implementation of IServerConnectionManager

        /// <summary>
        /// The connection is found or created and the handler added under one lock, so a concurrent
        /// Disconnect can't dispose the connection between those two steps.
        /// </summary>
        public IServerConnection Connect(
            Queue queue, IServerNotificationHandler notificationHandler)
        {
            var address = FormatAddress(queue.Host, queue.Port);
            ServerConnection connection;
            lock (_addressToConnectionLock)
            {
                if (!_addressToConnection.TryGetValue(address, out connection))
                {
                    connection =
                        new ServerConnection(
                            _machineId, queue.Host, queue.Port);
                    _addressToConnection.Add(address, connection);
                }
                connection.AddNotificationListener(
                    queue.Id, notificationHandler);
            }
            return connection;
        }

        /// <summary>
        /// The queue must have been connected, or the dictionary lookup throws. The connection is
        /// removed from the map under the lock and disposed after it, so a later Connect to the
        /// same address builds a new one.
        /// </summary>
        public void Disconnect(Queue queue)
        {
            var address = FormatAddress(queue.Host, queue.Port);
            var lastRemoved = false;
            ServerConnection connection;
            lock (_addressToConnectionLock)
            {
                connection = _addressToConnection[address];
                connection.RemoveNotificationListener(
                    queue.Id, out lastRemoved);
                if (lastRemoved)
                {
                    DebugHelper.Verify(_addressToConnection.Remove(address));
                }
            }
            if (lastRemoved)
            {
                connection.Dispose();
            }
        }

        #endregion

    }

    // == ConnectionLoopException ==

    sealed class ConnectionLoopException : ApplicationException
    {
        /// <summary>
        /// Used when the remote service reports this machine's own id.
        /// </summary>
        public ConnectionLoopException()
            : base("A network connection loop is detected.")
        {
        }
    }
}
