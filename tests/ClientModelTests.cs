/*
 * Starts a real service with a fresh temporary storage folder and drives it end to end through the
 * client model. A driver, device and queue are registered through the setup interface, and a job
 * is added, paused, resumed and deleted. Events the manager and queue raise are put into blocking
 * collections, so the test thread can wait for each one with a 30-second limit. The storage folder
 * is deleted only after the launcher has been disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Nordeno;
using Print3dService;
using Xunit;
using Zendeno;

namespace Print3d.Tests
{
    /// <summary>
    /// BuildProcessorSetup and <c>new Zendeno.Manager()</c> connect to the default port 45118.
    /// </summary>
    [Collection("Service on the default port")]
    public class ClientModelTests
    {
        [Fact]
        public void SetupQueuesAndJobsReachTheServiceAndComeBackAsEvents()
        {
            // With no synchronization context, the event handlers below run on whatever thread
            // delivers them, so they can fill the collections while this thread blocks.
            SynchronizationContext.SetSynchronizationContext(null);
            // Folder holding the Configuration assembly; the service is installed from here and
            // SimulatedPrinter.xml is read from it.
            var bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var fileTransferPort = DriverHost.Configuration.Service.GetFreePort();
            using (var launcher = new ServiceLauncher(new Configuration { ServicePort = 45118, FileTransferPort = fileTransferPort, StorageDirectory = storage, InstallationDirectory = bin, FlushToDisk = false }))
            {
                launcher.Start();
                var manager = new Manager();
                var addedQueues = new BlockingCollection<Queue>();
                // Subscribed before the queue is created, so its QueueAdded event cannot be raised
                // before anyone listens.
                manager.QueueAdded += (sender, e) => addedQueues.Add(e.Queue);

                IBuildProcessorSetup setup = new BuildProcessorSetup();
                var driverId = setup.RegisterDriver(Path.Combine(bin, "SimulatedPrinter.xml"));
                var deviceId = setup.RegisterDevice("Printer", "2ec24c37-762f-4b5d-8858-ddced6c48901");
                var queueId = Guid.Parse(setup.CreateQueue("Queue", deviceId, driverId));

                // TryTake returns false if no queue arrives within 30 seconds, which fails the
                // assert instead of hanging.
                Assert.True(addedQueues.TryTake(out var added, TimeSpan.FromSeconds(30)));
                Assert.Equal(queueId, added.Id);
                var queues = new QueueCollection(manager);
                queues.Refresh();
                // Assert.Single also proves the fresh storage holds no queue besides the one just
                // created.
                var queue = Assert.Single(queues);
                Assert.Equal("Queue", queue.Name);

                var updates = new BlockingCollection<JobStatus>();
                var removed = new BlockingCollection<Guid>();
                queue.JobUpdated += (sender, e) => updates.Add(e.Job.Status);
                queue.JobRemoved += (sender, e) => removed.Add(e.Job.Id);
                var job = queue.AddJob("Part");
                job.Pause();
                job.Commit();
                // Refresh reloads the job from the service, so the Paused check reads the state
                // that Commit sent, not the local one.
                job.Refresh();
                Assert.True(job.Status.HasFlag(JobStatus.Paused));

                job.Resume();
                // SpinUntil keeps polling until any collected status lacks Paused; earlier updates
                // that still carry Paused do not end the wait.
                Assert.True(SpinWait.SpinUntil(() => updates.Any(s => !s.HasFlag(JobStatus.Paused)), TimeSpan.FromSeconds(30)));

                job.Delete();
                Assert.True(removed.TryTake(out var removedId, TimeSpan.FromSeconds(30)));
                Assert.Equal(job.Id, removedId);

                // A random id names no queue on the service, so Refresh throws
                // KeyNotFoundException.
                Assert.Throws<KeyNotFoundException>(() => new Queue(manager, Guid.NewGuid()).Refresh());
                manager.Disconnect();
            }
            Directory.Delete(storage, true);
        }
    }
}
