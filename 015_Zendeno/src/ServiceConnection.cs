/*
 * Keeps one duplex service channel, opening it on first use and again after it faults or closes.
 * Every call goes through Call, which turns service faults into ordinary .NET exceptions. File
 * transfers use a second factory whose port is asked of the service on first use. Notifications
 * pushed by the service go through the callback handler to the constructor's delegate. After
 * Disconnect, anything that needs the duplex channel throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// The duplex channel of a <see cref="Manager"/>: calls the service and maps its faults to .NET exceptions.
    /// </summary>
    internal sealed class ServiceConnection
    {
        /// <summary>
        /// Guards _channel, _disconnected and the lazy creation of _fileTransferFactory.
        /// </summary>
        readonly object _lock = new object();
        readonly CallbackHandler _callback;
        readonly DuplexChannelFactory<IServiceContract> _factory;
        IServiceContract _channel;
        ChannelFactory<IFileTransferContract> _fileTransferFactory;
        /// <summary>
        /// Set by Disconnect and never cleared, so a disconnected instance cannot reconnect.
        /// </summary>
        bool _disconnected;

        public ServiceConnection(string host, int port, Action<NotificationListDto> notified)
        {
            _callback = new CallbackHandler(notified);
            _factory = Configuration.CreateServiceChannelFactory(host, port, _callback);
            Host = host;
        }

        public string Host { get; }

        public event EventHandler ConnectionLost;

        IServiceContract Channel
        {
            get
            {
                lock (_lock)
                {
                    if (_disconnected)
                        throw new ObjectDisposedException(nameof(Manager));
                    // A faulted or closed channel is replaced rather than reused, so the first
                    // call after a connection loss opens a new one.
                    if (_channel == null || ((ICommunicationObject)_channel).State != CommunicationState.Opened)
                    {
                        // The event handlers capture this channel, so OnConnectionLost can tell a
                        // late event of a replaced channel from one of the current channel.
                        var channel = _factory.CreateChannel(new InstanceContext(_callback));
                        ((ICommunicationObject)channel).Open();
                        ((ICommunicationObject)channel).Faulted += (sender, e) => OnConnectionLost(channel);
                        ((ICommunicationObject)channel).Closed += (sender, e) => OnConnectionLost(channel);
                        _channel = channel;
                    }
                    return _channel;
                }
            }
        }

        void OnConnectionLost(IServiceContract channel)
        {
            lock (_lock)
            {
                // Faulted followed by Closed on the same channel raises ConnectionLost only once,
                // because the first event clears _channel and the second then fails the
                // comparison.
                if (_disconnected || channel != _channel)
                    return;
                _channel = null;
            }
            // Raised outside the lock, so handlers do not run while holding it.
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        public void Call(Action<IServiceContract> action)
        {
            Call(service =>
            {
                action(service);
                return true;
            });
        }

        public T Call<T>(Func<IServiceContract, T> action)
        {
            try
            {
                // Only FaultException is translated; other communication errors and
                // ObjectDisposedException pass through unchanged.
                return action(Channel);
            }
            catch (FaultException ex)
            {
                throw MapFault(ex);
            }
        }

        public T TransferFile<T>(Func<IFileTransferContract, T> action)
        {
            // Call reads Channel, which takes this same lock again on this thread; a C# lock
            // allows that.
            lock (_lock)
            {
                if (_fileTransferFactory == null)
                {
                    var port = Call(service => service.GetServiceInformation().FileTransferPort);
                    _fileTransferFactory = Configuration.CreateFileTransferChannelFactory(Host, port);
                }
            }
            // Each transfer gets its own channel from the shared factory.
            var channel = _fileTransferFactory.CreateChannel();
            var result = default(T);
            try
            {
                result = action(channel);
                return result;
            }
            catch (FaultException ex)
            {
                throw MapFault(ex);
            }
            finally
            {
                // A downloaded stream is read from its channel after the call.
                if (!(result is System.IO.Stream))
                    Close((ICommunicationObject)channel);
            }
        }

        /// <summary>
        /// Maps a service fault to the exception the callers catch (typed faults, or their action where
        /// the runtime delivers untyped ones).
        /// </summary>
        internal static Exception MapFault(FaultException ex)
        {
            // The first match wins: a typed FaultException<T>, or an untyped fault whose contract
            // name IsFault finds. Anything else becomes InvalidOperationException.
            if (ex is FaultException<TimeoutFaultContract> || IsFault(ex, nameof(TimeoutFaultContract)))
                return new TimeoutException(ex.Message, ex);
            if (ex is FaultException<OperationCanceledFaultContract> || IsFault(ex, nameof(OperationCanceledFaultContract)))
                return new OperationCanceledException(ex.Message, ex);
            if (ex is FaultException<UnauthorizedAccessFaultContract> || IsFault(ex, nameof(UnauthorizedAccessFaultContract)))
                return new UnauthorizedAccessException(ex.Message, ex);
            if (ex is FaultException<NoSuchObjectFaultContract> || IsFault(ex, nameof(NoSuchObjectFaultContract)))
                return new KeyNotFoundException(ex.Message, ex);
            return new InvalidOperationException(ex.Message, ex);
        }

        /// <summary>
        /// Example: an Action ending in "/NoSuchObjectFaultContract" matches that contract, while
        /// one ending in "/XNoSuchObjectFaultContract" does not, because of the slash.
        /// </summary>
        static bool IsFault(FaultException ex, string contractName) =>
            (ex.Action != null && ex.Action.EndsWith("/" + contractName, StringComparison.Ordinal)) ||
            (ex.Code != null && ex.Code.Name == contractName);

        public void Disconnect()
        {
            IServiceContract channel;
            lock (_lock)
            {
                _disconnected = true;
                channel = _channel;
                _channel = null;
            }
            // Closing raises Closed, but OnConnectionLost then sees _disconnected and does not
            // raise ConnectionLost.
            Close((ICommunicationObject)channel);
            Close(_factory);
            // Null when no file was ever transferred; Close skips null.
            Close(_fileTransferFactory);
        }

        static void Close(ICommunicationObject communicationObject)
        {
            if (communicationObject != null)
                Utilities.CloseConnection(communicationObject);
        }

        /// <summary>
        /// Notifications are handled one at a time and are not marshalled to the synchronization
        /// context of the thread that opened the channel.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single, UseSynchronizationContext = false)]
        sealed class CallbackHandler : IServiceCallbackContract
        {
            readonly Action<NotificationListDto> _notified;

            public CallbackHandler(Action<NotificationListDto> notified)
            {
                _notified = notified;
            }

            public void HandleNotifications(NotificationListDto notificationList)
            {
                _notified(notificationList);
            }
        }
    }
}
