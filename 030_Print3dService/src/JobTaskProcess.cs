/*
 * Runs a job's processing step. A driver operation turns the input batch into output, and the
 * result is then copied or committed to the job's final output location. The processing context
 * comes from Job.StartProcess. Along the way it collects the upload id and the no-print and
 * already-processed flags, is handed to Job.FinishProcess, and is disposed on every exit. An
 * AlreadyProcessedException from the driver does not fail the task; it steers how the output is
 * handled. Telemetry is opened before the driver call and finalized only after the output handling
 * succeeds.
 */
namespace Print3dService
{
    using System;
    using System.Linq;
    using System.Threading;
    using DriverWrapperContracts;
    using Nordeno.IO;
    using Nordeno.TelemetryServices.Tracking;
    using Zendeno;

    /// <summary>
    /// Process job task.
    /// </summary>
    internal sealed class JobTaskProcess : JobTaskBase
    {
        #region Fields

        /// <summary>
        /// Passed unchanged to the driver's Process call.
        /// </summary>
        private readonly int _operationId;

        #endregion

        #region Construction

        /// <summary>
        /// Creates new instance of <see cref="JobTaskProcess"/>.
        /// </summary>
        public JobTaskProcess( Job job, int operationId )
            : base( job )
        {
            _operationId = operationId;
        }

        #endregion

        #region JobTaskBase

        protected override void ExecuteCore( CancellationToken cancellationToken )
        {
            Log.Info( "Processing {0}...", Job );

            if( TestHelper.IsEnabled )
                TestHelper.DetectThrombus( cancellationToken, "Server", Job.Name, "Process", "PreEnter" );

            using( JobTaskProcessContext context = Job.StartProcess() )
            {
                InitializeTelemetry( context );

                if( context.Input != null && context.Output != null )
                    Log.Trace( "Processing \"{0}\" into \"{1}\"...", context.Input, context.Output );
                else
                if( context.Input != null )
                    Log.Trace( "Processing \"{0}\"...", context.Input );
                else
                if( context.Output != null )
                    Log.Trace( "Processing into \"{0}\"...", context.Output );
                
                // Process the job.

                bool alreadyProcessed = false;
                
                try
                {
                    Job.Queue.ExecuteDriverOperation( operationContext =>
                    {
                        TrackProcessorTelemetry( operationContext );

                        // Looks up the job's last processor id; First throws if the driver lists
                        // no processor with that id.
                        var processorInformation = operationContext.GetProcessors().First( p => p.Id == Job.ProcessorIds.Last() );

                        // Two tasks on the server are necessary to allow print job to initialize after pipeline.
                        // But this behavior is suitable only for relatively fast processors.
                        JobTask processingTask;
                        JobTask transferringTask;
                        // True only when the job has both a Processing and a Transferring task on
                        // the same machine and the last processor has the CanUpload flag. Its
                        // flags are cast through int to Zendeno.ProcessorFlags. The value goes to
                        // the driver, and it is the only case in which a NoPrint response is
                        // accepted.
                        bool printingSupposesToBeWithinAProcessor = Job.TryGetTask( JobTaskType.Processing, out processingTask )
                          && Job.TryGetTask( JobTaskType.Transferring, out transferringTask )
                          && processingTask.MachineId == transferringTask.MachineId
                          && ((Zendeno.ProcessorFlags)(int)processorInformation.Flags).HasFlag( Zendeno.ProcessorFlags.CanUpload );

                        var response = operationContext.DriverContext.Process(
                            _operationId,
                            report => Job.UpdateTask( JobTaskType.Processing, t => t.Report = report ),
                            operationContext.CancellationToken,
                            context.Input?.BaseDirectory,
                            context.Output?.BaseDirectory,
                            Job.ProcessorIds,
                            printingSupposesToBeWithinAProcessor );

                        // Kept even when it is empty; FinalizeTelemetry counts it only when it is
                        // not empty.
                        context.UploadId = response.UploadId;

                        // NoPrint without the in-processor arrangement is treated as an
                        // inconsistent driver answer and fails the task.
                        if( response.NoPrint )
                        {
                            if( !printingSupposesToBeWithinAProcessor )
                                throw new InvalidOperationException( "Unexpected processing operation status." );

                            context.NoPrint = true;
                        }

                    }, operationContext => operationContext.CanProcess( Job.ProcessorIds ), cancellationToken );
                }
                catch( AlreadyProcessedException )
                {
                    alreadyProcessed = true;
                }

                // Chooses how output is handled. With no output there is nothing to do. An already
                // processed result is either copied from the input or only flagged. A separate
                // working output is copied to the final location. Otherwise the final batch is
                // committed in place unless it is an unmanaged location. Every branch that copies
                // leaves commit false.
                bool commit;
                if( context.Output == null )
                {
                    commit = false;
                }
                else if( alreadyProcessed )
                {
                    // If driver shortcutted the processing, we should inform user service about this fact.
                    if( context.Input == null )
                        throw new InvalidOperationException( "The driver reported that data has been already processed but there was no input." );

                    // For an unmanaged output, the input is copied straight to the final output.
                    // The submitter is impersonated only when Output and FinalOutput are the same
                    // object, which the object casts compare by reference.
                    if( context.Output.Id == KnownFileBatch.UnmanagedLocation )
                    {
                        Log.Trace( "Copying already processed \"{0}\" to \"{1}\"...", context.Input, context.FinalOutput );

                        // PERF: use CopyDirectoryOptions.Transactional == false for maximum performance, we're just going to commit all the changes.
                        var copyOptions = new CopyDirectoryOptions
                        {
                            CancellationToken = cancellationToken,
                            FlushToDisk = Configuration.FlushToDisk,
                            Overwrite = Job.Flags.HasFlag( JobFlag.OverwriteSpawnedJobs )
                        };

                        // NOTE: not using impersonation for own (decrypted) folder.
                        if( (object)context.Output == (object)context.FinalOutput )
                            copyOptions.UserIdentity = Job.TryGetSubmitterForImpersonation();

                        DirectoryEx.Copy( context.Input.BaseDirectory, context.FinalOutput.BaseDirectory, copyOptions );
                        commit = false;
                    }
                    else
                    {
                        // For a managed output nothing is copied; the flag reaches FinishProcess
                        // through the context and is counted in telemetry.
                        context.AlreadyProcessed = true;
                        commit = false;
                    }
                }
                else if( context.Output != context.FinalOutput )
                {
                    Log.Trace( "Copying \"{0}\" to \"{1}\"...", context.Output, context.FinalOutput );

                    // PERF: use CopyDirectoryOptions.Transactional == false for maximum performance, we're just going to commit all the changes.
                    var copyOptions = new CopyDirectoryOptions
                    {
                        CancellationToken = cancellationToken,
                        FlushToDisk = Configuration.FlushToDisk,
                        Overwrite = Job.Flags.HasFlag( JobFlag.OverwriteSpawnedJobs ),
                        UserIdentity = Job.TryGetSubmitterForImpersonation()
                    };
                    DirectoryEx.Copy( context.Output.BaseDirectory, context.FinalOutput.BaseDirectory, copyOptions );
                    commit = false;
                }
                else
                {
                    if( context.FinalOutput.Id == KnownFileBatch.UnmanagedLocation )
                        commit = false;
                    else
                        commit = true;
                }

                // Commit happens only when the processor wrote directly into a managed final
                // batch.
                if( commit )
                    context.FinalOutput.Commit( cancellationToken );

                FinalizeTelemetry( context );

                Job.FinishProcess( context );
            }

            Log.Info( "Processed {0}.", Job );
        }

        private void InitializeTelemetry( JobTaskProcessContext context )
        {
            if( !Telemetry.IsEnabled )
                return;

            IOperationTelemetryTracker operationTelemetryTracker = Telemetry.Tracker.TrackOperation( "Process" );
            if( context.Input != null )
                operationTelemetryTracker.Metrics["Input"] = 1;
            if( context.Output != null )
                operationTelemetryTracker.Metrics["Output"] = 1;

            RegisterTelemetryTracker( operationTelemetryTracker );
        }

        private void TrackProcessorTelemetry( IDriverOperationContext context )
        {
            if( !Telemetry.IsEnabled )
                return;

            // Joins the category ids of the job's processors that the driver knows, separated by
            // semicolons; for example, categories 3 and 7 give "3;7".
            var availableProcessors = context.GetProcessors().Where( p => Job.ProcessorIds.Contains( p.Id ) );
            TelemetryTracker.Properties["ProcessorCategories"] = availableProcessors.Select( p => p.CategoryId.ToString() ).Aggregate( ( a, b ) => a + ";" + b );
        }

        private void FinalizeTelemetry( JobTaskProcessContext context )
        {
            if( !Telemetry.IsEnabled )
                return;

            if( context.AlreadyProcessed )
                TelemetryTracker.Metrics["AlreadyProcessed"] = 1;
            if( context.NoPrint )
                TelemetryTracker.Metrics["NoPrint"] = 1;
            if( !string.IsNullOrEmpty( context.UploadId ) )
                TelemetryTracker.Metrics["UploadId"] = 1;
        }

        #endregion
    }
}
