/*
 * Downloads a job's result files from the remote queue host into the job's output location,
 * creating each file under the job's user identity. ExecuteCore gets a context from
 * Job.StartTransferBack and fetches the file list inside Job.Queue.DoRemoteFileTransferRequest. It
 * streams each file to disk while a TransferReport tracks progress, commits managed output, and
 * hands the context back through Job.FinishTransferBack. Telemetry is opened before the transfer
 * and filled with the report's totals after it. RetryOnError answers true only for errors that
 * Utilities.IsConnectionError accepts.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Nordeno.IO;
using Zendeno;

namespace Print3dService {
    /// <remarks>
    /// Moves files from the driver host to the output directory.
    /// </remarks>
    internal sealed class JobTaskTransferBack : JobTaskBase {
        public JobTaskTransferBack (Job job) : base (job) {
        }

        protected override void ExecuteCore (CancellationToken cancellationToken) {
            // The context supplies the input batch, output batch, user identity and overwrite flag
            // used below, and it is passed back to Job.FinishTransferBack at the end.
            JobTaskTransferBackContext context = Job.StartTransferBack();
            Log.Trace ("Transferring {0} from {1} into {2}...", Job, Job.Queue.Host, context.Output);

            InitializeTelemetry (context);

            TransferReport report = new TransferReport (Job, TransferDirection.ToClient);
            
            // Declared outside the lambda so the final log line can report the counts captured
            // inside it.
            int totalFiles = 0;
            long totalBytes = 0;
            Job.Queue.DoRemoteFileTransferRequest (service => {
                JobFileBatchDto batch = service.GetJobFiles (Job.Id, context.Input.Id);
                
                totalFiles = batch.Items.Length;
                // The summed sizes give the report its overall total; two files of 100 and 250
                // bytes give 350.
                totalBytes = batch.Items.Sum (i => i.Size);
                report.StartTransfer (totalFiles, totalBytes);

                foreach (JobFileBatchItemDto item in batch.Items) {
                    // Checked before each file, so cancellation also stops the loop between files
                    // and not only inside CopyTo.
                    cancellationToken.ThrowIfCancellationRequested();

                    Log.Info ("Receiving \"{0}\" of {1:N0} byte(s)...", item.RelativePath, item.Size);
                    report.StartFileTransfer (item.RelativePath, item.Size);

                    using (var data = service.DownloadJobFile (Job.Id, context.Input.Id, item.RelativePath)) {
                        string outputPath = GetOutputPath (context.Output.BaseDirectory, item.RelativePath);
                        FileStreamWithProgress file;
                        // Creating the directory and opening the file run under the job user's
                        // identity; the stream is only opened here and is written after the
                        // impersonation scope ends.
                        using (SecurityHelper.Impersonate (context.UserIdentity)) {
                            Directory.CreateDirectory (Path.GetDirectoryName (outputPath));
                            // Without Overwrite, FileMode.CreateNew makes an already existing file
                            // raise an IOException instead of being replaced.
                            file = new FileStreamWithProgress (outputPath, context.Overwrite ? FileMode.Create : FileMode.CreateNew,
                                FileAccess.Write, FileShare.Delete);
                        }
                        using (file) {
                            file.CancellationToken = cancellationToken;
                            file.Progress += report.ReportFileProgress;
                            try {
                                // The stream raises Progress into the report while copying and
                                // observes the same cancellation token.
                                data.CopyTo (file);
                            } catch (OperationCanceledException) {
                                // Don't wait for the remaining file bytes to be transferred, abort the operation instead
                                try {
                                    // Attempt to force the .Read() to throw OperationCanceled
                                    data.Close();
                                } catch (TimeoutException) {
                                    // Don't wait for the remaining file bytes to be transferred
                                }

                                throw;
                            }

                            // Only unmanaged output is flushed to disk file by file; any other
                            // output is committed as a whole after the loop.
                            if (context.Output.Id == KnownFileBatch.UnmanagedLocation) {
                                file.FlushToDisk();
                            }
                        }

                        // NOTE: Set the file times only after the file is fully written
                        using (SecurityHelper.Impersonate (context.UserIdentity)) {
                            // A default DateTime means no time was supplied, so the file keeps the
                            // time it got when written.
                            if (item.TimeCreated != default (DateTime))
                                File.SetCreationTimeUtc (outputPath, item.TimeCreated);
                            if (item.TimeModified != default (DateTime))
                                File.SetLastWriteTimeUtc (outputPath, item.TimeModified);
                        }
                    }

                    report.FinishFileTransfer();
                }

                report.FinishTransfer();
            });

            // Managed output becomes final only here, after every file has been written; unmanaged
            // output was flushed per file instead.
            if (context.Output.Id != KnownFileBatch.UnmanagedLocation) {
                context.Output.Commit (cancellationToken);
            }

            FinalizeTelemetry (context, report);

            Job.FinishTransferBack (context);
            Log.Trace ("Transferred {0}: {1:N0} file(s), {2:N0} byte(s).", Job, totalFiles, totalBytes);
        }

        protected override bool RetryOnError (Exception error) {
            return Utilities.IsConnectionError (error);
        }

        /// <summary>
        /// Resolves relativePath against baseDirectory and rejects results outside it; for example
        /// "..\x.stl" under "C:\out" becomes "C:\x.stl", which lacks the prefix "C:\out\" and
        /// throws InvalidDataException. An empty base means the current directory.
        /// </summary>
        private static string GetOutputPath (string baseDirectory, string relativePath) {
            string basePath = Path.GetFullPath (string.IsNullOrEmpty (baseDirectory) ? "." : baseDirectory);
            string fullPath = Path.GetFullPath (Path.Combine (basePath, relativePath));
            // The trailing separator keeps a sibling such as "C:\out2\a" from matching base
            // "C:\out"; the prefix test ignores case.
            string basePrefix = basePath.EndsWith (Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith (basePrefix, StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidDataException (string.Format ("The file path \"{0}\" is outside of the output directory.", relativePath));
            }
            return fullPath;
        }

        #region Telemetry

        /// <summary>
        /// Registers the tracker so FinalizeTelemetry can later write into TelemetryTracker;
        /// nothing is tracked when telemetry is off.
        /// </summary>
        private void InitializeTelemetry (JobTaskTransferBackContext context) {
            if (!Telemetry.IsEnabled) {
                return;
            }

            var telemetryTracker = Telemetry.Tracker.TrackOperation ("TransferBack");
            if (context.Overwrite) {
                telemetryTracker.Metrics ["Overwrite"] = 1;
            }

            RegisterTelemetryTracker (telemetryTracker);
        }

        /// <summary>
        /// Totals come from the report, so they reflect what StartTransfer was given.
        /// </summary>
        private void FinalizeTelemetry (JobTaskTransferBackContext context, TransferReport report) {
            if (!Telemetry.IsEnabled) {
                return;
            }

            TelemetryTracker.Metrics ["FilesCount"] = report.TotalFiles;
            TelemetryTracker.Metrics ["FilesSize"] = report.TotalBytes;
        }

        #endregion Telemetry
    }
}
