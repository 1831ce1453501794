using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace DriverHost.Configuration
{
    public static class Service
    {
        static NetTcpBinding CreateBinding()
        {
            const int MaxBufferSizeMB = 10;
            const int MaxBufferSize = MaxBufferSizeMB * 1024 * 1024;
            
            var binding = new NetTcpBinding
            {
                TransferMode = TransferMode.Buffered,
                ReceiveTimeout = TimeSpan.MaxValue,
                Security = { Mode = SecurityMode.None },
                MaxBufferSize = MaxBufferSize,
                MaxReceivedMessageSize = MaxBufferSize,
                HostNameComparisonMode = HostNameComparisonMode.Exact,
            };
            binding.ReaderQuotas.MaxStringContentLength = binding.MaxBufferSize;

            return binding;
        }

        static string CreateAddress(Guid hostId, int port)
        {
            return $"net.tcp://localhost:{port}/DriverHost_{hostId}";
        }

        static string CreateCallbackAddress(Guid hostId, int port)
        {
            return $"net.tcp://localhost:{port}/DriverHostCallback_{hostId}";
        }

        /// <summary>Gets the URI where the endpoint at <paramref name="address"/> listens: on the loopback interface only, as a named pipe would.</summary>
        static Uri CreateListenUri(string address)
        {
            return new UriBuilder(address) { Host = IPAddress.Loopback.ToString() }.Uri;
        }

        /// <summary>Gets a free local TCP port for a driver host's endpoint (passed to the host in its <see cref="ExecutionContext.Port"/>).</summary>
        public static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }

        public static ServiceEndpoint CreateEndpoint(Guid hostId, int port, object serviceImplementation)
        {
            string address = CreateAddress(hostId, port);
            return new ServiceEndpoint(ContractDescription.GetContract(typeof(IServiceContract), serviceImplementation), CreateBinding(), new EndpointAddress(address)) { ListenUri = CreateListenUri(address) };
        }

        public static DuplexChannelFactory<IServiceContract> CreateChannelFactory(Guid hostId, int port, IServiceCallbackContract callback)
        {
            return new DuplexChannelFactory<IServiceContract>(callback, CreateBinding(), CreateAddress(hostId, port));
        }

        /// <summary>
        /// Opens the service's endpoint for a driver host's callbacks (at <see cref="ExecutionContext.CallbackPort"/>). Mono's
        /// duplex net.tcp takes a reply from whatever message comes next on the connection, so the callbacks don't share the
        /// connection of the service's requests: the host makes them over connections of its own.
        /// </summary>
        public static ServiceHost OpenCallbackHost(Guid hostId, int port, IServiceCallbackContract callback)
        {
            var host = new ServiceHost(callback);
            var behavior = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            behavior.InstanceContextMode = InstanceContextMode.Single;
            behavior.ConcurrencyMode = ConcurrencyMode.Multiple;
            behavior.UseSynchronizationContext = false;

            string address = CreateCallbackAddress(hostId, port);
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IServiceCallbackContract), CreateBinding(), address, CreateListenUri(address));
            if (callback is IEndpointBehavior endpointBehavior)
            {
                endpoint.Behaviors.Add(endpointBehavior);
            }

            host.Open();
            return host;
        }

        /// <summary>Creates a driver host's channel for its callbacks to the service's endpoint (<see cref="OpenCallbackHost"/>).</summary>
        public static IServiceCallbackContract CreateCallbackChannel(Guid hostId, int port)
        {
            return new CallbackChannel(new ChannelFactory<IServiceCallbackContract>(CreateBinding(), CreateCallbackAddress(hostId, port)));
        }

        public static string GetReadyEventName(Guid hostId)
        {
            return "Global\\DriverHostReady_" + hostId.ToString();
        }

        public static string GetStopEventName(Guid hostId)
        {
            return "Global\\DriverHostStop_" + hostId.ToString();
        }
    }
}
