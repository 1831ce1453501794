/*
 * Checks that the endpoint from Configuration.CreateServiceEndpoint and the channel factory from
 * CreateServiceChannelFactory agree on address and binding. A service type implementing
 * IServiceContract is emitted at runtime and hosted on a free port. A call through the client
 * channel must come back as a FaultException, which can only happen once the request has reached
 * the service.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using Print3dService;
using Xunit;

namespace Print3d.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Emits a service whose every operation throws, so that a call that reaches it comes back as a fault.
        /// </summary>
        private static Type EmitThrowingService()
        {
            // A Run-only dynamic assembly exists in memory for this application domain and cannot
            // be saved to disk.
            var module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ThrowingService"), AssemblyBuilderAccess.Run).DefineDynamicModule("ThrowingService");
            var type = module.DefineType("ThrowingService", TypeAttributes.Public | TypeAttributes.Class, typeof(object), new[] { typeof(IServiceContract) });
            type.DefineDefaultConstructor(MethodAttributes.Public);
            foreach (var method in typeof(IServiceContract).GetMethods())
            {
                var parameters = Array.ConvertAll(method.GetParameters(), p => p.ParameterType);
                // Virtual, Final and NewSlot make the method a sealed virtual in its own slot, as
                // an interface implementation must be; DefineMethodOverride then ties it to the
                // contract method.
                var body = type.DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot, method.ReturnType, parameters);
                var il = body.GetILGenerator();
                // The body ignores its arguments: it creates a NotSupportedException and throws
                // it, so no return value is ever pushed, whatever the return type.
                il.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(Type.EmptyTypes));
                il.Emit(OpCodes.Throw);
                type.DefineMethodOverride(body, method);
            }
            return type.CreateType();
        }

        [Fact]
        public void ServiceChannelReachesServiceEndpoint()
        {
            int port = DriverHost.Configuration.Service.GetFreePort();

            var serviceType = EmitThrowingService();
            var host = new ServiceHost(serviceType);
            // The host is built from the type, and the endpoint is also given an instance of that
            // same emitted type.
            host.AddServiceEndpoint(Configuration.CreateServiceEndpoint("localhost", port, (IServiceContract)Activator.CreateInstance(serviceType)));
            host.Open();
            var factory = Configuration.CreateServiceChannelFactory("localhost", port, NullServiceCallbackChannel.Singleton);
            try
            {
                // Without a listening endpoint this would be an EndpointNotFoundException, not the service's fault.
                Assert.ThrowsAny<FaultException>(() => factory.CreateChannel().GetServiceInformation());
            }
            finally
            {
                // Abort tears the factory and host down at once, without the graceful close
                // handshake and its timeout.
                factory.Abort();
                host.Abort();
            }
        }
    }
}
