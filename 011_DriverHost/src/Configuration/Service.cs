using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace DriverHost.Configuration
{
    public static class Service
    {
        static NetNamedPipeBinding CreateBinding()
        {
            const int MaxBufferSizeMB = 10;
            const int MaxBufferSize = MaxBufferSizeMB * 1024 * 1024;
            
            var binding = new NetNamedPipeBinding
            {
                TransferMode = TransferMode.Buffered,
                ReceiveTimeout = TimeSpan.MaxValue,
                Security = { Mode = NetNamedPipeSecurityMode.None },
                MaxBufferSize = MaxBufferSize,
                MaxReceivedMessageSize = MaxBufferSize,
            };
            binding.ReaderQuotas.MaxStringContentLength = binding.MaxBufferSize;

            return binding;
        }

        static string CreateAddress(Guid hostId)
        {
            return $"net.pipe://localhost/DriverHost_{hostId}";
        }

        public static ServiceEndpoint CreateEndpoint(Guid hostId, object serviceImplementation)
        {
            return new ServiceEndpoint(ContractDescription.GetContract(typeof(IServiceContract), serviceImplementation), CreateBinding(), new EndpointAddress(CreateAddress(hostId)));
        }

        public static DuplexChannelFactory<IServiceContract> CreateChannelFactory(Guid hostId, IServiceCallbackContract callback)
        {
            return new DuplexChannelFactory<IServiceContract>(callback, CreateBinding(), CreateAddress(hostId));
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
