/*
 * Implements IStorage without persistence: entities are in-memory Guid wrappers, every listing is
 * empty, and metadata reads throw except for DriverConfigurationPO, which yields null. Only file
 * batches touch disk, in a per-instance folder under the temp path named after a random machine
 * id, and Dispose deletes that folder. Job batches and replicas share one layout keyed by job id,
 * so a replica and the job's own batch with the same ids map to the same directory. The security
 * descriptor lives in memory behind a lock and accepts only strictly higher revisions.
 */
using Zendeno;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Print3dService
{
    public sealed class StorageNull : IStorage, IDisposable
    {
        /// <summary>
        /// Random per instance, so two instances in one process get separate temp folders.
        /// </summary>
        private readonly Guid _machineId;
        private readonly string _storageDirectory;

        private SecurityDescriptor _securityDescriptor;
        private readonly object _securityDescriptorLock = new object();

        public StorageNull()
        {
            _machineId = Guid.NewGuid();
            // The folder is only named here; it is created lazily when a file batch is first
            // requested with write access.
            _storageDirectory = Path.Combine(Path.GetTempPath(), _machineId.ToString());

            ((IStorage)this).ServerRunningStatus = ServerRunningStatus.ShutDown;
        }

        /// <summary>
        /// Best-effort removal: an IOException, for example from a file still open, is swallowed
        /// and the folder stays behind. Other exceptions, such as UnauthorizedAccessException,
        /// propagate to the caller.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(_storageDirectory))
                try { Directory.Delete(_storageDirectory, true); }
                catch (IOException) { }
        }

        public override string ToString() => "<no storage>";

        #region IStorage members

        Guid IStorage.MachineId => _machineId;

        string IStorage.GetServerLogDirectory() => throw new NotSupportedException("No server logs.");

        /// <summary>
        /// Returns true only once a descriptor with a nonzero Revision is stored; the out value is
        /// the current field either way.
        /// </summary>
        bool IStorage.TryGetSecurityDescriptor(out SecurityDescriptor securityDescriptor)
        {
            lock (_securityDescriptorLock)
            {
                securityDescriptor = _securityDescriptor;
                return _securityDescriptor.Revision != 0;
            }
        }

        /// <summary>
        /// Revisions must strictly increase. With revision 3 stored, setting 3 or 2 throws
        /// ObsoleteSecurityDescriptorException, while 4 replaces it. The check and the assignment
        /// share the lock, so two concurrent setters cannot both pass the same check.
        /// </summary>
        void IStorage.SetSecurityDescriptor(SecurityDescriptor securityDescriptor)
        {
            lock (_securityDescriptorLock)
            {
                if (securityDescriptor.Revision <= _securityDescriptor.Revision)
                    throw new ObsoleteSecurityDescriptorException();

                _securityDescriptor = securityDescriptor;
            }
        }

        /// <summary>
        /// A plain in-memory value that nothing persists past this instance.
        /// </summary>
        ServerRunningStatus IStorage.ServerRunningStatus { get; set; }

        Version IStorage.LastAccessByServerVersion => null;

        bool IStorage.FilterDriverEnabled { get; set; }

        void IStorage.MoveToJunk(IStorageEntity entity) { throw new NotSupportedException(); }

        T IStorage.GetMetadata<T>(IStorageEntity entity)
        {
            // When not running as a service, we don't serve any useful configuration and status information
            // on any entities (i.e. not devices, drivers, queues, and jobs).
            if (typeof(T) == typeof(DriverConfigurationPO))
                return null;

            throw new NotSupportedException("No persistent storage.");
        }

        /// <summary>
        /// Both accept any entity and discard the change, so a later GetMetadata still throws or
        /// returns null.
        /// </summary>
        void IStorage.Commit(IStorageEntity entity, object metadata) { }
        void IStorage.Delete(IStorageEntity entity) { }

        /// <summary>
        /// Each Add returns a fresh wrapper holding only the id. Nothing is recorded, so the
        /// matching Get still returns an empty sequence.
        /// </summary>
        IStorageEntity IStorage.AddDevice(Guid deviceId) => new Entity { Id = deviceId };
        IEnumerable<IStorageEntity> IStorage.GetDevices() => Enumerable.Empty<IStorageEntity>();

        IStorageEntity IStorage.AddDriver(Guid driverId) => new Entity { Id = driverId };
        IEnumerable<IStorageEntity> IStorage.GetDrivers() => Enumerable.Empty<IStorageEntity>();

        IStorageEntity IStorage.AddQueue(Guid queueId) => new Entity { Id = queueId };
        IEnumerable<IStorageEntity> IStorage.GetQueues() => Enumerable.Empty<IStorageEntity>();
        string IStorage.GetQueueLogDirectory(IStorageEntity queueEntity) => throw new NotSupportedException("No queue logs.");

        /// <summary>
        /// The queue argument is ignored; the job is identified only by its id.
        /// </summary>
        IStorageEntity IStorage.AddJob(IStorageEntity queueEntity, Guid jobId) => new Entity { Id = jobId };
        IEnumerable<IStorageEntity> IStorage.GetJobs(IStorageEntity queueEntity) => Enumerable.Empty<IStorageEntity>();

        /// <summary>
        /// Builds temp/machine id/object id/batch id, creating it and its parents only when access
        /// includes the Write bit. For example, ReadWrite creates the directory, while Read may
        /// return a path that does not exist.
        /// </summary>
        private string GetFileBatchDirectory(Guid objectId, Guid fileBatchId, FileAccess access)
        {
            string directory = Path.Combine(_storageDirectory, objectId.ToString(), fileBatchId.ToString());

            if (access.HasFlag(FileAccess.Write))
                Directory.CreateDirectory(directory);

            return directory;
        }

        /// <summary>
        /// The cast requires an entity made by this class; an IStorageEntity from another
        /// implementation throws InvalidCastException.
        /// </summary>
        string IStorage.GetFileBatchDirectory(IStorageEntity jobEntity, Guid fileBatchId, FileAccess access)
        {
            return GetFileBatchDirectory(((Entity)jobEntity).Id, fileBatchId, access);
        }

        /// <summary>
        /// A no-op, so whatever was written into the directory is already what later readers see.
        /// </summary>
        void IStorage.CommitFileBatch(IStorageEntity jobEntity, Guid fileBatchId, CancellationToken cancellationToken) { }

        /// <summary>
        /// Read access avoids creating the folder just to clean it. Files are handed to
        /// Utilities.TrimFilesToZeroSize, and the folder itself stays until Dispose.
        /// </summary>
        void IStorage.DeleteFileBatch(IStorageEntity jobEntity, Guid fileBatchId)
        {
            string directory = GetFileBatchDirectory(((Entity)jobEntity).Id, fileBatchId, FileAccess.Read);

            if (Directory.Exists(directory))
                Utilities.TrimFilesToZeroSize(directory);
        }

        /// <summary>
        /// The queue entity is ignored and the job id stands in as the object id.
        /// </summary>
        string IStorage.GetFileBatchReplicaDirectory(IStorageEntity queueEntity, Guid jobId, Guid fileBatchId, FileAccess access)
        {
            return GetFileBatchDirectory(jobId, fileBatchId, access);
        }

        void IStorage.CommitFileBatchReplica(IStorageEntity queueEntity, Guid jobId, Guid fileBatchId, CancellationToken cancellationToken) { }

        /// <summary>
        /// Only traces a warning; replica folders remain on disk until Dispose.
        /// </summary>
        void IStorage.DeleteFileBatchReplicas(IStorageEntity queueEntity, Guid jobId)
        {
            Trace.TraceWarning("{0}() does nothing.", nameof(IStorage.DeleteFileBatchReplicas));
        }

        /// <summary>
        /// Always empty because no replica index is kept, even when replica folders exist on disk.
        /// </summary>
        IEnumerable<Guid> IStorage.GetJobIdsHavingFileBatchReplicas(IStorageEntity queueEntity)
        {
            Trace.TraceWarning("{0}() does nothing.", nameof(IStorage.GetJobIdsHavingFileBatchReplicas));
            return Enumerable.Empty<Guid>();
        }

        #endregion IStorage members

        /// <summary>
        /// A minimal handle whose Id is read back only by the casts in the file-batch methods.
        /// </summary>
        private sealed class Entity : IStorageEntity
        {
            public Guid Id { get; set; }
        }
    }
}
