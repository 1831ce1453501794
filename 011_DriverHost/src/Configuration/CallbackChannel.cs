/*
 * Forwards each service callback through a small pool of channels made by one factory. A call
 * takes an idle channel from the bag or creates one, runs on it alone, and gives it back only
 * after the call returns. Concurrent calls therefore never share a channel, and the pool grows to
 * the highest number of calls in flight at once.
 */
using DriverWrapperContracts;
using Property = DriverWrapperContracts.Property;
using System;
using System.Collections.Concurrent;
using System.ServiceModel;

namespace DriverHost.Configuration
{
    /// <summary>
    /// A driver host's channel for its callbacks to the service: each call goes over a connection that carries no other call
    /// while it lasts (Mono's net.tcp takes the reply of a request from whatever message comes next on its connection).
    /// </summary>
    internal sealed class CallbackChannel : IServiceCallbackContract
    {
        private readonly ChannelFactory<IServiceCallbackContract> _factory;
        private readonly ConcurrentBag<IServiceCallbackContract> _idleChannels = new ConcurrentBag<IServiceCallbackContract>();

        public CallbackChannel(ChannelFactory<IServiceCallbackContract> factory)
        {
            _factory = factory;
        }

        private T Call<T>(Func<IServiceCallbackContract, T> call)
        {
            // Taking the channel out of the bag is what keeps it private to this call; for
            // example, two simultaneous calls on an empty bag create two channels, and both go
            // back afterwards.
            if (!_idleChannels.TryTake(out IServiceCallbackContract channel))
            {
                channel = _factory.CreateChannel();
            }

            // A channel whose call failed is not used again.
            T result = call(channel);
            _idleChannels.Add(channel);
            return result;
        }

        private void Call(Action<IServiceCallbackContract> call)
        {
            // Wraps the void call as one returning a dummy value, so both kinds share the
            // take-and-return path.
            Call(channel =>
            {
                call(channel);
                return true;
            });
        }

        /// <summary>
        /// Every contract member goes through Call, so none of them uses a channel that another
        /// call is using at the same moment.
        /// </summary>
        public void NotifyOperationCompleted(int operationId, int orderNo, OperationResponse response) => Call(channel => channel.NotifyOperationCompleted(operationId, orderNo, response));

        public void NotifyOperationProgressChanged(int operationId, int orderNo, OperationProgressDto progress) => Call(channel => channel.NotifyOperationProgressChanged(operationId, orderNo, progress));

        public void NotifyDeviceStateChanged(DeviceStateDto state) => Call(channel => channel.NotifyDeviceStateChanged(state));

        public void NotifyProcessorsReleased(int operationId, Guid[] processorIds) => Call(channel => channel.NotifyProcessorsReleased(operationId, processorIds));

        public PrintRequest TryGetPrintRequest(string uploadId) => Call(channel => channel.TryGetPrintRequest(uploadId));

        public void NotifyPropertiesChanged(Property[] properties) => Call(channel => channel.NotifyPropertiesChanged(properties));

        public void NotifyPrintDetailsStateChanged(string uploadId, int operationId, PrintDetailsState state) => Call(channel => channel.NotifyPrintDetailsStateChanged(uploadId, operationId, state));

        public NotifyEventResponse NotifyEvent(NotifyEventRequest request) => Call(channel => channel.NotifyEvent(request));

        public OperationResponse DelegateOperation(OperationRequest request) => Call(channel => channel.DelegateOperation(request));
    }
}
