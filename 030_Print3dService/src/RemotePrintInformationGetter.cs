/*
 * Gets a job's print information from the remote server. It asks the remote service for the
 * information, waiting for completion, then downloads the resulting files into the job's local
 * print information batch and records the outcome in the getter's state. The work runs in a task
 * that is created unstarted with the long-running option. Cancellation interrupts the wait for the
 * remote reply.
 */
namespace Print3dService
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using Nordeno.Threading;

    internal sealed class RemotePrintInformationGetter : PrintInformationGetterBase
    {
        public RemotePrintInformationGetter(GlobalJob job)
            : base(job)
        {
        }

        protected override Task CreateGetTask(CancellationToken cancellationToken)
        {
            return new Task(
                () =>
                    {
                        using (this.Configuration.CreateTaskActionWrapper())
                        {
                            try
                            {
                                PrintInformationResponse response = null;

                                this.Queue.DoRemoteServiceRequest(
                                    service =>
                                        {
                                            // The request asks the remote side to wait for
                                            // completion with no operation timeout, so on this
                                            // side only the cancellation token bounds the wait.
                                            var waitResult = service.BeginGetPrintInformation(
                                                new PrintInformationRequest
                                                    {
                                                        QueueId = this.Queue.Id,
                                                        JobId = this.Job.Id,
                                                        OperationTimeout = TimeSpan.MaxValue,
                                                        WaitForCompletion = true
                                                    },
                                                null,
                                                null);
                                            // Waking on either handle lets cancellation interrupt
                                            // the wait. The next check then throws instead of
                                            // ending a call that has not finished.
                                            WaitHandle.WaitAny(new[] { waitResult.AsyncWaitHandle, cancellationToken.WaitHandle });

                                            cancellationToken.ThrowIfCancellationRequested();

                                            response = service.EndGetPrintInformation(waitResult);
                                        },
                                    TimeSpan.MaxValue);

                                var fileBatch = this.Job.GetFileBatch(KnownFileBatch.PrintInformation, FileBatchAccess.Write);
                                var downloadFileLog = this.DownloadRemoteFileBatch(fileBatch, new FileDownloader(fileBatch, cancellationToken, this.Configuration.FlushToDisk), cancellationToken);

                                // Download errors take precedence: the state becomes partial with
                                // the download log, even when the remote side reported completion.
                                if (downloadFileLog.AnyErrors)
                                {
                                    this.UpdateState(GetStatus.PartiallyCompleted, downloadFileLog.ToString());
                                }
                                else
                                {
                                    // A missing Complete flag counts as false, so the state stays
                                    // partial.
                                    this.UpdateState(response.Complete.GetValueOrDefault() ? GetStatus.Completed : GetStatus.PartiallyCompleted, response.Log);
                                }
                            }
                            catch (Exception e)
                            {
                                // Any failure, cancellation included, records Failed with the base
                                // exception's message before rethrowing, so the task faults.
                                this.UpdateState(GetStatus.Failed, GenerateErrorLog(TaskHelper.GetBaseException(e).Message));
                                throw;
                            }
                        }
                    },
                cancellationToken,
                TaskCreationOptions.LongRunning);
        }

        private sealed class FileDownloader : IFileDownloader
        {
            private readonly IFileBatch _fileBatch;
            private readonly CancellationToken _cancellationToken;
            private readonly bool _flushToDisk;

            public FileDownloader(IFileBatch fileBatch, CancellationToken cancellationToken, bool flushToDisk)
            {
                this._fileBatch = fileBatch;
                this._cancellationToken = cancellationToken;
                this._flushToDisk = flushToDisk;
            }

            public void DownloadFile(string name, Stream stream, DateTime timeCreated, DateTime timeModified)
            {
                // A file already present under the same name is overwritten. Each file commits on
                // its own only when the configuration asks to flush to disk.
                this._fileBatch.AddFile(name, stream, new FileBatchAddFileOptions { TimeCreated = timeCreated, TimeModified = timeModified, OverwriteExisting = true, CancellationToken = this._cancellationToken, AutoCommit = this._flushToDisk });
            }
        }
    }
}
