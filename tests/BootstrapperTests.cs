using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Bootstrapper;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Print3dService;
using Xunit;

namespace Print3d.Tests
{
    /// <summary>
    /// BuildProcessorSystem connects through <c>new Zendeno.Manager()</c>, so the service runs on the default port 45118.
    /// </summary>
    [Collection("Service on the default port")]
    public class BootstrapperTests
    {
        [Fact]
        public void PausesTheQueuesOfUpdatedDriversAndResumesThem()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var fileTransferPort = DriverHost.Configuration.Service.GetFreePort();
            using (var launcher = new ServiceLauncher(new Configuration { ServicePort = 45118, FileTransferPort = fileTransferPort, StorageDirectory = storage, InstallationDirectory = bin, FlushToDisk = false }))
            {
                launcher.Start();
                var factory = Configuration.CreateServiceChannelFactory("localhost", 45118, NullServiceCallbackChannel.Singleton);
                var service = factory.CreateChannel();
                var driverId = service.RegisterDriver(Path.Combine(bin, "SimulatedPrinter.xml"));
                var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = new Guid("2ec24c37-762f-4b5d-8858-ddced6c48901") });
                var queueId = service.RegisterQueue(new QueueCreationDto { Name = "Queue", DeviceId = deviceId, DriverIds = new[] { driverId } });

                Assert.Empty(BuildProcessorSystem.PauseDependentQueues(new[] { Guid.NewGuid() }, BuildProcessorSystem.PauseDependentQueuesOptions.None));
                Assert.False(service.GetQueue(queueId).Status.HasFlag(Zendeno.QueueStatus.Paused));

                var paused = Assert.Single(BuildProcessorSystem.PauseDependentQueues(new[] { driverId }, BuildProcessorSystem.PauseDependentQueuesOptions.None));
                Assert.Equal(queueId, paused.Id);
                Assert.False(paused.HasRunningJobs);
                Assert.True(service.GetQueue(queueId).Status.HasFlag(Zendeno.QueueStatus.Paused));

                BuildProcessorSystem.ResumeDependentQueues(new[] { paused.Id });
                Assert.False(service.GetQueue(queueId).Status.HasFlag(Zendeno.QueueStatus.Paused));
                factory.Abort();
            }
            Directory.Delete(storage, true);
        }

        [Fact]
        public void QuietInstallationRestartsOnlyWhenTheCommandLets()
        {
            foreach (var restart in new[] { Restart.Always, Restart.Never })
            {
                var application = new BootstrapperApp();
                var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
                typeof(BootstrapperApplication).GetProperty("Engine").SetValue(application,
                    Activator.CreateInstance(typeof(Engine), flags, null, new[] { new EngineStandIn().GetTransparentProxy() }, null));
                object command = new Command();
                typeof(Command).GetField("action", flags).SetValue(command, LaunchAction.Install);
                typeof(Command).GetField("display", flags).SetValue(command, Display.None);
                typeof(Command).GetField("restart", flags).SetValue(command, restart);
                typeof(BootstrapperApplication).GetProperty("Command").SetValue(application, command);

                new QuietInstallation(new Director(application, null));

                var result = ((IBootstrapperApplication)application).OnApplyComplete(0, ApplyRestart.RestartRequired);
                Assert.Equal(restart == Restart.Always, result == Result.Restart);
            }
        }

        /// <summary>
        /// The Burn engine's interface for the bootstrapper application: it knows no variables and does nothing.
        /// </summary>
        private sealed class EngineStandIn : RealProxy
        {
            public EngineStandIn() : base(typeof(IBootstrapperEngine))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var returnType = ((MethodInfo)call.MethodBase).ReturnType;
                var notFound = unchecked((int)0x80070490); // E_NOTFOUND
                return new ReturnMessage(returnType == typeof(int) ? (object)notFound : null, call.Args, call.ArgCount, call.LogicalCallContext, call);
            }
        }
    }
}
