/*
 * Runs a service on free ports with a temporary storage folder and checks what IssueResolver
 * detects. The first test creates a queue with no driver over a raw channel and reads it back
 * through a Zendeno.Manager. It expects NoDriver at first, Paused plus NoDriver after pausing, and
 * NoDriver again after ResumeQueue. The second test leaves its storage marked as running but never
 * shut down, then expects DetectServerIssues to report UnexpectedShutdown once a new service
 * starts on that storage.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CommonUI;
using Nordeno.IO;
using Print3dService;
using Print3dViewModel;
using Xunit;

namespace Print3d.Tests
{
    public class IssueResolverTests
    {
        // The view of a tool as IssueResolver reads it: the server it talks to (WPF does not run here).
        private sealed class ServerView : IView
        {
            /// <summary>
            /// Only host and port carry real values; Telemetry and TaskScheduler throw
            /// NotSupportedException, so any use of them by IssueResolver fails the test.
            /// </summary>
            public ServerView(int port) => ServerPort = port;
            public string ServerHost => "localhost";
            public int ServerPort { get; }
            public IntPtr WindowHandle => IntPtr.Zero;
            public Zendeno.Telemetry.ITelemetryService Telemetry => throw new NotSupportedException();
            public IViewTaskScheduler TaskScheduler => throw new NotSupportedException();
            public bool CheckAccess() => true;
            public Task CloseAsync() => Task.CompletedTask;
            public bool HandleError(Exception e) => false;
            /// <summary>
            /// RunAsync runs the action at once on the calling thread, so ResumeQueue has finished
            /// by the time it returns.
            /// </summary>
            public void RunAsync(Action action) => action();
        }

        [Fact]
        public void FindsPausedQueueWithoutDriverAndResumesIt()
        {
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var port = DriverHost.Configuration.Service.GetFreePort();
            using (var launcher = new ServiceLauncher(new Configuration { ServicePort = port, FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = storage, FlushToDisk = false }))
            {
                launcher.Start();
                var factory = Configuration.CreateServiceChannelFactory("localhost", port, NullServiceCallbackChannel.Singleton);
                var service = factory.CreateChannel();
                var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = Guid.NewGuid() });
                // No DriverIds are given, which is why every Detect call below includes NoDriver.
                var queueId = service.RegisterQueue(new QueueCreationDto { DeviceId = deviceId, Name = "Queue" });
                // The raw channel is only needed for setup; every later call goes through the
                // manager or IssueResolver.
                factory.Abort();

                var manager = new Zendeno.Manager("localhost", port);
                try
                {
                    var queue = manager.GetQueues().Single(q => q.Id == queueId);
                    Assert.Equal(QueueIssueType.NoDriver, IssueResolver.Detect(queue, queue.Device, queue.Driver));

                    queue.Pause();
                    // Refresh reloads the queue so that Detect sees the pause the service
                    // recorded.
                    queue.Refresh();
                    Assert.Equal(QueueIssueType.Paused | QueueIssueType.NoDriver, IssueResolver.Detect(queue, queue.Device, queue.Driver));

                    // ResumeQueue receives only a view and the queue id, so it reaches the service
                    // through the view's host and port.
                    IssueResolver.ResumeQueue(new ServerView(port), queueId);
                    queue.Refresh();
                    Assert.Equal(QueueIssueType.NoDriver, IssueResolver.Detect(queue, queue.Device, queue.Driver));
                }
                finally
                {
                    // Disconnects even when an assert fails, before the launcher is disposed.
                    manager.Disconnect();
                }
            }
            Directory.Delete(storage, true);
        }

        [Fact]
        public void FindsAnUnexpectedShutdownOfAnIntactStorage()
        {
            var storage = DirectoryEx.CreateTemporary();
            IStorage previous = new StorageFileSystem(storage, false);
            // Startup and then Ready are recorded, with no later shutdown status, as a service
            // that stopped while running would leave them.
            previous.ServerRunningStatus = ServerRunningStatus.Startup;
            previous.ServerRunningStatus = ServerRunningStatus.Ready;
            ((IDisposable)previous).Dispose(); // the service ended without shutting down
            var port = DriverHost.Configuration.Service.GetFreePort();
            using (var launcher = new ServiceLauncher(new Configuration { ServicePort = port, FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = storage, FlushToDisk = false }))
            {
                launcher.Start();
                // The new service reads the status left in the storage when it starts, and the
                // Configurator asks it for server issues.
                Assert.Equal(QueueIssueType.UnexpectedShutdown, IssueResolver.DetectServerIssues(new Configurator("localhost", port)));
            }
            Directory.Delete(storage, true);
        }
    }
}
