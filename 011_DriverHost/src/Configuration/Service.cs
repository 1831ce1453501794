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
            };
            binding.ReaderQuotas.MaxStringContentLength = binding.MaxBufferSize;

            return binding;
        }

        static string CreateAddress(Guid hostId, int port)
        {
            return $"net.tcp://localhost:{port}/DriverHost_{hostId}";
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
            return new ServiceEndpoint(ContractDescription.GetContract(typeof(IServiceContract), serviceImplementation), CreateBinding(), new EndpointAddress(CreateAddress(hostId, port)));
        }

        public static DuplexChannelFactory<IServiceContract> CreateChannelFactory(Guid hostId, int port, IServiceCallbackContract callback)
        {
            return new DuplexChannelFactory<IServiceContract>(callback, CreateBinding(), CreateAddress(hostId, port));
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
