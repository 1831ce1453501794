using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Print3dMonitor;
using Print3dService;
using Print3dViewModel;
using Zendeno;
using Xunit;
using Configuration = Print3dService.Configuration;

namespace Print3d.Tests
{
    public class MonitorTests
    {
        // The monitor's view as the queue connection uses it: the server to connect to.
        private sealed class View : IView
        {
            public View(int port) { ServerPort = port; }
            public string ServerHost => "localhost";
            public int ServerPort { get; }
            public IntPtr WindowHandle => IntPtr.Zero;
            public Zendeno.Telemetry.ITelemetryService Telemetry => null;
            public IViewTaskScheduler TaskScheduler => null;
            public bool CheckAccess() => true;
            public Task CloseAsync() => Task.FromResult(0);
            public bool HandleError(Exception e) => false;
            public void RunAsync(Action action) => action();
        }

        [Fact]
        public void JobListFollowsJobsAddedToAndRemovedFromTheQueue()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var configuration = new Configuration { ServicePort = DriverHost.Configuration.Service.GetFreePort(), FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = storage, InstallationDirectory = bin, FlushToDisk = false };
            using (var launcher = new ServiceLauncher(configuration))
            {
                launcher.Start();
                var factory = Configuration.CreateServiceChannelFactory("localhost", configuration.ServicePort, NullServiceCallbackChannel.Singleton);
                var service = factory.CreateChannel();
                var driverId = service.RegisterDriver(Path.Combine(bin, "SimulatedPrinter.xml"));
                var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = new Guid("2ec24c37-762f-4b5d-8858-ddced6c48901") });
                QueueConnection.QueueId = service.RegisterQueue(new QueueCreationDto { Name = "Queue", DeviceId = deviceId, DriverIds = new[] { driverId } });
                factory.Abort();

                var jobs = new JobCollectionViewModel();
                var sensors = new Dictionary<string, SensorDescription>();
                using (var connection = new QueueConnection(new View(configuration.ServicePort)))
                {
                    connection.JobAdded += job => jobs.Add(new[] { JobViewModelFactory.CreateJobViewModel(job.Queue, DeviceStatus.Idle, job, sensors) });
                    connection.JobRemoved += job => jobs.Remove(new[] { job.Id });
                    var queue = connection.TryConnect();

                    var added = queue.AddJob("Part");
                    added.Commit();
                    Assert.True(SpinWait.SpinUntil(() => jobs.Any(), TimeSpan.FromSeconds(30)));
                    Assert.Equal("Part", jobs.Single().Name);

                    added.Delete();
                    Assert.True(SpinWait.SpinUntil(() => !jobs.Any(), TimeSpan.FromSeconds(30)));
                }
            }
            Directory.Delete(storage, true);
        }
    }
}
