/*
 * Downloads a job's print attachments from a remote queue service into the job's print-attachments
 * file batch. Peek asks the service, in peek-only mode, whether attachments exist and records
 * FoundAttachments before deferring to the base Peek. The get task makes a full, non-peek request
 * that ends when either the service call finishes or cancellation is signalled. It then downloads
 * the remote file batch through the nested FileDownloader and sets the final state from any
 * download errors and the response's Complete flag.
 */
namespace Print3dService
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;

    using Nordeno.Threading;

    internal sealed class RemotePrintAttachmentsGetter : PrintAttachmentsGetterBase
    {
        public RemotePrintAttachmentsGetter(GlobalJob job) : base(job)
        {
        }

        /// <summary>
        /// Queries the remote service only while the job's attachments are not complete. Begin and
        /// End are called back to back, so this blocks until the service answers or the timeout
        /// passes. The returned value always comes from base.Peek.
        /// </summary>
        public override PrintAttachmentsState Peek(TimeSpan timeout)
        {
            if (this.Job.PrintAttachmentsComplete == false)
            {
                TaskAttachmentsResponse response = null;

                this.Queue.DoRemoteServiceRequest(
                    service =>
                        response =
                        service.EndGetTaskAttachments(
                            service.BeginGetTaskAttachments(
                                new TaskAttachmentsRequest
                                    {
                                        QueueId = this.Queue.Id,
                                        JobId = this.Job.Id,
                                        TaskType = KnownTask.GetAttachments,
                                        OperationTimeout = timeout,
                                        WaitForCompletion = true,
                                        PeekOnly = true
                                    },
                                null,
                                null)),
                    timeout);

                // A null Available counts as false, so the state stays unchanged.
                if (response.Available.GetValueOrDefault())
                {
                    UpdateState(GetStatus.FoundAttachments);
                }
            }

            return base.Peek(timeout);
        }

        /// <summary>
        /// The task is created but not started, so the caller must start it. Because the token is
        /// passed to the constructor, a token cancelled before the start stops the body from
        /// running.
        /// </summary>
        protected override Task CreateGetTask(CancellationToken cancellationToken)
        {
            return new Task(() =>
                {
                    if (TestHelper.IsEnabled)
                    {
                        TestHelper.DetectThrombus(cancellationToken, "Server", this.Job.Id, "GetAttachments", "Enter");
                    }

                    using (ConfigurationHelper.CreateTaskActionWrapper(this.Configuration))
                    {
                        try
                        {
                            TaskAttachmentsResponse response = null;

                            // Attachments can have a dependency on the pdmodel which requires the subscribed object's pdmodel to be downloaded, so wait until GetTask completes.
                            this.Queue.DoRemoteServiceRequest(
                                service =>
                                    {
                                        // OperationTimeout is MaxValue and PeekOnly is false, so
                                        // the only way to stop waiting early is the cancellation
                                        // handle below.
                                        var waitResult =
                                            service.BeginGetTaskAttachments(
                                                new TaskAttachmentsRequest
                                                    {
                                                        QueueId = this.Queue.Id,
                                                        JobId = this.Job.Id,
                                                        TaskType = KnownTask.GetAttachments,
                                                        OperationTimeout = TimeSpan.MaxValue,
                                                        WaitForCompletion = true,
                                                        PeekOnly = false
                                                    },
                                                null,
                                                null);
                                        // WaitAny returns on whichever handle is signalled first.
                                        // If cancellation wins, the next line throws
                                        // OperationCanceledException, which the catch records as
                                        // Failed and rethrows.
                                        WaitHandle.WaitAny(new[] { waitResult.AsyncWaitHandle, cancellationToken.WaitHandle });

                                        cancellationToken.ThrowIfCancellationRequested();

                                        response = service.EndGetTaskAttachments(waitResult);
                                    },
                                TimeSpan.MaxValue);

                            // FoundAttachments is set before any file is transferred, so the state
                            // shows availability while the download is still running.
                            UpdateState(GetStatus.FoundAttachments);

                            if (TestHelper.IsEnabled)
                            {
                                TestHelper.DetectThrombus(cancellationToken, "Server", this.Job.Id, "GetAttachments", "Available");
                            }

                            var fileBatch = this.Job.GetFileBatch(KnownFileBatch.PrintAttachments, FileBatchAccess.Write);

                            // The downloader gets the same token and flush setting, so
                            // cancellation also stops the individual file writes.
                            var downloadFileLog = DownloadRemoteFileBatch(fileBatch, new FileDownloader(this.Job, fileBatch) { CancellationToken = cancellationToken, FlushToDisk = this.Configuration.FlushToDisk }, cancellationToken);

                            // Download errors take precedence over the service result. For
                            // example, Complete = true with one failed file gives
                            // PartiallyCompleted with the download log, not the service log. A
                            // null Complete also leads to PartiallyCompleted.
                            if (downloadFileLog.AnyErrors)
                            {
                                UpdateState(GetStatus.PartiallyCompleted, downloadFileLog.ToString());
                            }
                            else if (response.Complete.GetValueOrDefault())
                            {
                                UpdateState(GetStatus.Completed, response.Log);
                            }
                            else
                            {
                                UpdateState(GetStatus.PartiallyCompleted, response.Log);
                            }
                        }
                        catch (Exception e)
                        {
                            // The message comes from the innermost exception. The rethrow leaves
                            // the task faulted or cancelled after the state is recorded.
                            UpdateState(GetStatus.Failed, PrintDetailsGetterBase.GenerateErrorLog(TaskHelper.GetBaseException(e).Message));
                            throw;
                        }
                    }
                },
                cancellationToken,
                TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Calling either attachment notification on this getter always throws.
        /// </summary>
        public override void HandleAttachmentsAvailable(string log)
        {
            throw new InvalidOperationException();
        }

        protected override void HandleAttachmentsComplete(string log, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Writes each file first to a single fixed temporary name in the incomplete-attachments
        /// batch, then moves it into the real batch directory.
        /// </summary>
        private sealed class FileDownloader : PrintDetailsGetterBase.IFileDownloader
        {
            private const string TemporaryFileName = "Attachment.tmp";

            public CancellationToken CancellationToken { get; set; }

            public bool FlushToDisk { get; set; }

            private readonly IFileBatch _fileBatch;
            private readonly IFileBatch _temporaryFileBatch;
            /// <summary>
            /// This path must point at the same name that DownloadFile passes to AddFile, or the
            /// move would find no file.
            /// </summary>
            private readonly string _temporaryFullPath;

            public FileDownloader(GlobalJob job, IFileBatch fileBatch)
            {
                this._fileBatch = fileBatch;
                this._temporaryFileBatch = job.GetFileBatch(KnownFileBatch.IncompletePrintAttachments, FileBatchAccess.Write);
                this._temporaryFullPath = Path.Combine(this._temporaryFileBatch.BaseDirectory, TemporaryFileName);
            }

            /// <summary>
            /// The name is checked before anything is written, so a name that escapes the directory
            /// throws with no temporary file created. OverwriteExisting is needed because every
            /// file reuses the same temporary name.
            /// </summary>
            public void DownloadFile(string name, Stream stream, DateTime timeCreated, DateTime timeModified)
            {
                string destinationFilePath = GetDestinationFilePath(this._fileBatch.BaseDirectory, name);

                this._temporaryFileBatch.AddFile(TemporaryFileName, stream, new FileBatchAddFileOptions { TimeCreated = timeCreated, TimeModified = timeModified, OverwriteExisting = true, CancellationToken = this.CancellationToken, AutoCommit = this.FlushToDisk });

                // Creates any subfolders in the name, such as "sub" in "sub/a.stl". It does
                // nothing if they already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));

                // Move the file as atomic as possible.
                File.Move(this._temporaryFullPath, destinationFilePath);
            }

            /// <summary>
            /// Compares full paths, with a trailing separator added to the base. For example, base
            /// "C:\att" with name "..\x" resolves to "C:\x", which does not start with "C:\att\",
            /// so it throws. The separator also stops "C:\att2\y" from matching. A rooted name
            /// replaces the base in Path.Combine and fails the same check. An empty base means the
            /// current directory, and the comparison ignores case.
            /// </summary>
            private static string GetDestinationFilePath(string baseDirectory, string name)
            {
                string destinationFilePath = Path.Combine(baseDirectory, name);

                string baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string destinationFullPath = Path.GetFullPath(destinationFilePath);

                if (!destinationFullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException(string.Format("Attachment file name '{0}' is outside the attachments directory.", name));
                }

                return destinationFilePath;
            }
        }
    }
}
