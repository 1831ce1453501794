/*
 * Runs the print service in-process with a simulated printer's queue and drives the submit
 * window's view model against it. The constructor starts the service on free ports and registers a
 * driver, a device and a queue over a service channel. It then builds the view model with one
 * input file and that queue as the selected printer. Dispose shuts these down and deletes the
 * storage directory. SubmitAndWaitForCompletion submits through the Execute command, waits for the
 * Submitted event, then polls the queue until its single job completes or errs.
 */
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
    public class SubmitJobTests : IDisposable
    {
        // The submit window's view as its view model uses it (WPF does not run here); it keeps the error it was shown.
        private sealed class View : IView, IViewTaskScheduler
        {
            public event EventHandler<ViewTaskStatusChangedEventArgs> TaskStatusChanged;
            public Exception Error;
            public string ServerHost => "localhost";
            public int ServerPort => 0;
            public IntPtr WindowHandle => IntPtr.Zero;
            public Zendeno.Telemetry.ITelemetryService Telemetry => Zendeno.Telemetry.TelemetryFactory.DisabledService;
            public IViewTaskScheduler TaskScheduler => this;
            public bool CheckAccess() => true;
            public Task CloseAsync() => Task.CompletedTask;
            /// <summary>
            /// Marks every error as handled and keeps the latest one, which the missing-folder test
            /// reads.
            /// </summary>
            public bool HandleError(Exception e) { Error = e; return true; }
            /// <summary>
            /// Work for the view runs inline on the caller, which fits CheckAccess always returning
            /// true.
            /// </summary>
            public void RunAsync(Action action) => action();
            /// <summary>
            /// Background work goes to the thread pool with the given token and user data; the run
            /// options are not used.
            /// </summary>
            public Task Run(Action<CancellationToken, object> action, object userData, CancellationToken cancellationToken, ViewTaskRunOptions options) => Task.Run(() => action(cancellationToken, userData));
        }

        /// <summary>
        /// A unique temporary directory holds both the service storage and the input file. Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string _storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly ServiceLauncher _launcher;
        private readonly Manager _manager;
        private readonly Queue _queue;
        private readonly View _view = new View();
        private readonly MainWindowViewModel _viewModel;

        // A service with a simulated printer's queue, and the submit window's view model with one input file and that printer.
        public SubmitJobTests()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // This is the folder of the service assembly, used as the installation directory and
            // to find SimulatedPrinter.xml.
            var bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
            var configuration = new Configuration { ServicePort = DriverHost.Configuration.Service.GetFreePort(), FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = _storage, InstallationDirectory = bin, FlushToDisk = false };
            _launcher = new ServiceLauncher(configuration);
            _launcher.Start();
            var factory = Configuration.CreateServiceChannelFactory("localhost", configuration.ServicePort, NullServiceCallbackChannel.Singleton);
            var service = factory.CreateChannel();
            var driverId = service.RegisterDriver(Path.Combine(bin, "SimulatedPrinter.xml"));
            var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = new Guid("2ec24c37-762f-4b5d-8858-ddced6c48901") });
            var queueId = service.RegisterQueue(new QueueCreationDto { Name = "Queue", DeviceId = deviceId, DriverIds = new[] { driverId } });
            // Only the returned ids are needed afterwards, so the factory is aborted rather than
            // closed.
            factory.Abort();

            var file = Path.Combine(_storage, "part.txt");
            File.WriteAllText(file, "part");
            _manager = new Manager("localhost", configuration.ServicePort);
            _queue = new Queue(_manager, queueId);
            _viewModel = new MainWindowViewModel(_view, null) { Files = new[] { file } };
            _viewModel.Printers.Add(new PrinterViewModel(_queue));
            _viewModel.SelectedPrinter = _viewModel.Printers.Single();
        }

        public void Dispose()
        {
            _viewModel.Cleanup();
            _manager.Disconnect();
            _launcher.Dispose();
            Directory.Delete(_storage, true);
        }

        // Submits as the window's submit button does and waits for the job to complete on the printer.
        private Zendeno.Job SubmitAndWaitForCompletion()
        {
            var submitted = new TaskCompletionSource<Exception>();
            // TrySetResult keeps a repeated Submitted event from throwing. A null exception means
            // the submission succeeded.
            _viewModel.Submitted += e => submitted.TrySetResult(e);
            _viewModel.Execute.Execute(null);
            Assert.True(submitted.Task.Wait(TimeSpan.FromSeconds(60)));
            Assert.Null(submitted.Task.Result);

            var jobs = new JobCollection(_queue) { IncludeDetails = true };
            // The wait also stops when the job is in error, so a failure surfaces with its message
            // at the next assert instead of as a 60-second timeout.
            Assert.True(SpinWait.SpinUntil(() => { jobs.Refresh(); return jobs.Single().Status.HasFlag(Zendeno.JobStatus.Completed) || jobs.Single().IsInError; }, TimeSpan.FromSeconds(60)));
            Assert.Empty(jobs.Single().ErrorMessage);
            Assert.True(jobs.Single().Status.HasFlag(Zendeno.JobStatus.Completed));
            return jobs.Single();
        }

        [Fact]
        public void SubmitsAPrintJobNamedWithItsPrinterTag()
        {
            // The queue is registered as "Queue", so the tag %PrinterName% becomes that name and
            // the job is named "Part Queue".
            _viewModel.Name = "Part %PrinterName%";
            // Print is the processing type selected by default.
            Assert.Equal(JobProcessingType.Print, _viewModel.SelectedJobProcessingType);
            Assert.Equal("Part Queue", SubmitAndWaitForCompletion().Name);
        }

        [Fact]
        public void ShowsAMissingOutputFolderThenSubmitsAProcessJob()
        {
            _viewModel.SelectedJobProcessingType = JobProcessingType.Preprocess;
            // With no output folder, Execute reports an InvalidOperationException through
            // HandleError instead of submitting a Preprocess job.
            _viewModel.OutputDirectory = null;
            _viewModel.Execute.Execute(null);
            Assert.IsType<InvalidOperationException>(_view.Error);

            _viewModel.OutputDirectory = Path.Combine(_storage, "Output");
            SubmitAndWaitForCompletion();
            // The completed preprocess job must have written at least one file somewhere under the
            // output folder.
            Assert.NotEmpty(Directory.GetFiles(_viewModel.OutputDirectory, "*", SearchOption.AllDirectories));
        }
    }
}
