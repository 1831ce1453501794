using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Print3dService;
using Print3dViewModel;
using SubmitJob;
using Zendeno;
using Xunit;
using Configuration = Print3dService.Configuration;

namespace Print3d.Tests
{
    public class SubmitJobTests
    {
        // The submit window's view as its view model uses it (WPF does not run here).
        private sealed class View : IView, IViewTaskScheduler
        {
            public event EventHandler<ViewTaskStatusChangedEventArgs> TaskStatusChanged;
            public string ServerHost => "localhost";
            public int ServerPort => 0;
            public IntPtr WindowHandle => IntPtr.Zero;
            public Zendeno.Telemetry.ITelemetryService Telemetry => Zendeno.Telemetry.TelemetryFactory.DisabledService;
            public IViewTaskScheduler TaskScheduler => this;
            public bool CheckAccess() => true;
            public Task CloseAsync() => Task.CompletedTask;
            public bool HandleError(Exception e) => false;
            public void RunAsync(Action action) => action();
            public Task Run(Action<CancellationToken, object> action, object userData, CancellationToken cancellationToken, ViewTaskRunOptions options) => Task.Run(() => action(cancellationToken, userData));
        }

        [Fact]
        public void SubmitsAPrintJobNamedWithItsPrinterTag()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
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
                var queueId = service.RegisterQueue(new QueueCreationDto { Name = "Queue", DeviceId = deviceId, DriverIds = new[] { driverId } });
                factory.Abort();

                var file = Path.Combine(storage, "part.txt");
                File.WriteAllText(file, "part");
                var manager = new Manager("localhost", configuration.ServicePort);
                var queue = new Queue(manager, queueId);
                var viewModel = new MainWindowViewModel(new View(), null) { Files = new[] { file }, Name = "Part %PrinterName%" };
                viewModel.Printers.Add(new PrinterViewModel(queue));
                viewModel.SelectedPrinter = viewModel.Printers.Single();
                Assert.Equal(JobProcessingType.Print, viewModel.SelectedJobProcessingType);

                var submitted = new TaskCompletionSource<Exception>();
                viewModel.Submitted += e => submitted.TrySetResult(e);
                viewModel.Execute.Execute(null);
                Assert.True(submitted.Task.Wait(TimeSpan.FromSeconds(60)));
                Assert.Null(submitted.Task.Result);

                var jobs = new JobCollection(queue) { IncludeDetails = true };
                jobs.Refresh();
                Assert.Equal("Part Queue", jobs.Single().Name);
                viewModel.Cleanup();
                manager.Disconnect();
            }
            Directory.Delete(storage, true);
        }
    }
}
