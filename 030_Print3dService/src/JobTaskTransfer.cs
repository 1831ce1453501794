/*
 * Uploads each file of the job's input batch to the queue's remote host, one request per file,
 * while a TransferReport tracks totals and per-file progress. Each file is streamed from disk,
 * with progress and cancellation wired into the stream. An upload that fails with a no-such-object
 * fault for this job is retried after a delay, and the stream is rewound first. Job.FinishTransfer
 * runs only after every file has been sent.
 */
namespace Print3dService
{
    using System;
    using System.Collections.Immutable;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using Nordeno.TelemetryServices.Tracking;
    using Nordeno.Threading;
    using Zendeno;

    /// <summary>
    /// Transfer job task.
    /// </summary>
    internal sealed class JobTaskTransfer : JobTaskBase
    {
        #region Constants

        /// <summary>
        /// Together with the loop below, this allows up to 11 calls per file. Attempts 0 to 9 each
        /// log, wait 5 seconds and retry; attempt 10 rethrows, so one file can spend 50 seconds or
        /// more waiting.
        /// </summary>
        private const int UploadingTries = 10;
        private static readonly TimeSpan UploadingTryDelay = TimeSpan.FromSeconds( 5 );

        #endregion

        #region Construction

        /// <summary>
        /// Creates new instance of <see cref="JobTaskTransfer"/>.
        /// </summary>
        public JobTaskTransfer( Job job )
            : base( job )
        {
        }

        #endregion

        #region JobTaskBase

        protected override void ExecuteCore( CancellationToken cancellationToken )
        {
            Log.Trace( "Transferring {0} to {1}...", Job, Job.Queue.Host );

            var context = Job.StartTransfer();
            InitializeTelemetry( context );

            var report = new TransferReport( Job, TransferDirection.ToServer );
            // Materialized once so that the file count, the byte total and the upload loop all see
            // the same items.
            var items = context.Input.GetItems().ToImmutableArray();

            int totalFiles = items.Count();
            long totalBytes = items.Sum( i => i.Size );
            report.StartTransfer( totalFiles, totalBytes );

            if( TestHelper.IsEnabled )
                TestHelper.DetectThrombus( cancellationToken, "Server", Job.Name, "Transfer", "Enter" );

            foreach( FileBatchItem fileBatchItem in items )
            {
                cancellationToken.ThrowIfCancellationRequested();
                Log.Info( "Sending \"{0}\" of {1:N0} byte(s)...", fileBatchItem.FullPath, fileBatchItem.Size );

                report.StartFileTransfer( fileBatchItem.RelativePath, fileBatchItem.Size );

                // Sharing with Read and Delete lets other readers open the file, and lets its path
                // be deleted, while the upload reads it.
                using( var stream = new FileStreamWithProgress( fileBatchItem.FullPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Delete ) )
                {
                    var msg = new JobFileUploadMessage
                    {
                        JobId = Job.Id, 
                        BatchId = context.Input.Id,
                        RelativePath = fileBatchItem.RelativePath,
                        Stream = stream,
                        TimeCreated = fileBatchItem.TimeCreated,
                        TimeModified = fileBatchItem.TimeModified
                    };

                    stream.CancellationToken = cancellationToken;
                    stream.Progress += delegate( long processedBytes ) { report.ReportFileProgress( processedBytes ); };

                    for( int i = 0; ; i++ )
                    {
                        try
                        {
                            Job.Queue.DoRemoteFileTransferRequest( service => service.UploadJobFile( msg ) );
                            break;
                        }
                        catch( FaultException<NoSuchObjectFaultContract> exception )
                        {
                            // A fault that names another object, or a failure on the last allowed
                            // attempt, ends the task. Only a missing-object fault for this job's
                            // id is retried.
                            if( exception.Detail.ObjectId != Job.Id || i == UploadingTries )
                                throw;

                            var innerException = TaskHelper.GetBaseException( exception );
                            Log.Warning( "Uploading try #{0} of {1} failed: {2}: {3}", i + 1, UploadingTries, innerException.GetType().Name, innerException.Message );

                            TaskHelper.Wait( cancellationToken, UploadingTryDelay );
                            // Rewinds the stream so the retry sends the whole file again.
                            stream.Position = 0;
                        }
                    }
                }

                report.FinishFileTransfer();
            }

            report.FinishTransfer();
            FinalizeTelemetry( context, report );

            Job.FinishTransfer( context );

            Log.Trace( "Transferred {0}: {1:N0} file(s), {2:N0} byte(s).", Job, totalFiles, totalBytes );
        }

        /// <summary>
        /// Connection errors make JobTaskBase record the error with the Retry recovery policy
        /// instead of Pause.
        /// </summary>
        protected override bool RetryOnError( Exception error )
        {
            return Utilities.IsConnectionError( error );
        }

        #endregion

        private void InitializeTelemetry( JobTaskTransferContext context )
        {
            if( !Telemetry.IsEnabled )
                return;

            IOperationTelemetryTracker operationTelemetryTracker = Telemetry.Tracker.TrackOperation( "Transfer" );
            RegisterTelemetryTracker( operationTelemetryTracker );
        }

        /// <summary>
        /// Records the transferred files count and size in telemetry.
        /// </summary>
        private void FinalizeTelemetry( JobTaskTransferContext context, TransferReport report )
        {
            if( !Telemetry.IsEnabled )
                return;

            TelemetryTracker.Metrics["FilesCount"] = report.TotalFiles;
            TelemetryTracker.Metrics["FilesSize"] = report.TotalBytes;
        }
    }
}
