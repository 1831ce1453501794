/*
 * Turns a print job and the current device status into a display model with a summary status,
 * per-task progress and transfer figures, sensor readings and a digest of log messages.
 * JobViewModelFactory.CreateJobViewModel builds a complete JobViewModel from a Job, and the
 * model's constructor fills the status messages at once. A newer model built the same way can be
 * merged into an existing one with Update(JobViewModel), which keeps the bound instance and raises
 * change notifications only where values differ. Update(DeviceStatus) refreshes a job waiting for
 * print when only the device status changed. Sensor values are reached through a string indexer,
 * and bindings address them with paths of the form "[sensorId]".
 */
using Nordeno.Linq;
using Nordeno.Text;
using Zendeno;
using Print3d.Reporting;
using Print3dViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using JobStatus = Print3dViewModel.JobStatus;
using Queue = Zendeno.Queue;
using Utilities = Print3dViewModel.Utilities;

namespace Print3dMonitor
{
    [DebuggerDisplay("Id = {SystemJob.Id}")]
    internal sealed class JobViewModel : JobViewModelBase
    {
        /// <summary>
        /// Rebuilt in full by UpdateStatusMessages on each call; it is set from the constructor
        /// onward.
        /// </summary>
        private IEnumerable<LogEntry> _statusMessages;

        /// <summary>
        /// Sensors is not set here; CreateJobViewModel assigns it right after construction, and the
        /// indexer relies on that.
        /// </summary>
        public JobViewModel(Job job)
        {
            SystemJob = job;
            UpdateStatusMessages(job);
        }

        /// <summary>
        /// Merges a freshly built model into this one so that views bound to this instance see the
        /// new data. Only writable, non-indexed properties of value type or string are compared by
        /// reflection; Tasks, Sensors and status messages are handled by the steps that follow.
        /// </summary>
        public void Update(JobViewModel that)
        {
            // Stored first so that a later Update(DeviceStatus) call works on the newer job.
            SystemJob = that.SystemJob;

            // Update all properties whose value has changed.
            foreach (var p in GetType().GetProperties())
            {
                // Indexers are skipped because GetValue with no index arguments cannot read them;
                // the sensor indexer is notified through "Item[]" at the end.
                if (p.CanWrite && !p.GetIndexParameters().Any())
                {
                    if (p.PropertyType.IsValueType || p.PropertyType == typeof(string))
                    {
                        var value = p.GetValue(this, null);
                        var otherValue = p.GetValue(that, null);
                        // Values are compared boxed. For example, Priority 3 against 3 causes
                        // nothing, while 3 against 5 copies 5 and raises "Priority".
                        if (!object.Equals
                            (
                                value,
                                otherValue
                            )
                           )
                        {
                            p.SetValue(this, otherValue, null);
                            RaisePropertyChanged(p.Name);
                        }
                    }
                }
            }

            // Update all job tasks if their type didn't change.
            if (Tasks.Count() == that.Tasks.Count())
            {
                // Only the counts are compared, and tasks are paired by position, so the task at
                // index i is updated from the other model's task at index i.
                var tasks = Tasks.Cast<JobTaskViewModel>().ToArray();
                var thatTasks = that.Tasks.Cast<JobTaskViewModel>().ToArray();
                for (int i = 0; i < tasks.Length; ++i)
                    tasks[i].Update(thatTasks[i]);
            }
            else
            {
                // When the counts differ, the task models are replaced with the other model's
                // instances.
                Tasks.Clear();
                Tasks.AddRange(that.Tasks);
            }

            UpdateStatusMessages(that.SystemJob);

            Sensors = that.Sensors;
            // "Item[]" is the change name for the indexer, so every "[sensorId]" binding re-reads
            // the new Sensors dictionary.
            RaisePropertyChanged("Item[]");
        }

        /// <summary>
        /// Only jobs waiting for print are refreshed, because there the device being offline or not
        /// decides between Preparing and Ready in GetJobStatus. Both the task models and
        /// SystemJob.Tasks are expected to contain a print task.
        /// </summary>
        public void Update(Zendeno.DeviceStatus deviceStatus)
        {
            if (SystemJob.Status.HasFlag(Zendeno.JobStatus.WaitingForPrint))
            {
                Status = JobViewModelFactory.GetJobStatus(SystemJob, deviceStatus);
                var printTask = (JobTaskViewModel)Tasks.FirstOrDefault(t => t.Type == Print3dViewModel.JobTaskType.Print);
                var systemJob = SystemJob;
                printTask.Status = Utilities.DeterminateTaskStatus(
                    systemJob, 
                    systemJob.Tasks.First( t => t.Type == Zendeno.JobTaskType.Print ), deviceStatus);
            }
        }

        /// <summary>
        /// Maps a severity to its localized label; any value other than the three listed throws
        /// ArgumentException.
        /// </summary>
        private static string ToLogEntrySeverity(JobTaskLogEntryType logEntryType)
        {
            switch (logEntryType)
            {
                case JobTaskLogEntryType.Information:
                    return Resources.JobLogView.LogEntrySeverity_Information;
                case JobTaskLogEntryType.Warning:
                    return Resources.JobLogView.LogEntrySeverity_Warning;
                case JobTaskLogEntryType.Error:
                    return Resources.JobLogView.LogEntrySeverity_Error;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Keeps the raw type in SeverityId for the summary logic and the localized label in
        /// Severity for display; the message is trimmed.
        /// </summary>
        private static LogEntry ToLogEntry(JobTaskLogEntry logEntry)
        {
            return new LogEntry
            {
                Time = logEntry.Time,
                SeverityId = logEntry.Type,
                Severity = ToLogEntrySeverity(logEntry.Type),
                Message = logEntry.Message.Trim()
            };
        }

        /// <summary>
        /// Collects messages in a fixed order: the on-hold error first, then upload log entries
        /// newest first, then preprocess log entries newest first. From that list it picks one
        /// summary message and sets the error and warning flags.
        /// </summary>
        private void UpdateStatusMessages(Job job)
        {
            var messages = new List<LogEntry>();
            if (job.Status.HasFlag(Zendeno.JobStatus.OnHold))
            {
                // The job error has no time of its own, so the entry is stamped with the current
                // local time and gets a new stamp on each rebuild.
                messages.Add(new LogEntry
                {
                    Time = DateTime.Now,
                    SeverityId = JobTaskLogEntryType.Error,
                    Severity = ToLogEntrySeverity(JobTaskLogEntryType.Error),
                    Message = job.ErrorMessage.Trim()
                });
            }

            var uploadTask = job.Tasks.FirstOrDefault(t => t.Type == Zendeno.JobTaskType.UploadFiles);
            if (uploadTask != null)
            {
                var log = uploadTask.PeekLog();
                // A log that is not complete contributes nothing yet.
                if (log.Complete == YesNoPending.Yes)
                {
                    messages.AddRange(log.GetLogEntries().Select(e => ToLogEntry(e)).OrderByDescending(e => e.Time));
                }
            }

            var preprocessTask = job.Tasks.FirstOrDefault(t => t.Type == Zendeno.JobTaskType.Preprocess);
            if (preprocessTask != null)
            {
                var log = preprocessTask.PeekLog();
                if (log.Complete == YesNoPending.Yes)
                {
                    messages.AddRange(log.GetLogEntries().Select(e => ToLogEntry(e)).OrderByDescending(e => e.Time));
                }
            }

            // Summary choice, traced for Info "a", Warning "b", Info "c", Error "d": "a" is taken
            // first, "b" replaces it and sets HasWarnings, "c" is ignored, and "d" wins, setting
            // HasErrors and clearing HasWarnings before the loop stops.
            _statusMessages = messages;
            StatusMessage = null;
            // Counts every entry, informational ones included.
            MultipleStatusMessages = messages.Count > 1;
            HasErrors = false;
            HasWarnings = false;
            foreach (var entry in messages)
            {
                if (entry.SeverityId == JobTaskLogEntryType.Error)
                {
                    StatusMessage = entry.Message;
                    HasErrors = true;
                    HasWarnings = false;
                    break;
                }
                if (entry.SeverityId == JobTaskLogEntryType.Warning)
                {
                    if (!HasWarnings)
                    {
                        StatusMessage = entry.Message;
                        HasWarnings = true;
                    }
                }
                else if (!HasWarnings && string.IsNullOrEmpty(StatusMessage))
                {
                    StatusMessage = entry.Message;
                }
            }

            // These are plain auto-properties, so listeners are told of the new values explicitly
            // here.
            RaisePropertyChanged("StatusMessage");
            RaisePropertyChanged("MultipleStatusMessages");
            RaisePropertyChanged("HasErrors");
            RaisePropertyChanged("HasWarnings");
        }

        public Job SystemJob
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null for a sensor this job did not report; this is the target of "[sensorId]"
        /// bindings.
        /// </summary>
        public string this[string sensorName] 
        {
            get
            {
                string result;
                Sensors.TryGetValue(sensorName, out result);
                return result;
            }
        }

        public IDictionary<string, string> Sensors
        {
            get;
            set;
        }

        /// <summary>
        /// For example, sensor Id "temp" gives "[temp]", which binds to the indexer.
        /// </summary>
        public static string GetBindingPath(SensorDescription sensor)
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}]", sensor.Id);
        }

        /// <summary>
        /// Any name starting with "[" counts as a sensor property.
        /// </summary>
        public static bool IsSensorPropertyName(string propertyName)
        {
            return propertyName.StartsWith("[", StringComparison.Ordinal);
        }

        public static bool TryGetSensorPropertyName(string propertyName, out string sensorName)
        {
            if (IsSensorPropertyName(propertyName))
            {
                // Drops the first and last characters, so "[temp]" gives "temp".
                sensorName = propertyName.Substring(1, propertyName.Length - 2);
                return true;
            }
            else
            {
                sensorName = null;
                return false;
            }
        }

        /// <summary>
        /// Sorts jobs by the text of one sensor value, culture-aware and ignoring case. Jobs
        /// without that sensor yield null, which StringComparer orders before any string.
        /// </summary>
        public static IComparer CreateSensorComparer(string sensorId)
        {
            return new LambdaComparer<JobViewModel>((a, b) =>
            {
                return StringComparer.CurrentCultureIgnoreCase.Compare(a[sensorId], b[sensorId]);
            } );
        }

        public string StatusMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// All gathered entries, in the order built by UpdateStatusMessages.
        /// </summary>
        internal IEnumerable<LogEntry> StatusMessages 
        { 
            get 
            {
                return _statusMessages;
            }
        }
        
        /// <summary>
        /// true, if <see cref="StatusMessages"/> contains more than one item.
        /// </summary>
        public bool MultipleStatusMessages
        {
            get;
            private set;
        }

        public bool HasWarnings
        {
            get;
            private set;
        }

        public bool HasErrors
        {
            get;
            private set;
        }

        /// <summary>
        /// Setters are internal, so only this assembly fills entries.
        /// </summary>
        public struct LogEntry
        {
            public DateTime Time { get; internal set; }
            public JobTaskLogEntryType SeverityId {get; internal set;}
            public string Severity { get; internal set; }
            public string Message { get; internal set; }
        }
    }

    /// <summary>
    /// Builds job and task view models from the job, its tasks and their report values.
    /// </summary>
    internal static class JobViewModelFactory
    {
        /// <summary>
        /// The flags are checked in a fixed order, and the first match decides: Error or Canceled,
        /// then Ignored, OnHold, UserCanStart, Validating, Preprocessing, Processing,
        /// WaitingForPrint, and otherwise Printing. For example, UserCanStart with WaitingForPrint
        /// gives Ready while the device is Offline, and Preparing otherwise.
        /// </summary>
        public static JobStatus GetJobStatus(Job job, DeviceStatus deviceStatus)
        {
            var systemStatus = job.Status;
            if (systemStatus.HasFlag(Zendeno.JobStatus.Error) || systemStatus.HasFlag(Zendeno.JobStatus.Canceled))
            {
                return JobStatus.Error;
            }
            else if (systemStatus.HasFlag(Zendeno.JobStatus.Ignored))
            {
                // For an ignored job the print task's outcome decides: Finished gives Completed,
                // Error gives Failed, and any other status or a missing print task gives
                // Incomplete.
                var printJobTask = job.Tasks.FirstOrDefault(t => t.Type == Zendeno.JobTaskType.Print);
                if (printJobTask != null)
                {
                    if (printJobTask.Status == Zendeno.JobTaskStatus.Finished)
                        return JobStatus.Completed;
                    else if (printJobTask.Status == Zendeno.JobTaskStatus.Error)
                        return JobStatus.Failed;
                }
                return JobStatus.Incomplete;
            }
            else if (systemStatus.HasFlag(Zendeno.JobStatus.OnHold))
            {
                return JobStatus.Invalid;
            }
            else if (systemStatus.HasFlag(Zendeno.JobStatus.UserCanStart))
            {
                if (systemStatus.HasFlag(Zendeno.JobStatus.Validating) ||
                    systemStatus.HasFlag(Zendeno.JobStatus.Preprocessing) ||
                    systemStatus.HasFlag(Zendeno.JobStatus.Processing))
                    return JobStatus.Preparing;
                else if (systemStatus.HasFlag(Zendeno.JobStatus.WaitingForPrint) && deviceStatus != Zendeno.DeviceStatus.Offline)
                    return JobStatus.Preparing;
                else
                    return JobStatus.Ready;
            }
            else if (systemStatus.HasFlag(Zendeno.JobStatus.Validating))
            {
                return JobStatus.Validating;
            }
            else if (systemStatus.HasFlag(Zendeno.JobStatus.Preprocessing))
            {
                return JobStatus.Preprocessing;
            }
            else if (systemStatus.HasFlag(Zendeno.JobStatus.Processing))
            {
                return JobStatus.Processing;
            }
            else if (systemStatus.HasFlag(Zendeno.JobStatus.WaitingForPrint))
            {
                return JobStatus.Queued;
            }
            else
            {
                return JobStatus.Printing;
            }
        }
        
        /// <summary>
        /// Copies task fields, then derives progress, elapsed time, transfer speed and remaining
        /// time from the task's string report values.
        /// </summary>
        private static JobTaskViewModel CreateJobTaskViewModel(Zendeno.Job job, Zendeno.JobTask jobTask, Zendeno.DeviceStatus deviceStatus)
        {
            var viewModel = new JobTaskViewModel(jobTask) 
            {
                Type = Utilities.ToTaskType(jobTask.Type),
                Status = Utilities.DeterminateTaskStatus(job, jobTask, deviceStatus),
                Name = job.Name,
                Location = jobTask.MachineName
            };
            viewModel.SetPropertyNullValue("Title", viewModel.Type.ToString());
            viewModel.SetPropertyNullValue("Description", jobTask.FailureReason);

            // A missing or empty "Progress" report leaves Progress unset.
            var progress = jobTask.GetReportValue("Progress");
            if (!string.IsNullOrEmpty(progress))
            {
                viewModel.Progress = Utilities.UnitDoubleToPercents(progress.ParseAnsiDouble());
            }
            // Error, Paused and Running show the reported progress or 0, Waiting shows none, and
            // Finished shows 100 whatever was reported. Any other status throws
            // LogicErrorException.
            switch (jobTask.Status)
            {
                case Zendeno.JobTaskStatus.Error:
                    viewModel.ActualProgress = viewModel.Progress ?? 0;
                    break;
                case Zendeno.JobTaskStatus.Paused:
                    viewModel.ActualProgress = viewModel.Progress ?? 0;
                    break;
                case Zendeno.JobTaskStatus.Waiting:
                    viewModel.ActualProgress = null;
                    break;
                case Zendeno.JobTaskStatus.Running:
                    viewModel.ActualProgress = viewModel.Progress ?? 0;
                    break;
                case Zendeno.JobTaskStatus.Finished:
                    viewModel.ActualProgress = 100;
                    break;
                default:
                    throw new Nordeno.CodeMaintenance.LogicErrorException("Unexpected job task status: " + jobTask.Status);
            }

            viewModel.StartTime = jobTask.StartTime;
            viewModel.EndTime = jobTask.EndTime;
            // When EndTime is earlier than StartTime, the task is treated as still running and
            // measured up to now. For example, a start of 10:00 and an end of 10:05 gives 5
            // minutes.
            viewModel.TimeElapsed = viewModel.StartTime <= viewModel.EndTime ? viewModel.EndTime - viewModel.StartTime : DateTime.Now - viewModel.StartTime;

            var totalBytes = jobTask.GetReportValue("TotalBytes");
            if (!string.IsNullOrEmpty(totalBytes))
            {
                // Parsed with the invariant culture; text that is not an integer throws.
                viewModel.TotalBytes = long.Parse(totalBytes, CultureInfo.InvariantCulture);
            }
            var totalBytesTransferred = jobTask.GetReportValue("TotalBytesProcessed");
            if (!string.IsNullOrEmpty(totalBytesTransferred))
            {
                viewModel.TotalBytesTransferred = long.Parse(totalBytesTransferred, CultureInfo.InvariantCulture);
            }
            var speed = jobTask.GetReportValue("Speed");
            if (!string.IsNullOrEmpty(speed))
            {
                viewModel.TransferSpeed = double.Parse(speed, CultureInfo.InvariantCulture);
            }
            else if (viewModel.TimeElapsed != TimeSpan.Zero)
            {
                viewModel.TransferSpeed = viewModel.TotalBytesTransferred / viewModel.TimeElapsed.TotalSeconds;
            }

            // For example, 150,000,000 remaining bytes at 500,000 bytes per second gives 300 s.
            // With no speed, TimeRemaining is set only when nothing remains and stays unset
            // otherwise.
            var remainingBytes = viewModel.TotalBytes - viewModel.TotalBytesTransferred;
            if (viewModel.TransferSpeed.GetValueOrDefault() != 0.0)
            {
                viewModel.TimeRemaining = TimeSpan.FromSeconds(remainingBytes / viewModel.TransferSpeed.Value);
            }
            else if (remainingBytes == 0)
            {
                viewModel.TimeRemaining = TimeSpan.Zero;
            }

            return viewModel;
        }
        
        /// <summary>
        /// The constructor fills the status messages first, and Sensors is assigned before anything
        /// can read the indexer. The status uses the same GetJobStatus rules as
        /// Update(DeviceStatus), and each task is built with the same device status.
        /// </summary>
        public static JobViewModel CreateJobViewModel(Queue queue, DeviceStatus deviceStatus, Job job, IDictionary<string, SensorDescription> knownSensors)
        {
            var jobViewModel = new JobViewModel(job);
            jobViewModel.Sensors = ExtractJobSensors(job, knownSensors);

            jobViewModel.Priority = job.Priority;
            jobViewModel.Name = job.Name;
            // With no files FilePath stays unset, one file is used as is, and several are joined
            // with newlines.
            switch (job.Files.Length)
            {
                case 0:
                    break;
                case 1:
                    jobViewModel.FilePath = job.Files[0];
                    break;
                default:
                    jobViewModel.FilePath = job.Files.Aggregate((result, next) => result + Environment.NewLine + next);
                    break;
            }
            jobViewModel.OutputDirectory = job.OutputDirectory;
            jobViewModel.Status = GetJobStatus(job, deviceStatus);

            jobViewModel.Tasks.AddRange(job.Tasks.Select(t => CreateJobTaskViewModel(job, t, deviceStatus)));

            jobViewModel.Submitter = job.Submitter;
            jobViewModel.SubmitLocation = job.SubmitLocation;
            jobViewModel.SubmitTime = job.SubmitTime;

            var preprocessTask = job.Tasks.FirstOrDefault(t => t.Type == Zendeno.JobTaskType.Preprocess);
            if (preprocessTask != null)
            {
                // While preprocessing runs, the duration grows up to now; once the job is
                // preprocessed, it is fixed at end minus start.
                if (job.Status.HasFlag(Zendeno.JobStatus.Preprocessing))
                {
                    jobViewModel.PreprocessStartTime = preprocessTask.StartTime;
                    jobViewModel.PreprocessDuration = DateTime.Now - preprocessTask.StartTime;
                }
                else if (job.Status.HasFlag(Zendeno.JobStatus.Preprocessed))
                {
                    jobViewModel.PreprocessStartTime = preprocessTask.StartTime;
                    jobViewModel.PreprocessEndTime = preprocessTask.EndTime;
                    jobViewModel.PreprocessDuration = preprocessTask.EndTime - preprocessTask.StartTime;
                }
                jobViewModel.UploadLocation = preprocessTask.GetReportValue("UploadLocation");
            }

            var uploadTask = job.Tasks.FirstOrDefault(t => t.Type == Zendeno.JobTaskType.UploadFiles);
            if (uploadTask != null)
            {
                if (job.Status.HasFlag(Zendeno.JobStatus.Processed))
                {
                    jobViewModel.UploadEndTime = uploadTask.EndTime;
                }

                // The upload task's location is used only when the preprocess task gave none,
                // whether it was null or empty.
                if (string.IsNullOrEmpty(jobViewModel.UploadLocation))
                {
                    jobViewModel.UploadLocation = uploadTask.GetReportValue("UploadLocation");
                }
            }

            jobViewModel.IsVisibleRemotely = Utilities.IsVisibleRemotely(queue, job);
            
            return jobViewModel;
        }

        /// <summary>
        /// Parses each task's XML report and keeps only sensors found in knownSensors, keyed by
        /// sensor Id. A later task overwrites an earlier value for the same Id, and tasks with an
        /// empty report are skipped.
        /// </summary>
        private static IDictionary<string, string> ExtractJobSensors(Job job, IDictionary<string, SensorDescription> knownSensors)
        {
            var result = new Dictionary<string, string>();
            foreach (var task in job.Tasks)
            {
                if (!string.IsNullOrEmpty(task.Report))
                {
                    var report = OperationReport.FromXmlContents(task.Report);
                    foreach (var sensor in report.GetSensorValues(knownSensors))
                    {
                        result[sensor.Item1.Id] = sensor.Item2.ToString();
                    }
                }
            }
            return result;
        }
    }
}
