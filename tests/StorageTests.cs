/*
 * Checks a file-system storage through its interface: what it keeps when the same directory is
 * closed and reopened, how it reports a run that ended without a shutdown, and how it handles
 * corrupted files. Each test uses a new temporary directory and sets the running status to Startup
 * before other use. Each test also disposes the storage before reopening it on the same location.
 */
using System;
using System.IO;
using System.Linq;
using Nordeno.IO;
using Print3dService;
using Xunit;

namespace Print3d.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Every test opens the storage with false as the second argument and uses it only through
        /// IStorage.
        /// </summary>
        private static IStorage Open(string location)
        {
            IStorage storage = new StorageFileSystem(location, false);
            return storage;
        }

        [Fact]
        public void KeepsQueuesAndJobsAcrossRestart()
        {
            string location = DirectoryEx.CreateTemporary();
            IStorage storage = Open(location);
            // Setting Startup comes first. The corruption test shows that this setter is where an
            // unreadable storage file is reported.
            storage.ServerRunningStatus = ServerRunningStatus.Startup;
            Guid machineId = storage.MachineId;
            IStorageEntity queue = storage.AddQueue(Guid.NewGuid());
            storage.Commit(queue, new QueuePO { Id = Guid.NewGuid(), Name = "Q1" });
            storage.Commit(storage.AddJob(queue, Guid.NewGuid()), new JobPO { Name = "J1", Priority = 3 });
            // Shutdown followed by None ends the run in order, so the reopened storage must not
            // report Running, unlike in ReportsUnexpectedShutdown.
            storage.ServerRunningStatus = ServerRunningStatus.Shutdown;
            storage.ServerRunningStatus = ServerRunningStatus.None;
            ((IDisposable)storage).Dispose();

            storage = Open(location);
            Assert.NotEqual(ServerRunningStatus.Running, storage.ServerRunningStatus);
            storage.ServerRunningStatus = ServerRunningStatus.Startup;
            // The machine id is kept in the directory, so reopening gives back the same value.
            Assert.Equal(machineId, storage.MachineId);
            queue = storage.GetQueues().Single();
            Assert.Equal("Q1", storage.GetMetadata<QueuePO>(queue).Name);
            Assert.Equal(3, storage.GetMetadata<JobPO>(storage.GetJobs(queue).Single()).Priority);
            ((IDisposable)storage).Dispose();
        }

        [Fact]
        public void ReportsUnexpectedShutdown()
        {
            string location = DirectoryEx.CreateTemporary();
            IStorage storage = Open(location);
            storage.ServerRunningStatus = ServerRunningStatus.Startup;
            // Stopping at Ready, with no Shutdown, is what makes the next open report Running.
            storage.ServerRunningStatus = ServerRunningStatus.Ready;
            ((IDisposable)storage).Dispose(); // the process ends without shutting down

            storage = Open(location);
            Assert.Equal(ServerRunningStatus.Running, storage.ServerRunningStatus);
            ((IDisposable)storage).Dispose();
        }

        [Fact]
        public void MovesCorruptedObjectsToJunk()
        {
            string location = DirectoryEx.CreateTemporary();
            IStorage storage = Open(location);
            storage.ServerRunningStatus = ServerRunningStatus.Startup;
            IStorageEntity queue = storage.AddQueue(Guid.NewGuid());
            storage.Commit(queue, new QueuePO { Name = "Q1" });
            // queue.ToString() serves as the queue's directory path. Cutting its metadata file
            // short makes reading that file fail, while the error still gives the type and name
            // checked below.
            File.WriteAllText(Path.Combine(queue.ToString(), "Queue.xml"), "<QueuePO><Name>Q1</Name><Locat");

            var error = Assert.Throws<CorruptedStorageException>(() => storage.GetMetadata<QueuePO>(storage.GetQueues().Single()));
            Assert.Equal(CorruptedStorageException.ObjectType.Queue, error.CorruptedObjectType);
            Assert.Equal("Q1", error.CorruptedObjectName);
            // After the move the queue is gone from GetQueues, as the next assert checks.
            storage.MoveToJunk(storage.GetQueues().Single());
            Assert.Empty(storage.GetQueues());
            ((IDisposable)storage).Dispose();

            // A corrupted storage file: the server start moves it to Junk and starts on a new one (as ServiceLauncher does).
            File.WriteAllText(Path.Combine(location, "Storage.xml"), "garbage");
            storage = Open(location);
            Assert.Throws<CorruptedStorageException>(() => storage.ServerRunningStatus = ServerRunningStatus.Startup);
            // A null entity moves the storage file itself to Junk, after which Startup succeeds on
            // a new file. The two .xml files counted are the queue's file from the earlier move
            // and this storage file.
            storage.MoveToJunk(null);
            storage.ServerRunningStatus = ServerRunningStatus.Startup;
            Assert.Equal(2, Directory.EnumerateFiles(StorageFileSystem.GetJunkDirectory(location), "*.xml", SearchOption.AllDirectories).Count());
            ((IDisposable)storage).Dispose();
        }
    }
}
