using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Print3dManager;
using Print3dService;
using Print3dViewModel;
using Xunit;

namespace Print3d.Tests
{
    public class ManagerTests
    {
        // The add-printer window as its page reads it: the local server, and its tasks run at once (WPF does not run here).
        private sealed class View : IView, IViewTaskScheduler
        {
            public View(int port) => ServerPort = port;
            public string ServerHost => "localhost";
            public int ServerPort { get; }
            public IntPtr WindowHandle => IntPtr.Zero;
            public Zendeno.Telemetry.ITelemetryService Telemetry => null;
            public IViewTaskScheduler TaskScheduler => this;
            public event EventHandler<ViewTaskStatusChangedEventArgs> TaskStatusChanged { add { } remove { } }
            public bool CheckAccess() => true;
            public Task CloseAsync() => Task.FromResult(0);
            public bool HandleError(Exception e) => false;
            public void RunAsync(Action action) { lock (this) action(); }

            public Task Run(Action<CancellationToken, object> action, object userData, CancellationToken cancellationToken, ViewTaskRunOptions options)
            {
                action(cancellationToken, userData);
                return Task.FromResult(0);
            }
        }

        [Fact]
        public void NetworkSearchListsTheOtherServicesQueuesWithTheLocalDriverForTheirModel()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            int localPort = DriverHost.Configuration.Service.GetFreePort(), remotePort = DriverHost.Configuration.Service.GetFreePort();
            using (var local = new ServiceLauncher(new Configuration { ServicePort = localPort, FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = Path.Combine(storage, "local"), InstallationDirectory = bin, FlushToDisk = false }))
            using (var remote = new ServiceLauncher(new Configuration { ServicePort = remotePort, FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = Path.Combine(storage, "remote"), InstallationDirectory = bin, FlushToDisk = false }))
            {
                local.Start();
                remote.Start();
                var factory = Configuration.CreateServiceChannelFactory("localhost", localPort, NullServiceCallbackChannel.Singleton);
                var driverId = factory.CreateChannel().RegisterDriver(Path.Combine(bin, "SimulatedPrinter.xml"));
                factory.Abort();
                factory = Configuration.CreateServiceChannelFactory("localhost", remotePort, NullServiceCallbackChannel.Singleton);
                var service = factory.CreateChannel();
                var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = new Guid("2ec24c37-762f-4b5d-8858-ddced6c48901") });
                var queueId = service.RegisterQueue(new QueueCreationDto { DeviceId = deviceId, Name = "Queue" });
                factory.Abort();

                var page = new PageSelectViewModel(new View(localPort), Guid.Empty) { Host = "localhost", Port = remotePort };
                page.Refresh.Execute(null);

                var printer = (NewRemotePrinterViewModel)page.Printers.Single();
                Assert.Equal(queueId, printer.QueueId);
                Assert.Equal("Queue", printer.Name);
                Assert.Equal(driverId, printer.DriverId);
                Assert.Equal("Simulated Printer", printer.Model);
                Assert.False(printer.AlreadyAdded);
            }
            Directory.Delete(storage, true);
        }
    }
}
