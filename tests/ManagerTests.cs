/*
 * Exercises Manager.exe's view models and helpers without WPF. View stands in for a window: it
 * points at the local server on a given port, disables telemetry, and runs each task at once on
 * the calling thread, so commands finish before Execute returns. WithService starts a service on
 * free ports with the simulated printer's driver registered, then hands the port and driver id to
 * the test. The network search test starts two services instead, one holding the driver and one
 * holding a queue, to check how a remote queue is matched with a local driver.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommonUI;
using Nordeno.Text;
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
            public Zendeno.Telemetry.ITelemetryService Telemetry => Zendeno.Telemetry.TelemetryFactory.DisabledService;
            public IViewTaskScheduler TaskScheduler => this;
            /// <summary>
            /// Handlers are accepted and dropped, so no task status change is ever raised.
            /// </summary>
            public event EventHandler<ViewTaskStatusChangedEventArgs> TaskStatusChanged { add { } remove { } }
            public bool CheckAccess() => true;
            public Task CloseAsync() => Task.FromResult(0);
            public bool HandleError(Exception e) => false;
            /// <summary>
            /// The lock on the view keeps actions passed in from different threads from running at
            /// the same time.
            /// </summary>
            public void RunAsync(Action action) { lock (this) action(); }

            public Task Run(Action<CancellationToken, object> action, object userData, CancellationToken cancellationToken, ViewTaskRunOptions options)
            {
                // Runs the action at once with the caller's token and data and returns a completed
                // task; options is ignored.
                action(cancellationToken, userData);
                return Task.FromResult(0);
            }
        }

        // A service of its own on free ports and a temporary storage folder, with the simulated printer's driver registered.
        private static void WithService(Action<int, Guid> test)
        {
            // Callbacks from service clients then run on any thread instead of being posted to the
            // test runner's context.
            SynchronizationContext.SetSynchronizationContext(null);
            var bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            int port = DriverHost.Configuration.Service.GetFreePort();
            using (var service = new ServiceLauncher(new Configuration { ServicePort = port, FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = storage, InstallationDirectory = bin, FlushToDisk = false }))
            {
                service.Start();
                var factory = Configuration.CreateServiceChannelFactory("localhost", port, NullServiceCallbackChannel.Singleton);
                // The driver is registered once per service; tests build their devices and queues
                // on this id.
                var driverId = factory.CreateChannel().RegisterDriver(Path.Combine(bin, "SimulatedPrinter.xml"));
                // Aborted before the test runs; the test makes its own clients from the port.
                factory.Abort();
                test(port, driverId);
            }
            // Deleted after the service has been disposed.
            Directory.Delete(storage, true);
        }

        [Fact]
        public void AboutFindsTheProductAndCopyrightOfManagerExe()
        {
            var assembly = typeof(PageSelectViewModel).Assembly;
            // Single needs exactly one product attribute, and NotEmpty also fails on an empty
            // string.
            Assert.NotEmpty(assembly.GetCustomAttributes(typeof(AssemblyProductAttribute)).Cast<AssemblyProductAttribute>().Single().Product);
            Assert.NotEmpty(assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute)).Cast<AssemblyCopyrightAttribute>().Single().Copyright);
        }

        [Fact]
        public void SecurityEditorsElevationDataTravelsOnManagersCommandLine()
        {
            // The queue security editor asks for elevation; the printer settings window launches Manager.exe -LaunchMode ShowSettings with its data.
            var editor = new QueueSecurityEditor(new View(0), "Queue", Guid.NewGuid());
            object data = null;
            editor.ElevationRequested += (sender, e) => data = e.Data;
            // OnElevationRequested is non-public, so it is reached by reflection; the handler
            // above captures the Data it raises.
            typeof(QueueSecurityEditor).GetMethod("OnElevationRequested", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { null, new ElevationRequestedEventArgs(IntPtr.Zero, 1) });

            // The options are serialized to arguments as the settings window's launch would be,
            // then parsed back by ManagerControl, so Data must survive the round trip.
            var args = StartupArgumentSerializer<ManagerLaunchOptions>.Serialize(new ManagerLaunchOptions { LaunchMode = ManagerLaunchMode.ShowSettings, Data = data }).ToArray();
            var options = ManagerControl.LaunchOptionsFromArguments(args);
            Assert.Equal(ManagerLaunchMode.ShowSettings, options.LaunchMode);
            Assert.Equal(data, options.Data);
        }

        [Fact]
        public void DriverSetupOfPrinterSettingsListsTheQueuesDriverAndMonitor()
        {
            WithService((port, driverId) =>
            {
                var configurator = new Configurator("localhost", port);
                var deviceId = configurator.RegisterDevice(new DeviceCreationInformation { ModelId = new Guid("2ec24c37-762f-4b5d-8858-ddced6c48901"), Name = "Printer" });
                // The queue is given the driver that WithService registered.
                var queueId = configurator.RegisterQueue(new QueueCreationInformation { DeviceId = deviceId, DriverIds = new[] { driverId }, Name = "Queue" });

                // As PrinterSettingsViewModel.Refresh fills the driver setup view (the view model itself holds WPF's ImageSource, which Mono lacks).
                var manager = new Zendeno.Manager("localhost", port);
                var setup = new DriverSetupViewModel(new View(port));
                // The last argument makes an empty DriverViewModel for whatever it is given, so
                // only Driver and Monitor come from the service.
                setup.InitializeForExistingQueue(manager, new Zendeno.Queue(manager, queueId), c => new DriverSetupViewModel.DriverViewModel());
                // Disconnected before the asserts, which read only values the setup already holds.
                manager.Disconnect();
                Assert.Equal(driverId, setup.Driver.Id);
                // Driver and monitor both resolve to the one registered driver.
                Assert.Equal(driverId, setup.Monitor.Id);
                Assert.Null(setup.ConfirmSelection(null));
            });
        }

        [Fact]
        public void AddPrinterNextLeadsThroughThePropertiesToTheInstallingPage()
        {
            WithService((port, driverId) =>
            {
                // As WindowAdd joins the pages: one selected printer, its properties page, then the installing page.
                var view = new View(port);
                var select = new PageSelectViewModel(view, Guid.Empty) { LocalSearch = true };
                // First throws if the local search listed no printer.
                select.SelectedPrinters.Add(select.Printers.First());
                InstallPrinterViewModel install = null;
                // Chains the pages: select's Add raises AddExecuted, which builds the properties
                // page and executes its Add, whose handler creates the install view model. Because
                // View runs tasks synchronously, install is set by the time select.Add.Execute
                // returns.
                select.AddExecuted += (sender, e) =>
                {
                    var printer = select.SelectedPrinters.Single();
                    var properties = new PagePropertiesViewModel(view, printer);
                    // The cast fails if the selected printer is not a local one.
                    properties.AddExecuted += (d, f) => install = new InstallLocalPrinterViewModel(view, new[] { Tuple.Create((NewLocalPrinterViewModel)printer, properties.GetPrinterInformation()) });
                    properties.Add.Execute(null);
                };
                select.Add.Execute(null);
                // Installing creates the queue on the service; AddedQueueIds must hold exactly one
                // id.
                install.InstallElevated();

                var manager = new Zendeno.Manager("localhost", port);
                var queue = manager.GetQueues().Single(q => q.Id == install.AddedQueueIds.Single());
                // Refresh loads the queue's details, so that Driver can be read.
                queue.Refresh();
                Assert.Equal(driverId, queue.Driver.Id);
                manager.Disconnect();
            });
        }

        [Fact]
        public void NetworkSearchListsTheOtherServicesQueuesWithTheLocalDriverForTheirModel()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // Two free ports for two services, each with its own storage subfolder.
            int localPort = DriverHost.Configuration.Service.GetFreePort(), remotePort = DriverHost.Configuration.Service.GetFreePort();
            using (var local = new ServiceLauncher(new Configuration { ServicePort = localPort, FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = Path.Combine(storage, "local"), InstallationDirectory = bin, FlushToDisk = false }))
            using (var remote = new ServiceLauncher(new Configuration { ServicePort = remotePort, FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = Path.Combine(storage, "remote"), InstallationDirectory = bin, FlushToDisk = false }))
            {
                local.Start();
                remote.Start();
                var factory = Configuration.CreateServiceChannelFactory("localhost", localPort, NullServiceCallbackChannel.Singleton);
                // The driver is registered on the local service only.
                var driverId = factory.CreateChannel().RegisterDriver(Path.Combine(bin, "SimulatedPrinter.xml"));
                factory.Abort();
                factory = Configuration.CreateServiceChannelFactory("localhost", remotePort, NullServiceCallbackChannel.Singleton);
                var service = factory.CreateChannel();
                var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = new Guid("2ec24c37-762f-4b5d-8858-ddced6c48901") });
                // The remote queue is created without a driver.
                var queueId = service.RegisterQueue(new QueueCreationDto { DeviceId = deviceId, Name = "Queue" });
                factory.Abort();

                // The view points at the local service, while Host and Port point the search at
                // the remote one.
                var page = new PageSelectViewModel(new View(localPort), Guid.Empty) { Host = "localhost", Port = remotePort };
                page.Refresh.Execute(null);

                // The cast and Single require exactly one listed printer, and it must be a remote
                // one.
                var printer = (NewRemotePrinterViewModel)page.Printers.Single();
                Assert.Equal(queueId, printer.QueueId);
                Assert.Equal("Queue", printer.Name);
                // The remote queue has no driver, yet the printer carries the local driver's id,
                // matched through the model.
                Assert.Equal(driverId, printer.DriverId);
                Assert.Equal("Simulated Printer", printer.Model);
                // The local service has no queue for this printer yet, so it is not marked as
                // added.
                Assert.False(printer.AlreadyAdded);
            }
            Directory.Delete(storage, true);
        }
    }
}
