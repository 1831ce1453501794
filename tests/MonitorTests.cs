/*
 * Exercises the Monitor's queue connection and job list view models against a print service
 * started in the test process with a simulated printer. WithQueue starts the service and registers
 * a driver, a device and a queue through a short-lived channel. It publishes the queue's id
 * through the static QueueConnection.QueueId before the test body runs. Each test then connects
 * with QueueConnection over a View that names the service's port. AddJob puts real G-code jobs on
 * the queue, Reaches polls a job's status, and ShowJobs builds a JobCollectionViewModel from the
 * queue's jobs.
 */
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
            /// <summary>
            /// Only the server host and port get real values; the window handle, telemetry and task
            /// scheduler are left empty.
            /// </summary>
            public IntPtr WindowHandle => IntPtr.Zero;
            public Zendeno.Telemetry.ITelemetryService Telemetry => null;
            public IViewTaskScheduler TaskScheduler => null;
            /// <summary>
            /// CheckAccess answers true and RunAsync runs the action at once on the calling thread,
            /// so view-model updates made from connection events happen on whatever thread raised
            /// them, with no dispatching.
            /// </summary>
            public bool CheckAccess() => true;
            public Task CloseAsync() => Task.FromResult(0);
            public bool HandleError(Exception e) => false;
            public void RunAsync(Action action) => action();
        }

        // A service on free ports with a simulated printer's queue, the queue the Monitor connects to; the test gets its port and storage folder.
        private static void WithQueue(Action<int, string> test)
        {
            // Clears the test thread's synchronization context, so code that captures the current
            // context during the test finds none to post back to.
            SynchronizationContext.SetSynchronizationContext(null);
            // The service binaries and SimulatedPrinter.xml are looked up in the folder the
            // Configuration assembly was loaded from.
            var bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(storage);
            // Both ports are picked free just before the launcher binds them, and storage is a
            // fresh GUID-named temp folder, so tests don't share state.
            var configuration = new Configuration { ServicePort = DriverHost.Configuration.Service.GetFreePort(), FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = storage, InstallationDirectory = bin, FlushToDisk = false };
            using (var launcher = new ServiceLauncher(configuration))
            {
                launcher.Start();
                // This setup channel takes no notifications, hence the null callback; it is
                // aborted once the queue exists.
                var factory = Configuration.CreateServiceChannelFactory("localhost", configuration.ServicePort, NullServiceCallbackChannel.Singleton);
                var service = factory.CreateChannel();
                var driverId = service.RegisterDriver(Path.Combine(bin, "SimulatedPrinter.xml"));
                var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = new Guid("2ec24c37-762f-4b5d-8858-ddced6c48901") });
                // QueueId is static, so every QueueConnection the test body creates uses this
                // queue; it must be set before the test connects.
                QueueConnection.QueueId = service.RegisterQueue(new QueueCreationDto { Name = "Queue", DeviceId = deviceId, DriverIds = new[] { driverId } });
                factory.Abort();

                // The test runs while the launcher is still in scope; the service is disposed when
                // it returns, and only after that is the storage folder deleted.
                test(configuration.ServicePort, storage);
            }
            Directory.Delete(storage, true);
        }

        // A job of two lines on the queue, kept in it when done, committed paused or not.
        private static Zendeno.Job AddJob(Zendeno.Queue queue, string storage, string name, JobFlag flags, string outputDirectory = null, bool paused = false)
        {
            // The G-code file is named after the job and written into the service's storage
            // folder, so jobs with different names don't share a file.
            var file = Path.Combine(storage, name + ".gcode");
            File.WriteAllText(file, "G1 X1\nG1 X2\n");
            var job = queue.AddJob(name);
            job.Files = new[] { file };
            // KeepInQueue is always added to the caller's flags, so a finished job stays listed
            // for Reaches and ShowJobs to find.
            job.Flags = flags | JobFlag.KeepInQueue;
            job.OutputDirectory = outputDirectory;
            job.ProcessorIds = new[] { Nordeno.BuildProcessor.Client.ObjectLocator.FindSuitablePreprocessor(queue, job.Files).Id };
            // A paused job is paused before Commit, so it enters the queue already paused.
            if (paused)
                job.Pause();
            job.Commit();
            return job;
        }

        /// <summary>
        /// Refreshes the job on each poll and tests with HasFlag, so any status containing the
        /// wanted flag counts; returns false after 60 seconds without it.
        /// </summary>
        private static bool Reaches(Zendeno.Job job, Zendeno.JobStatus status) => SpinWait.SpinUntil(() => { job.Refresh(); return job.Status.HasFlag(status); }, TimeSpan.FromSeconds(60));

        // The job list as the Monitor fills it from the queue's jobs.
        private static JobCollectionViewModel ShowJobs(Zendeno.Queue queue)
        {
            // IncludeDetails is set before the first Refresh, so that load already brings the
            // details.
            var queueJobs = new JobCollection(queue) { IncludeDetails = true };
            queueJobs.Refresh();
            var jobs = new JobCollectionViewModel();
            // Every view model is created with the device shown as Idle and no sensor
            // descriptions, and the whole list is filled by one Update call.
            jobs.Update(queueJobs.Select(job => JobViewModelFactory.CreateJobViewModel(queue, DeviceStatus.Idle, job, new Dictionary<string, SensorDescription>())).ToArray());
            return jobs;
        }

        [Fact]
        public void JobListFollowsJobsAddedToAndRemovedFromTheQueue()
        {
            WithQueue((port, storage) =>
            {
                // The list is filled only by the connection's events: JobAdded adds a view model,
                // JobRemoved removes it by job id.
                var jobs = new JobCollectionViewModel();
                var sensors = new Dictionary<string, SensorDescription>();
                using (var connection = new QueueConnection(new View(port)))
                {
                    connection.JobAdded += job => jobs.Add(new[] { JobViewModelFactory.CreateJobViewModel(job.Queue, DeviceStatus.Idle, job, sensors) });
                    connection.JobRemoved += job => jobs.Remove(new[] { job.Id });
                    // Handlers are attached before TryConnect, so events raised once the
                    // connection is up reach the list.
                    var queue = connection.TryConnect();

                    var added = queue.AddJob("Part");
                    added.Commit();
                    // Events arrive asynchronously, so the test polls the list for up to 30
                    // seconds instead of checking right after Commit.
                    Assert.True(SpinWait.SpinUntil(() => jobs.Any(), TimeSpan.FromSeconds(30)));
                    Assert.Equal("Part", jobs.Single().Name);

                    added.Delete();
                    Assert.True(SpinWait.SpinUntil(() => !jobs.Any(), TimeSpan.FromSeconds(30)));
                }
            });
        }

        [Fact]
        public void JobListShowsFinishedPausedAndWaitingJobsWithTheirCounters()
        {
            WithQueue((port, storage) =>
            {
                using (var connection = new QueueConnection(new View(port)))
                {
                    var queue = connection.TryConnect();
                    // Waits until the queue reports a device status other than None before any job
                    // is added.
                    Assert.True(SpinWait.SpinUntil(() => { queue.Refresh(); return queue.DeviceStatus != DeviceStatus.None; }, TimeSpan.FromSeconds(60)));
                    Assert.True(Reaches(AddJob(queue, storage, "Finished", JobFlag.Print), Zendeno.JobStatus.Completed));
                    // Processed, it waits for the printer while the queue is paused (the scheduler starts its next task a second later).
                    Assert.True(Reaches(AddJob(queue, storage, "Waiting", JobFlag.Print), Zendeno.JobStatus.Processed));
                    // Pausing the queue after Waiting is processed keeps it from printing, so it
                    // is still waiting when the list is built.
                    queue.Pause();
                    AddJob(queue, storage, "Paused", JobFlag.Print, paused: true);

                    var jobs = ShowJobs(queue);
                    Func<string, JobViewModel> shown = name => jobs.Single(j => j.Name == name);
                    Assert.Equal(new[] { Print3dViewModel.JobStatus.Finished, Print3dViewModel.JobStatus.Waiting, Print3dViewModel.JobStatus.Paused }, new[] { shown("Finished").Status, shown("Waiting").Status, shown("Paused").Status });
                    // The counters are compared in the order finished, running, waiting, failed.
                    Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { jobs.NumberOfFinished, jobs.NumberOfRunning, jobs.NumberOfWaiting, jobs.NumberOfFailed });
                    // With the paused and the waiting job selected, the cancel command must be
                    // available.
                    jobs.Selection.Add(shown("Paused"));
                    jobs.Selection.Add(shown("Waiting"));
                    Assert.True(jobs.CancelSelected.CanExecute(null));
                }
            });
        }

        [Fact]
        public void JobListLoadsAProcessOnlyJobBesideAPrintJob()
        {
            WithQueue((port, storage) =>
            {
                using (var connection = new QueueConnection(new View(port)))
                {
                    var queue = connection.TryConnect();
                    // The first job is only processed, with ProduceTransferable and SaveUra, into
                    // an Output folder under storage; the second prints. Both must complete before
                    // the list is built.
                    foreach (var job in new[] { AddJob(queue, storage, "Processed", JobFlag.ProduceTransferable | JobFlag.SaveUra, Path.Combine(storage, "Output")), AddJob(queue, storage, "Printed", JobFlag.Print) })
                        Assert.True(Reaches(job, Zendeno.JobStatus.Completed));

                    // Each job's status messages come from its processing and upload logs.
                    var jobs = ShowJobs(queue);
                    // Names are sorted before comparing, so the check doesn't depend on the list's
                    // order.
                    Assert.Equal(new[] { "Printed", "Processed" }, jobs.Select(j => j.Name).OrderBy(n => n));
                    Assert.All(jobs, j => Assert.Equal(Print3dViewModel.JobStatus.Finished, j.Status));
                    Assert.False(jobs.Cast<JobViewModel>().Single(j => j.Name == "Printed").MultipleStatusMessages); // not the print log
                }
            });
        }
    }
}
