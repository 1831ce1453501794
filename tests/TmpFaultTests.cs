using System;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using Print3dService;
using Xunit;
using Xunit.Abstractions;
namespace Print3d.Tests
{
    public class TmpFaultTests
    {
        readonly ITestOutputHelper _o; public TmpFaultTests(ITestOutputHelper o) { _o = o; }
        class Cb : IServiceCallbackContract { public void HandleNotifications(NotificationListDto l) {} }
        static Type Emit()
        {
            var module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("TS" + Guid.NewGuid().ToString("N")), AssemblyBuilderAccess.Run).DefineDynamicModule("TS");
            var type = module.DefineType("TS", TypeAttributes.Public | TypeAttributes.Class, typeof(object), new[] { typeof(IServiceContract) });
            type.DefineDefaultConstructor(MethodAttributes.Public);
            foreach (var method in typeof(IServiceContract).GetMethods())
            {
                var parameters = Array.ConvertAll(method.GetParameters(), p => p.ParameterType);
                var body = type.DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot, method.ReturnType, parameters);
                var il = body.GetILGenerator();
                il.Emit(OpCodes.Call, typeof(TmpFaultTests).GetMethod("Thrower"));
                il.Emit(OpCodes.Throw);
                type.DefineMethodOverride(body, method);
            }
            return type.CreateType();
        }
        public static Exception Thrower() => Mode == 0 ? new FaultException<NoSuchObjectFaultContract>(new NoSuchObjectFaultContract(), new FaultReason("x"), new FaultCode("NoSuchObjectFaultContract", "http://www.nordeno.com/Print3DService/2011/11"), NoSuchObjectFaultContract.Action) : Mode == 1 ? new FaultException("y") : (Exception)new NotSupportedException();
        static int Mode;
        void Run(int mode)
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0); l.Start(); var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            var t = Emit();
            var inst = (IServiceContract)Activator.CreateInstance(t);
            var host = new ServiceHost(t);
            var ep = Configuration.CreateServiceEndpoint("localhost", port, inst);
            if ((mode & 1) != 0) ep.Behaviors.Add(new Zendeno.UICultureAwareServiceOperation(System.Globalization.CultureInfo.InvariantCulture));
            if ((mode & 2) != 0) ep.Behaviors.Add(Nordeno.ServiceModel.XmlInsecureStringValidator.Default);
            if ((mode & 4) != 0) host.Description.Behaviors.Add(new Nordeno.ServiceModel.ServiceLoggingBehavior());
            host.AddServiceEndpoint(ep);
            host.Open();
            var f = Configuration.CreateServiceChannelFactory("localhost", port, new Cb());
            f.Endpoint.Binding.SendTimeout = TimeSpan.FromSeconds(4);
            try { f.CreateChannel().GetQueue(Guid.NewGuid()); } catch (Exception e) { _o.WriteLine(Mode + ": " + e.GetType().Name); }
            f.Abort(); host.Abort();
        }
        [Fact] public void Fault() { for (Mode = 0; Mode < 3; Mode++) Run(0); }
    }
}
