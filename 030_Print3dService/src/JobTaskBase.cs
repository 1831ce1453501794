namespace Print3dService
{
    using System;
    using System.Linq;
    using System.Threading;
    using DriverWrapperContracts;
    using Nordeno.TelemetryServices.Tracking;
    using Nordeno.Threading;
    using Zendeno;
    using Zendeno.Telemetry;

    /// <summary>
    /// Base logic for job tasks which are performed by a dedicated task.
    /// </summary>
    internal abstract class JobTaskBase
    {
        #region Fields

        /// <summary>
        /// The job which tasks belongs to.
        /// </summary>
        private readonly Job _job;

        #endregion

        #region Abstract

        /// <summary>
        /// Performs main task logic.
        /// </summary>
        /// <param name="cancellationToken">Token to ask task to stop.</param>
        protected abstract void ExecuteCore( CancellationToken cancellationToken );
        #endregion

        #region Construction

        /// <summary>
        /// Constructs base task.
        /// </summary>
        /// <param name="job">The job which tasks belongs to.</param>
        protected JobTaskBase( Job job )
        {
            // Stored once; every service property below reads through this job's queue on each
            // access.
            _job = job;
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// The job which tasks belongs to.
        /// </summary>
        public Job Job
        {
            get { return _job; }
        }

        /// <summary>
        /// Gets application logic configuration.
        /// </summary>
        protected Configuration Configuration
        {
            // All context services come from the queue. It must implement IObjectContext,
            // otherwise the cast throws InvalidCastException on every access.
            get { return ((IObjectContext)Job.Queue).Configuration; }
        }

        /// <summary>
        /// Gets logger.
        /// </summary>
        protected LogBase Log
        {
            get { return ((IObjectContext)Job.Queue).Log; }
        }

        /// <summary>
        /// Gets file server object.
        /// </summary>
        protected IFileServer FileServer
        {
            get { return ((IObjectContext)Job.Queue).FileServer; }
        }

        /// <summary>
        /// Gets telemetry service.
        /// </summary>
        protected ITelemetryService Telemetry
        {
            get { return ((IObjectContext)Job.Queue).Telemetry; }
        }

        /// <summary>
        /// Gets or sets a method which needs to be executed without concurrency with other queues even if cancelled.
        /// </summary>
        public Action ExecuteAtEnd { get; set; }

        #endregion

        /// <summary>
        /// Performs asynchronous task execution.
        /// </summary>
        /// <param name="cancellationToken">Token to ask task to stop.</param>
        public void Execute( CancellationToken cancellationToken )
        {
            try
            {
                // ExecuteCore may register a telemetry tracker. If it throws before doing so,
                // TelemetryTracker stays null, which is why the checks below test for null.
                ExecuteCore( cancellationToken );

                // Success!
                if( Telemetry.IsEnabled && TelemetryTracker != null )
                    TelemetryTracker.Success = true;
            }
            catch( Exception e ) when( DriverManager.IsNonFatalException( e ) )
            {
                // Aggregates made only of cancellations or only of connection errors are reduced
                // to their first cause. SetError and RetryOnError then see that cause rather than
                // the aggregate.
                var error = GetRootCause( e, cancellationToken );
                // The error is recorded on the job and not rethrown. Only cancellation propagates,
                // so a failed task still returns normally to its caller.
                SetError( error, cancellationToken );

                // It's an error... go home.
                if( Telemetry.IsEnabled )
                {
                    Telemetry.Tracker.TrackException( error );

                    if( TelemetryTracker != null )
                        TelemetryTracker.Success = false;
                }

                // Cancellation requires special handling.
                if( TaskHelper.IsCancellation( e, cancellationToken ) )
                    throw;
            }
            finally
            {
                // We should always dispose tracker to report the overall action is completed.
                if( TelemetryTracker != null )
                {
                    // Nulled after disposal so the tracker is never disposed twice or carried into
                    // another Execute call.
                    TelemetryTracker.Dispose();
                    TelemetryTracker = null;
                }
            }
        }

        #region Telemetry

        /// <summary>
        /// Registers telemetry tracker for the operation this class covers between <see cref="Execute"/>.
        /// </summary>
        /// <param name="telemetryTracker">Telemetry tracker to use for the operation.</param>
        protected void RegisterTelemetryTracker( IOperationTelemetryTracker telemetryTracker )
        {
            // Must be called from within ExecuteCore so that the finally block in Execute disposes
            // the tracker. The tracker must not be null.
            TelemetryTracker = telemetryTracker;

            if( Job.Queue.IsRemote )
                TelemetryTracker.Metrics["NetworkPrinter"] = 1;
        }

        /// <summary>
        /// Gets registered telemetry tracker for the operation this class covers between <see cref="Execute"/>.
        /// </summary>
        protected IOperationTelemetryTracker TelemetryTracker { get; private set; }

        #endregion

        #region Utility

        /// <summary>
        /// Mixed causes, or causes that are neither cancellation nor connection errors, leave the
        /// AggregateException as it is.
        /// </summary>
        private static Exception GetRootCause( Exception error, CancellationToken cancellationToken )
        {
            if( error is AggregateException )
            {
                var causes = ((AggregateException)error).Flatten().InnerExceptions;

                // If we got cancellation request
                if( causes.All( e => TaskHelper.IsCancellation( e, cancellationToken ) ) )
                    return causes.First();

                // If we got connection error
                if( causes.All( e => Utilities.IsConnectionError( e ) ) )
                    return causes.First();
            }

            return error;
        }

        private void SetError( Exception error, CancellationToken cancellationToken )
        {
            // Cancellation only changes the job status. No last error is recorded and nothing is
            // logged.
            if( TaskHelper.IsCancellation( error, cancellationToken ) )
            {
                if( Job.Status.HasFlag( JobStatus.Aborting ) )
                    Job.ModifyStatus( JobStatus.InProgress, JobStatus.None );
                else
                    Job.ModifyStatus( JobStatus.InProgress, JobStatus.None );
            }
            else
            {
                // The base policy never retries, so errors pause the job unless a subclass opts
                // in. For example, transfers retry on connection errors.
                bool recovery = RetryOnError( error );
                Job.SetLastError( error.GetBaseException().Message, recovery ? Job.ErrorRecoveryPolicy.Retry : Job.ErrorRecoveryPolicy.Pause );

                Log.Error( "{0}: {1}", error.GetBaseException().GetType().Name, error.GetBaseException().Message );
            }
        }

        /// <summary>
        /// Determines whether the operation should be retried if an error occurs.
        /// </summary>
        /// <param name="error">The error which occurred.</param>
        protected virtual bool RetryOnError( Exception error )
        {
            return false;
        }

        #endregion
    }
}
