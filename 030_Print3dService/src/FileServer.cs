/*
 * Hands out file batches, which are directories of files addressed by a Guid, in four kinds:
 * transient batches under the temp folder and tracked in a concurrent map, job batches placed by
 * the configured storage, remote replicas of a job batch on a queue's storage, and unmanaged
 * batches rooted at any directory. Each kind is a FileBatchBase subclass that checks read, write
 * and delete rights from its access flags. Commit and delete come either from overrides or from
 * delegates set by the factory method. Files move between a queue and local batches inside the
 * queue's remote file transfer request, and disposing the server deletes every transient batch
 * still tracked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Nordeno.CodeMaintenance;
using Nordeno.Globalization;
using Nordeno.IO;
using Nordeno.Linq;
using Zendeno;

namespace Print3dService
{
    internal sealed class FileServer : IDisposable, IFileServer
    {
        private readonly LogBase _log;
        private readonly ObjectManager _objectManager;
        /// <summary>
        /// Maps each transient batch id to its temp directory. Entries are added on first write
        /// access and removed on delete or dispose, and this map is what Dispose walks to clean up.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _transientFileBatches = EnumerableEx.CreateConcurrentDictionary<Guid, string>();

        public FileServer(Configuration configuration, LogBase log, ObjectManager objectManager)
        {
            Configuration = configuration;
            _log = log;
            _objectManager = objectManager;
        }

        public void Dispose()
        {
            DeleteTransientFileBatches();
        }

        private Configuration Configuration {get;}
        private IStorage Storage => Configuration.Storage;

        private static void EnsureValidIdentifier(Guid fileBatchId)
        {
            // Every batch must have a non-empty id, because FileBatchBase's constructor also calls
            // this. KnownFileBatch.UnmanagedLocation must therefore be non-empty for unmanaged
            // batches to be built.
            if (fileBatchId == Guid.Empty) throw new ArgumentException("Invalid file batch identifier: " + fileBatchId, nameof(fileBatchId));
        }

        private static void EnsureValidAccess(FileBatchAccess access, FileBatchAccess validMask)
        {
            // Any bit outside validMask fails. For example, with a mask of Read|Write, an access
            // of Read|Delete still has the Delete bit after masking and throws.
            if ((access & ~validMask) != 0) throw CreateUnexpectedAccessException(access);
        }

        private static Exception CreateUnexpectedAccessException(FileBatchAccess access)
        {
            return new ArgumentException("Unexpected file batch access: " + access, nameof(access));
        }

        private void DeleteTransientFileBatches()
        {
            foreach (var path in _transientFileBatches.Values)
            {
                // TransientFileBatch.Delete logs IO and permission errors instead of throwing, so
                // one locked directory does not stop the loop. The map is then cleared even for
                // directories that failed to delete.
                TransientFileBatch.Delete(path);
            }
            _transientFileBatches.Clear();
        }

        public void DeleteTransientFileBatch(IFileBatch fileBatch)
        {
            string _;
            // Only a batch still in the map is deleted, so a second call, or a call for a
            // non-transient batch, does nothing. The batch's own Delete then requires Delete
            // access.
            if (_transientFileBatches.TryRemove(fileBatch.Id, out _))
            {
                fileBatch.Delete();
            }
        }

        private static string CreateTransientFileBatchDirectory(Guid fileBatchId)
        {
            var directory = Path.Combine(Path.GetTempPath(), fileBatchId.ToString());
            // CreateOnce must report a fresh creation. A directory that already exists under this
            // Guid is treated as a logic error rather than reused.
            if (DirectoryEx.CreateOnce(directory) != CreateDirectoryResult.Created)
                throw new LogicErrorException("The file batch already exists: " + directory);
            return directory;
        }

        public IFileBatch GetTransientFileBatch(Guid fileBatchId, FileBatchAccess access)
        {
            // Write access creates the temp directory on first use through GetOrAdd and reuses it
            // afterwards. Read-only access needs an existing entry, otherwise
            // ObjectNotFoundException is thrown. Access with neither flag, such as Delete alone,
            // is rejected. With Read|Write the Write branch wins, so the batch is created if
            // missing.
            var directory = access.HasFlag(FileBatchAccess.Write) ? _transientFileBatches.GetOrAdd(fileBatchId, CreateTransientFileBatchDirectory)
                          : access.HasFlag(FileBatchAccess.Read)  ? !_transientFileBatches.TryGetValue(fileBatchId, out var existingDirectory) ? throw new ObjectNotFoundException(fileBatchId, typeof(TransientFileBatch))
                                                                  : existingDirectory
                          : throw CreateUnexpectedAccessException(access);
            // A new wrapper is built on each call. Only the directory is shared, and rights come
            // from this call's access flags.
            return new TransientFileBatch(fileBatchId, directory, access);
        }

        public IFileBatch GetJobFileBatch(Guid jobId, Guid fileBatchId, FileBatchAccess access)
        {
            // Resolves the job through the object manager, then defers to GetFileBatch for the
            // storage-backed directory.
            var job = _objectManager.GetJob(jobId);
            return GetFileBatch(job, fileBatchId, access);
        }

        public IFileBatch GetFileBatch(string baseDirectory, FileBatchAccess access, FileBatchOptions options)
        {
            // Unmanaged batches all share the UnmanagedLocation id and accept any access flags.
            // Commit flushes the directory only when the caller asks for Flush and the
            // configuration enables FlushToDisk; otherwise Commit only checks the write right.
            var result = new JobFileBatch(KnownFileBatch.UnmanagedLocation, baseDirectory, access);
            if (options.HasFlag(FileBatchOptions.Flush) && Configuration.FlushToDisk)
            {
                result.Committer = ct => StreamHelper.FlushDirectoryToDisk(baseDirectory, ct);
            }
            // Delete removes the whole directory and only logs warnings on failure, just as for
            // transient batches.
            result.Deleter = () => TransientFileBatch.Delete(baseDirectory);
            return result;
        }

        public IFileBatch GetFileBatch(Job job, Guid fileBatchId, FileBatchAccess access)
        {
            EnsureValidIdentifier(fileBatchId);
            // Storage resolves the directory from the job's storage entity. AsFileAccess maps
            // Delete access to read file access.
            var directory = Storage.GetFileBatchDirectory(job.StorageEntity, fileBatchId, FileBatchHelper.AsFileAccess(access));
            var result = new JobFileBatch(fileBatchId, directory, access);
            // Commit is delegated to storage for this job's entity and batch id.
            result.Committer = ct => Storage.CommitFileBatch(job.StorageEntity, fileBatchId, ct);
            // With KeepUsedJobData set, the Deleter stays null, so Delete on the batch only checks
            // rights and leaves the files in place.
            if (!Configuration.KeepUsedJobData) result.Deleter = () => ConfigurationHelper.DeleteFileBatchSafely(job, result.Id);
            return result;
        }

        public IFileBatch GetJobFileBatchRemoteReplica(Queue queue, Guid jobId, Guid fileBatchId, FileBatchAccess access)
        {
            EnsureValidIdentifier(fileBatchId);
            // Replica directories are addressed by the queue's storage entity plus the job and
            // batch ids, without loading a Job.
            var directory = Storage.GetFileBatchReplicaDirectory(queue.StorageEntity, jobId, fileBatchId, FileBatchHelper.AsFileAccess(access));
            var result = new JobFileBatchRemoteReplica(fileBatchId, directory, access);
            result.Committer = ct => Storage.CommitFileBatchReplica(queue.StorageEntity, jobId, fileBatchId, ct);
            return result;
        }

        private sealed class JobFileBatchRemoteReplica : FileBatchBase
        {
            public JobFileBatchRemoteReplica(Guid id, string baseDirectory, FileBatchAccess access) : base(id, baseDirectory, access)
            {
                // Replicas accept only Read and Write, so passing Delete throws here; Delete
                // itself is also unsupported.
                EnsureValidAccess(access, FileBatchAccess.Read | FileBatchAccess.Write);
            }

            public override void Delete()
            {
                throw new NotSupportedException();
            }

            public Action<CancellationToken> Committer {set; get;}

            public override void Commit(CancellationToken cancellationToken)
            {
                EnsureCanWrite();
                // This private class is only built by GetJobFileBatchRemoteReplica, which always
                // sets Committer, so there is no null check.
                Committer(cancellationToken);
            }
        }

        private sealed class JobFileBatch : FileBatchBase
        {
            public JobFileBatch(Guid id, string baseDirectory, FileBatchAccess access) : base(id, baseDirectory, access)
            { }

            public override void Delete()
            {
                EnsureCanDelete();
                // Deleter is optional. When it is null, Delete is only a rights check.
                Deleter?.Invoke();
            }

            public Action Deleter {set; get;}

            public Action<CancellationToken> Committer { set; get; }

            public override void Commit(CancellationToken cancellationToken)
            {
                EnsureCanWrite();
                // Likewise, a null Committer makes Commit only a write-right check.
                Committer?.Invoke(cancellationToken);
            }
        }

        private sealed class TransientFileBatch : FileBatchBase
        {
            public TransientFileBatch(Guid id,
                                      string baseDirectory,
                                      FileBatchAccess access) : base(id, baseDirectory, access)
            {}

            public override void Delete()
            {
                EnsureCanDelete();
                Delete(BaseDirectory);
            }

            public static void Delete(string baseDirectory)
            {
                // A missing directory is ignored, and IO or permission failures become trace
                // warnings, so these failures do not abort cleanup.
                if (Directory.Exists(baseDirectory))
                {
                    try
                    {
                        Directory.Delete(baseDirectory, true);
                    }
                    catch (IOException e)
                    {
                        Trace.TraceWarning(e.ToString());
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Trace.TraceWarning(e.ToString());
                    }
                }
            }

            public override void Commit(CancellationToken cancellationToken)
            {
                // Transient batches cannot be committed; they only support delete.
                throw new NotSupportedException();
            }
        }

        public struct UploadFile
        {
            public string FullPath { get; set; }
            public string RelativePath { get; set; }
        }

        /// <summary>
        /// Uploads all files inside one remote transfer request under a batch id generated locally
        /// before the request runs. The id is returned so the caller can refer to the uploaded
        /// batch.
        /// </summary>
        public static Guid UploadFiles(CancellationToken cancel, Queue queue, IEnumerable<UploadFile> files)
        {
            var fileBatchId = Guid.NewGuid();
            queue.DoRemoteFileTransferRequest(
                    fileTransfer =>
                    {
                        foreach (var file in files)
                        {
                            // Each file is opened sharing read and delete, so other readers or a
                            // deleter are not blocked. The progress stream carries the
                            // cancellation token into the transfer.
                            using (var readStream = new FileStreamWithProgress(file.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
                            {
                                readStream.CancellationToken = cancel;
                                // The file's UTC creation and last-write times are sent with its
                                // contents.
                                var fileInfo = new FileInfo(file.FullPath);
                                fileTransfer.UploadJobFile(
                                    new JobFileUploadMessage
                                    {
                                        BatchId = fileBatchId,
                                        RelativePath = file.RelativePath,
                                        Stream = readStream,
                                        TimeCreated = fileInfo.CreationTimeUtc,
                                        TimeModified = fileInfo.LastWriteTimeUtc
                                    });
                            }
                        }
                    });
            return fileBatchId;
        }

        public void DownloadFileBatch(CancellationToken cancel, Queue queue, Guid remoteFileBatchId, IFileBatch localFileBatch)
        {
            queue.DoRemoteFileTransferRequest(fileTransfer =>
            {
                var remoteFileBatchItems = fileTransfer.GetJobFiles(Guid.Empty, remoteFileBatchId).Items;
                foreach (var remoteFileBatchItem in remoteFileBatchItems)
                {
                    // Cancellation is checked before each file, and the same token goes into the
                    // copy options so a long file can also stop mid-copy.
                    cancel.ThrowIfCancellationRequested();
                    // Overwrite is on, so repeating a download replaces existing local files, and
                    // the remote timestamps are reapplied after each copy.
                    var options = new FileBatchAddFileOptions
                    {
                        CancellationToken = cancel,
                        OverwriteExisting = true,
                        TimeCreated = remoteFileBatchItem.TimeCreated,
                        TimeModified = remoteFileBatchItem.TimeModified
                    };
                    using (var source = fileTransfer.DownloadJobFile(Guid.Empty, remoteFileBatchId, remoteFileBatchItem.RelativePath))
                    {
                        // AddFile enforces the local batch's write right and keeps the path inside
                        // its directory.
                        localFileBatch.AddFile(remoteFileBatchItem.RelativePath, source, options);
                    }
                }
            });
        }

        private abstract class FileBatchBase : IFileBatch
        {
            public abstract void Delete();
            public abstract void Commit(CancellationToken cancellationToken);

            protected FileBatchBase(Guid id, string baseDirectory, FileBatchAccess access)
            {
                // These checks run before any property is set, so an empty id or a null or empty
                // directory makes the constructor throw.
                EnsureValidIdentifier(id);
                if (string.IsNullOrEmpty(baseDirectory)) throw new ArgumentException("Invalid base directory.", nameof(baseDirectory));
                Id = id;
                BaseDirectory = baseDirectory;
                // Rights are fixed at construction from the access flags, and derived types may
                // narrow them further.
                CanRead = access.HasFlag(FileBatchAccess.Read);
                CanWrite = access.HasFlag(FileBatchAccess.Write);
                CanDelete = access.HasFlag(FileBatchAccess.Delete);
            }

            public sealed override string ToString()
            {
                return BaseDirectory;
            }

            public Guid Id {get;}
            public string BaseDirectory {get;}

            public bool CanRead {get;}
            public bool CanWrite {get;}
            public bool CanDelete {get;}

            protected void EnsureCanRead()
            {
                if (!CanRead) throw new LogicErrorException("The file batch cannot be read from.");
            }

            protected void EnsureCanWrite()
            {
                if (!CanWrite) throw new LogicErrorException("The file batch cannot be written to.");
            }

            protected void EnsureCanDelete()
            {
                if (!CanDelete) throw new LogicErrorException("The file batch cannot be deleted.");
            }

            public bool Exists
            {
                get
                {
                    // Even an existence test requires Read access.
                    EnsureCanRead();
                    return Directory.Exists(BaseDirectory);
                }
            }

            public IEnumerable<FileBatchItem> GetItems()
            {
                EnsureCanRead();
                var directoryInfo = new DirectoryInfo(BaseDirectory);
                // A missing directory yields an empty sequence rather than an error. As this is an
                // iterator, the read check and this test run only when enumeration starts, not
                // when GetItems is called.
                if (!directoryInfo.Exists) yield break;
                var baseDirectoryWithBackslash = Zendeno.Utilities.PathAddBackslash(BaseDirectory);
                foreach (var fileInfo in directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    var path = fileInfo.FullName;
                    // Each file must lie under the base path returned by PathAddBackslash, and its
                    // relative path is what follows that prefix. For example, a base of C:\b\ and
                    // a file C:\b\x\y.txt give x\y.txt.
                    if (!path.StartsWith(baseDirectoryWithBackslash, StringComparison.OrdinalIgnoreCase)) throw new LogicErrorException("The path is not relative to the base directory: " + path);
                    yield return new FileBatchItem
                    {
                        FullPath = path,
                        RelativePath = path.Substring(baseDirectoryWithBackslash.Length),
                        Size = fileInfo.Length,
                        TimeCreated = fileInfo.CreationTimeUtc,
                        TimeModified = fileInfo.LastWriteTimeUtc
                    };
                }
            }

            private string GetFullPath(string relativePath)
            {
                // Both sides go through GetFullPath, so segments like ..\ are resolved before the
                // prefix test. A relativePath of ..\other.txt lands outside the base and throws.
                // An absolute relativePath makes Path.Combine return it unchanged, and it passes
                // only if it lies under the base. The trailing separator stops a sibling such as
                // C:\b2 from matching base C:\b.
                var baseDirectoryWithBackslash = Zendeno.Utilities.PathAddBackslash(Path.GetFullPath(BaseDirectory));
                var fullPath = Path.GetFullPath(Path.Combine(BaseDirectory, relativePath));
                if (!fullPath.StartsWith(baseDirectoryWithBackslash, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("The path is not relative to the base directory: " + relativePath, nameof(relativePath));
                return fullPath;
            }

            public Stream ReadFile(string relativePath)
            {
                EnsureCanRead();
                // The stream shares read and delete, so the file can be deleted while it is open.
                return new FileStream(GetFullPath(relativePath), FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
            }

            public void AddFile(string relativePath, Stream source, FileBatchAddFileOptions options)
            {
                EnsureCanWrite();
                var destinationPath = GetFullPath(relativePath);
                // Creates any intermediate folders named in the relative path first.
                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                // OverwriteExisting chooses Create, which truncates an existing file, over
                // CreateNew, which throws if the file exists.
                using (var destination = new FileStreamWithProgress(destinationPath, options.OverwriteExisting? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.Delete))
                {
                    destination.CancellationToken = options.CancellationToken;
                    source.CopyTo(destination);
                    // AutoCommit flushes this one file to disk before the stream closes.
                    if (options.AutoCommit) StreamHelper.FlushToDisk(destination);
                }
                // Timestamps are set after the stream is closed, since the copy itself changes the
                // write time. A default(DateTime) value leaves the time as the copy left it.
                if (options.TimeCreated != default(DateTime)) File.SetCreationTimeUtc(destinationPath, options.TimeCreated);
                if (options.TimeModified != default(DateTime)) File.SetLastWriteTimeUtc(destinationPath, options.TimeModified);
            }
        }
    }

    /// <summary>
    /// Options for AddFile. The default value means no timestamps, no flush, no overwrite and
    /// CancellationToken.None.
    /// </summary>
    internal struct FileBatchAddFileOptions
    {
        public DateTime TimeCreated { set; get; }
        public DateTime TimeModified { set; get; }

        public bool AutoCommit { set; get; }
        public bool OverwriteExisting { set; get; }
        public CancellationToken CancellationToken { set; get; }
    }

    internal static class FileBatchHelper
    {
        public static FileAccess AsFileAccess(FileBatchAccess access)
        {
            var result = default(FileAccess);
            // Read, Delete or both give FileAccess.Read, and Write adds FileAccess.Write. So
            // Read|Write|Delete becomes ReadWrite, and no flags give the zero default.
            if (access.HasFlag(FileBatchAccess.Read) || access.HasFlag(FileBatchAccess.Delete)) result |= FileAccess.Read;
            if (access.HasFlag(FileBatchAccess.Write)) result |= FileAccess.Write;
            return result;
        }

        public static void AddNewFile(this IFileBatch fileBatch, string relativePath, string absolutePath, CancellationToken cancel)
        {
            cancel.ThrowIfCancellationRequested();
            var fileInfo = new FileInfo(absolutePath);
            // OverwriteExisting is false, so adding a file already in the batch throws from
            // AddFile's CreateNew mode.
            using (var stream = File.Open(absolutePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
            {
                fileBatch.AddFile(relativePath, stream,
                                  new FileBatchAddFileOptions
                                  {CancellationToken = cancel,
                                   OverwriteExisting = false,
                                   TimeCreated = fileInfo.CreationTimeUtc,
                                   TimeModified = fileInfo.LastWriteTimeUtc});
            }
        }

        public static void AddNewFiles(this IFileBatch fileBatch, string[] relativePaths, string[] absolutePaths, CancellationToken cancel)
        {
            // Pairs the arrays by index over absolutePaths, so relativePaths must be at least as
            // long. Files added before a failure stay in the batch.
            for (var i = 0; i < absolutePaths.Length; i++)
            {
                fileBatch.AddNewFile(relativePaths[i], absolutePaths[i], cancel);
            }
        }
    }

    internal struct FileBatchItem
    {
        public string FullPath { get; set; }
        public string RelativePath { get; set; }
        public long Size { get; set; }
        public DateTime TimeCreated { get; set; }
        public DateTime TimeModified { get; set; }
    }
}
