/*
 * Hooks every lifecycle event of a client channel (opening, opened, closing, closed, faulted) to
 * write a trace line tagged with the channel's session ID, using one shared stateless instance.
 */
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;

namespace Print3dService
{
    internal sealed class ClientChannelTracer : IChannelInitializer
    {
        public static IChannelInitializer Singleton { get; } = new ClientChannelTracer();

        private ClientChannelTracer()
        {
        }

        public void Initialize(IClientChannel channel)
        {
            // The lambdas capture channel, so SessionId and LocalAddress are read when each event
            // fires, not when Initialize runs.
            channel.Opening += (a, b) => Trace.WriteLine($"CLIENT CONNECTING: SessionID = {channel.SessionId}: {channel.LocalAddress}...");
            channel.Opened += (a, b) => Trace.WriteLine("CLIENT CONNECTED: SessionID = " + channel.SessionId);
            channel.Closing += (a, b) => Trace.WriteLine("CLIENT DISCONNECTING: SessionID = " + channel.SessionId + "...");
            channel.Closed += (a, b) => Trace.WriteLine("CLIENT DISCONNECTED: SessionID = " + channel.SessionId);
            channel.Faulted += (a, b) => Trace.WriteLine("CLIENT FAULTED: SessionID = " + channel.SessionId);
        }
    }
}
