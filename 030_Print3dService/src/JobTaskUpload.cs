/*
 * Uploads the job's input directory to the driver and records the result on the job. ExecuteCore
 * takes a context from Job.StartUpload and runs the upload through
 * Job.Queue.ExecuteDriverOperation with a predicate that requires CanUpload. Each progress report
 * goes into the job's Upload task, and the returned upload id and NoPrint flag are stored in the
 * context before it reaches Job.FinishUpload. Telemetry is started before the operation and
 * completed after it.
 */
using System.Threading;
using Zendeno;

namespace Print3dService {
    /// <remarks>
    /// Uploads input directory to the driver.
    /// </remarks>
    internal sealed class JobTaskUpload : JobTaskBase {
        public JobTaskUpload (Job job) : base (job) {
        }

        protected override void ExecuteCore (CancellationToken cancellationToken) {
            JobTaskUploadContext context = Job.StartUpload();
            Log.Info ("Uploading {0} files from \"{1}\"...", Job, context.Input);

            InitializeTelemetry (context);

            Job.Queue.ExecuteDriverOperation (operationContext => {
                var response = operationContext.DriverContext.Upload (report => {
                    // Each new report replaces the previous one on the Upload task.
                    Job.UpdateTask (JobTaskType.Upload, task => task.Report = report);
                }, operationContext.CancellationToken, context.Input.BaseDirectory);

                // Stored on the context so Job.FinishUpload and FinalizeTelemetry can use them.
                context.UploadId = response.UploadId;
                context.NoPrint = response.NoPrint;
            }, operationContext => operationContext.CanUpload, cancellationToken);

            FinalizeTelemetry (context);

            Job.FinishUpload (context);
            // A null or empty upload id gives the shorter log line.
            if (!string.IsNullOrEmpty (context.UploadId)) {
                Log.Info ("Uploaded {0} under '{1}' identifier.", Job, context.UploadId);
            } else {
                Log.Info ("Uploaded {0}.", Job);
            }
        }

        #region Telemetry

        private void InitializeTelemetry (JobTaskUploadContext context) {
            if (!Telemetry.IsEnabled) {
                return;
            }
            var telemetryTracker = Telemetry.Tracker.TrackOperation ("Upload");

            if (context.Input != null) {
                telemetryTracker.Metrics ["Input"] = 1;
            }

            RegisterTelemetryTracker (telemetryTracker);
        }

        private void FinalizeTelemetry (JobTaskUploadContext context) {
            if (!Telemetry.IsEnabled) {
                return;
            }

            // NoPrint is recorded as a metric only when the driver set it.
            if (context.NoPrint) {
                TelemetryTracker.Metrics ["NoPrint"] = 1;
            }
        }

        #endregion
    }
}
