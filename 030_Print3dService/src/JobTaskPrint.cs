/*
 * Runs a print job on the device driver and watches device status to learn when printing has
 * really started and ended. ExecuteCore runs inside the queue's driver operation. It opens the
 * job's print context and telemetry, then has the nested monitor block until the device is ready,
 * calls the driver's Print, and has the monitor block again until the device reports an end
 * status. Only after that does it finish the job. The monitor is fed by device state events, moves
 * through a small stage machine, and wakes the waiting task through a single auto-reset event.
 * CanStart applies the same readiness rule to a driver state snapshot.
 */
namespace Print3dService
{
    using System;
    using System.Threading;
    using DriverWrapperContracts;
    using Nordeno.TelemetryServices.Tracking;
    using Nordeno.Threading;
    using Zendeno;
    using Zendeno.Telemetry;
    using Print3dService.Resources;

    /// <summary>
    /// Print job task.
    /// </summary>
    internal sealed class JobTaskPrint : JobTaskBase
    {
        #region PrintMonitor

        /// <summary>
        /// Turns device statuses reported by a DeviceMonitor into print stages. StartPrint blocks
        /// until the device has accepted the print, and FinishPrint blocks until printing ends.
        /// Both throw if the device shows a status that does not fit the current stage. Dispose
        /// removes the event handler and releases the wait handle.
        /// </summary>
        private sealed class PrintMonitor : IDisposable
        {
            #region Stage

            /// <summary>
            /// The stages only move forward: WaitingForReadiness, then WaitingForPrinting, then
            /// Printing, then Printed. Unexpected can be entered from any of the first three, and
            /// after it, as after Printed, no status changes the stage again.
            /// </summary>
            private enum Stage
            {
                WaitingForReadiness,
                WaitingForPrinting,
                Printing,
                Printed,
                Unexpected
            }

            #endregion

            #region Fields

            private readonly DeviceMonitor _monitor;
            private readonly Job _job;

            /// <summary>
            /// _lastDeviceState is written only when the stage changes, so it holds the state that
            /// caused the latest transition, which WaitNextStage and FinishPrint read. _stage
            /// starts as WaitingForReadiness, the enum's default value.
            /// </summary>
            private DeviceState _lastDeviceState;
            private Stage _stage;

            /// <summary>
            /// Set at most once per DeviceStateChanged call. Because it resets itself, one Set
            /// releases exactly one WaitNextStage call, and a Set made before the wait begins stays
            /// pending until a wait consumes it.
            /// </summary>
            private AutoResetEvent _nextStageEvent = new AutoResetEvent( false );
            private readonly BlockableTaskExecutor _deviceStateChangedExecutor = new BlockableTaskExecutor();
            #endregion

            public PrintMonitor( DeviceMonitor monitor, Job job )
            {
                _monitor = monitor;
                _job = job;
            }

            /// <summary>
            /// Unsubscribes first so no further events reach the stage machine, then releases the
            /// executor and the event. Nulling the event lets a second Dispose skip it.
            /// </summary>
            public void Dispose()
            {
                _monitor.DeviceStateChanged -= DeviceStateChangedPreamble;
                _deviceStateChangedExecutor.Dispose();

                if( _nextStageEvent != null )
                {
                    _nextStageEvent.Dispose();
                    _nextStageEvent = null;
                }
            }

            private Configuration Configuration
            {
                get { return ((IObjectContext)_job.Queue).Configuration; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether printer should start printing as soon as it switches to free state.
            /// </summary>
            public bool PrintOnFree { get; set; }
            
            /// <summary>
            /// Blocks until either the stage event or cancellation fires. A cancelled token wins
            /// even if the event was also set, because the check after the wait throws
            /// OperationCanceledException. If the stage reached is Unexpected, it throws with the
            /// status of the state that caused it.
            /// </summary>
            private void WaitNextStage( CancellationToken cancellationToken )
            {
                // NOTE: use WaitHandle.WaitAny instead of TaskHelper.Wait because we're waiting for a event here, not a task.
                WaitHandle.WaitAny( new[] {_nextStageEvent, cancellationToken.WaitHandle} );
                cancellationToken.ThrowIfCancellationRequested();

                if( _stage == Stage.Unexpected )
                {
                    throw new InvalidOperationException(
                        Configuration.FormatUIString( Common.UnexpectedDeviceStatusDuringPrinting, _lastDeviceState.DeviceStateDto.Status ) );
                }
            }

            /// <summary>
            /// Feeds in the current state first, so a device that is already Idle or Starting moves
            /// the stage to WaitingForPrinting and sets the event before any event handler runs;
            /// the wait below then returns at once. A state without a DTO is skipped, and the task
            /// waits for the first event instead.
            /// </summary>
            public void StartPrint( CancellationToken cancel )
            {
                // Suppose that monitor has the most recent device state. If so, track it.
                DeviceState deviceState = _monitor.CurrentDeviceState;
                if( deviceState.DeviceStateDto != null )
                    DeviceStateChanged( deviceState );

                _monitor.DeviceStateChanged += DeviceStateChangedPreamble;
                WaitNextStage( cancel );
            }

            /// <summary>
            /// Consumes the second signal. After StartPrint the only stage changes that signal are
            /// to Printed or to Unexpected. For Printed, the end status decides the outcome:
            /// Completed returns normally, Aborted becomes OperationCanceledException and Stopped
            /// becomes InvalidOperationException. Each carries the device description as its
            /// message when there is one.
            /// </summary>
            public void FinishPrint( CancellationToken cancellationToken )
            {
                WaitNextStage( cancellationToken );
                _monitor.DeviceStateChanged -= DeviceStateChanged;

                if( _lastDeviceState.DeviceStateDto.Status == DeviceStatus.Aborted )
                {
                    if( !string.IsNullOrEmpty( _lastDeviceState.DeviceStateDto.Description ) )
                        throw new OperationCanceledException( _lastDeviceState.DeviceStateDto.Description );
                    throw new OperationCanceledException();
                }

                if( _lastDeviceState.DeviceStateDto.Status == DeviceStatus.Stopped )
                {
                    if( !string.IsNullOrEmpty( _lastDeviceState.DeviceStateDto.Description ) )
                        throw new InvalidOperationException( _lastDeviceState.DeviceStateDto.Description );
                    throw new InvalidOperationException();
                }
            }
            
            private void DeviceStateChangedPreamble( DeviceState deviceState )
            {
                _deviceStateChangedExecutor.TryExecute( () => DeviceStateChanged( deviceState ) );
            }

            /// <summary>
            /// Checks the same device state against the current stage again and again until the
            /// stage stops changing, so one status can pass through several stages. Example: in
            /// WaitingForPrinting, Completed first moves the stage to Printing, the next pass moves
            /// it from Printing to Printed and asks for a wake-up, and a pass in Printed changes
            /// nothing, which ends the loop. The state is then added to the job's device state
            /// record when the device reports this job as loaded.
            /// </summary>
            private void DeviceStateChanged( DeviceState deviceState )
            {
                bool notifyTaskToProceed = false;
                while( true )
                {
                    // stage holds the candidate next stage. A case overwrites it only when there
                    // is a transition, and comparing it with _stage below decides whether to loop
                    // again.
                    Stage stage = _stage;

                    switch( _stage )
                    {
                        // Before printing: Idle (with PrintOnFree) and Starting mean the device
                        // has taken the job, Preparing and Executing keep waiting, and every other
                        // known status is Unexpected. The shared Preparing case asks for a wake-up
                        // whenever the stage changed.
                        case Stage.WaitingForReadiness:
                            switch( deviceState.DeviceStateDto.Status )
                            {
                                case DeviceStatus.Connected:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Preparing;
                                case DeviceStatus.Offline:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Preparing;
                                case DeviceStatus.Idle:
                                    if( PrintOnFree )
                                        goto case DeviceStatus.Starting; // Going to start printing.
                                    else
                                        goto case DeviceStatus.Preparing; // Stay in the state.
                                case DeviceStatus.Starting:
                                    stage = Stage.WaitingForPrinting;
                                    goto case DeviceStatus.Preparing;
                                case DeviceStatus.Printing:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Preparing;
                                case DeviceStatus.Aborting:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Preparing;
                                case DeviceStatus.Aborted:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Preparing;
                                case DeviceStatus.Stopped:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Preparing;
                                case DeviceStatus.Completed:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Preparing;
                                case DeviceStatus.Preparing:
                                case DeviceStatus.Executing:
                                    notifyTaskToProceed = stage != _stage;
                                    break;
                                default:
                                    throw new NotImplementedException( "Unexpected device status." );
                            }
                            break;

                        // After the job was accepted, Printing and all end statuses mean printing
                        // has begun, so they move to Printing, where the next pass handles the end
                        // statuses. Idle is accepted only with PrintOnFree, matching the readiness
                        // case that let Idle through.
                        case Stage.WaitingForPrinting:
                            switch( deviceState.DeviceStateDto.Status )
                            {
                                case DeviceStatus.Starting:
                                    // Stay in the state.
                                    break;
                                case DeviceStatus.Executing:
                                    // Stay in the state.
                                    break;
                                case DeviceStatus.Preparing:
                                    // Stay in the state.
                                    break;
                                case DeviceStatus.Connected:
                                    stage = Stage.Unexpected;
                                    break;
                                case DeviceStatus.Offline:
                                    stage = Stage.Unexpected;
                                    break;
                                case DeviceStatus.Idle:
                                    if( !PrintOnFree )
                                        stage = Stage.Unexpected;
                                    break;
                                case DeviceStatus.Printing:
                                    stage = Stage.Printing;
                                    break;
                                case DeviceStatus.Aborting:
                                    stage = Stage.Printing;
                                    break;
                                case DeviceStatus.Aborted:
                                    stage = Stage.Printing;
                                    break;
                                case DeviceStatus.Stopped:
                                    stage = Stage.Printing;
                                    break;
                                case DeviceStatus.Completed:
                                    stage = Stage.Printing;
                                    break;
                                default:
                                    throw new NotImplementedException( "Unexpected device status." );
                            }
                            // Only the Unexpected outcome wakes the task here; reaching Printing
                            // is silent because the task's next wait is in FinishPrint, for the
                            // end of printing.
                            if( stage == Stage.Unexpected )
                                notifyTaskToProceed = true;
                            break;

                        // Aborted, Stopped and Completed end the print; Printing, Aborting,
                        // Preparing and Executing keep it going; the other statuses are
                        // Unexpected.
                        case Stage.Printing:
                            switch( deviceState.DeviceStateDto.Status )
                            {
                                case DeviceStatus.Connected:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Printing;
                                case DeviceStatus.Offline:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Printing;
                                case DeviceStatus.Idle:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Printing;
                                case DeviceStatus.Starting:
                                    stage = Stage.Unexpected;
                                    goto case DeviceStatus.Printing;
                                case DeviceStatus.Aborted:
                                    stage = Stage.Printed;
                                    goto case DeviceStatus.Printing;
                                case DeviceStatus.Stopped:
                                    stage = Stage.Printed;
                                    goto case DeviceStatus.Printing;
                                case DeviceStatus.Completed:
                                    stage = Stage.Printed;
                                    goto case DeviceStatus.Printing;
                                case DeviceStatus.Printing:
                                case DeviceStatus.Aborting:
                                case DeviceStatus.Preparing:
                                case DeviceStatus.Executing:
                                    notifyTaskToProceed = stage != _stage;
                                    break;
                                default:
                                    throw new NotImplementedException( "Unexpected device status." );
                            }
                            break;

                        case Stage.Printed:
                            // We're not tracking anything in the state.
                            break;

                        case Stage.Unexpected:
                            // We're not tracking anything in the state.
                            break;

                        default:
                            throw new NotImplementedException( "Unexpected print stage." );
                    }

                    // If the stage did not change, this state is fully handled. Otherwise the new
                    // stage takes effect and the same state is checked again under it.
                    if( stage == _stage )
                        break;

                    // Once we have reached next stage, switch to it.
                    _lastDeviceState = deviceState;
                    _stage = stage;

                    continue;
                }

                // If task requested notification.
                if( notifyTaskToProceed )
                    _nextStageEvent.Set();

                // Store device state for the job.
                if( deviceState.DeviceStateDto.LoadedJobId == _job.Id )
                    _job.Queue.PrintDetails.GetDeviceStateRecorder( _job ).AddDeviceState( deviceState );
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Creates new instance of <see cref="JobTaskPrint"/>.
        /// </summary>
        /// <param name="job">The job which tasks belongs to.</param>
        public JobTaskPrint( Job job )
            : base( job )
        {
        }

        #endregion

        #region JobTaskBase

        /// <summary>
        /// Runs as one driver operation that is allowed only when the operation context reports
        /// CanPrint. It uses that operation's own token for the device waits and the driver call.
        /// Telemetry is finalized and Job.FinishPrint is called only when printing returns
        /// normally; an exception from the monitor or the driver skips both and goes to
        /// JobTaskBase.Execute.
        /// </summary>
        protected override void ExecuteCore( CancellationToken cancellationToken )
        {
            Job.Queue.ExecuteDriverOperation( operationContext =>
            {
                Log.Info( "Printing {0}...", Job );

                JobTaskPrintContext context = Job.StartPrint();
                InitializeTelemetry( context );

                using( var printMonitor = new PrintMonitor( operationContext.DeviceMonitor, Job ) )
                {
                    // With PrintOnFree, an Idle device counts as ready, so Print is issued without
                    // waiting for the device to report Starting by itself.
                    printMonitor.PrintOnFree = true;

                    // With upload support the driver resumes from the context's upload id;
                    // otherwise it resumes from the input batch's directory.
                    string resumeAttachmentDirectory = operationContext.CanUpload ? context.UploadId : context.Input.BaseDirectory;
                    string printInformationAttachmentDirectory = null;
                    string printInformationDataDirectory = null;
                    Action<PrintDetailsState> onPrintDetailsState = null;
                    // Print details are gathered only when the driver supports them. In that case
                    // two writable file batches supply directories, and state changes go to the
                    // queue's print details handler; otherwise all three arguments are passed as
                    // null.
                    if( operationContext.CanGetPrintDetails )
                    {
                        printInformationAttachmentDirectory = FileServer.GetFileBatch( Job, KnownFileBatch.IncompletePrintAttachments, FileBatchAccess.Write ).BaseDirectory;
                        printInformationDataDirectory = FileServer.GetFileBatch( Job, KnownFileBatch.PrintInformation, FileBatchAccess.Write ).BaseDirectory;
                        onPrintDetailsState = state => Job.Queue.PrintDetails.HandleStateChanged( Job, state );
                    }

                    Log.Info( "Waiting till the device is ready to print..." );
                    // Must come before Print. It subscribes to device events and blocks until the
                    // device is ready, so the statuses caused by the print are tracked.
                    printMonitor.StartPrint( operationContext.CancellationToken );
                    // Progress reports replace the Printing task's report. The last argument is a
                    // callback that tells whether the job currently has the Resuming flag.
                    operationContext.DriverContext.Print(
                        report => Job.UpdateTask( JobTaskType.Printing, t => t.Report = report ),
                        operationContext.CancellationToken,
                        resumeAttachmentDirectory,
                        printInformationAttachmentDirectory,
                        printInformationDataDirectory,
                        onPrintDetailsState,
                        () => Job.Status.HasFlag( JobStatus.Resuming ) );
                    
                    // Print returning does not mean the device has finished. This waits for an end
                    // status and turns Aborted or Stopped into an exception.
                    printMonitor.FinishPrint( operationContext.CancellationToken );
                }

                FinalizeTelemetry( context );
                Job.FinishPrint( context );

                Log.Info( "Printed {0}.", Job );
            }
            , operationContext => operationContext.CanPrint, cancellationToken );
        }

        #endregion

        #region Utility

        /// <summary>
        /// Determines whether the print task can be constructed with given driver manager state.
        /// </summary>
        /// <param name="driverManagerState">The driver manager state.</param>
        public static bool CanStart( DriverManagerStateSnapshot driverManagerState )
        {
            // Device should be free or already starting to print.
            if( !driverManagerState.Capabilities.HasValue || !driverManagerState.Capabilities.Value.CanPrint )
                return false;

            // Mirrors the monitor's readiness rule. The result is true only when capabilities are
            // known and include CanPrint, a device state with a DTO is present, and its status is
            // Idle or Starting. If any part is missing, the result is false.
            if( !driverManagerState.DeviceState.HasValue )
                return false;

            DeviceState deviceState = driverManagerState.DeviceState.Value;
            if( deviceState.DeviceStateDto == null )
                return false;

            if( deviceState.DeviceStateDto.Status == DeviceStatus.Idle )
                return true;

            if( deviceState.DeviceStateDto.Status == DeviceStatus.Starting )
                return true;

            return false;
        }

        /// <summary>
        /// Initializes telemetry logic for printing.
        /// </summary>
        /// <param name="context">The print context.</param>
        private void InitializeTelemetry( JobTaskPrintContext context )
        {
            if( !Telemetry.IsEnabled )
                return;

            // The tracker is registered on the base class, which disposes it when Execute ends.
            // The metrics only record whether an input batch and an upload id were present.
            IOperationTelemetryTracker operationTelemetryTracker = Telemetry.Tracker.TrackOperation( "Print" );
            if( context.Input != null )
                operationTelemetryTracker.Metrics["Input"] = 1;
            if( !string.IsNullOrEmpty( context.UploadId ) )
                operationTelemetryTracker.Metrics["UploadId"] = 1;

            RegisterTelemetryTracker( operationTelemetryTracker );
        }

        /// <summary>
        /// Records the print outcome in telemetry.
        /// </summary>
        /// <param name="context">The print context.</param>
        private void FinalizeTelemetry( JobTaskPrintContext context )
        {
            if( !Telemetry.IsEnabled )
                return;

            // Relies on InitializeTelemetry having registered a tracker whenever telemetry is
            // enabled. The abort and failure reasons are counted as flags, not recorded as values.
            if( context.AbortionReason != null )
                TelemetryTracker.Metrics["Aborted"] = 1;
            if( context.FailureReason != null )
                TelemetryTracker.Metrics["Failed"] = 1;
        }

        #endregion
    }
}
