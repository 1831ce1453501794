/*
 * Abstracts persistent server storage: machine identity, log directories, a security descriptor,
 * run status and flags, and a hierarchy of devices, drivers, queues and jobs. Add and Get methods
 * hand out IStorageEntity handles, which callers pass back to the metadata, commit, delete and
 * file-batch methods. Jobs are added under a queue entity. File batches are addressed by job
 * entity, while replicas are addressed by queue entity plus job id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Print3dService
{
    public interface IStorage
    {
        Guid MachineId { get; }
        string GetServerLogDirectory();

        /// <summary>
        /// Returns false when no usable descriptor is stored, so callers must check the result
        /// before relying on the out value.
        /// </summary>
        bool TryGetSecurityDescriptor(out SecurityDescriptor securityDescriptor);
        void SetSecurityDescriptor(SecurityDescriptor securityDescriptor);

        ServerRunningStatus ServerRunningStatus { get; set; }
        Version LastAccessByServerVersion { get; }
        bool FilterDriverEnabled { get; set; }

        void MoveToJunk(IStorageEntity entity);
        T GetMetadata<T>(IStorageEntity entity) where T : class;
        void Commit(IStorageEntity entity, object metadata);
        void Delete(IStorageEntity entity);

        IStorageEntity AddDevice(Guid deviceId);
        IEnumerable<IStorageEntity> GetDevices();

        IStorageEntity AddDriver(Guid driverId);
        IEnumerable<IStorageEntity> GetDrivers();

        IStorageEntity AddQueue(Guid queueId);
        IEnumerable<IStorageEntity> GetQueues();
        string GetQueueLogDirectory(IStorageEntity queueEntity);

        IStorageEntity AddJob(IStorageEntity queueEntity, Guid jobId);
        IEnumerable<IStorageEntity> GetJobs(IStorageEntity queueEntity);

        /// <summary>
        /// The access flag lets an implementation create the directory only when writing;
        /// StorageNull does exactly that.
        /// </summary>
        string GetFileBatchDirectory(IStorageEntity jobEntity, Guid fileBatchId, FileAccess access);
        void CommitFileBatch(IStorageEntity jobEntity, Guid fileBatchId, CancellationToken cancellationToken);
        void DeleteFileBatch(IStorageEntity jobEntity, Guid fileBatchId);

        string GetFileBatchReplicaDirectory(IStorageEntity queueEntity, Guid jobId, Guid fileBatchId, FileAccess access);
        void CommitFileBatchReplica(IStorageEntity queueEntity, Guid jobId, Guid fileBatchId, CancellationToken cancellationToken);
        void DeleteFileBatchReplicas(IStorageEntity queueEntity, Guid jobId);
        IEnumerable<Guid> GetJobIdsHavingFileBatchReplicas(IStorageEntity queueEntity);
    }
}
