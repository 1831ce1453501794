using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Bootstrapper;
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
    }
}
