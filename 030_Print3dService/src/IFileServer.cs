/*
 * Opens file batches by base directory, by job and batch id, or as a remote replica of a queue's
 * job batch.
 */
using System;

namespace Print3dService
{
   internal interface IFileServer
   {
      IFileBatch GetFileBatch(string baseDirectory, FileBatchAccess access, FileBatchOptions options);
      IFileBatch GetFileBatch(Job job, Guid fileBatchId, FileBatchAccess access);
      IFileBatch GetJobFileBatchRemoteReplica(Queue queue, Guid jobId, Guid fileBatchId, FileBatchAccess access);
   }
}
