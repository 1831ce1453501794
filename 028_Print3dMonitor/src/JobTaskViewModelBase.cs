/*
 * Holds the displayed fields of a job task. Only Status raises PropertyChanged from its own
 * setter; the other setters just store the value. While their field is null, Title and Description
 * fall back to a per-property text set with SetPropertyNullValue.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Print3dViewModel;

namespace Print3dMonitor
{
    /// <summary>
    ///   A task of a job (transfer, process, upload, build) with its progress, as the job log shows it.
    /// </summary>
    public abstract class JobTaskViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Fallback texts are keyed by property name, and only the Title and Description getters
        /// read them.
        /// </summary>
        private readonly Dictionary<string, string> _nullValues = new Dictionary<string, string>();
        private string _title;
        private string _description;
        private JobTaskStatus _status;

        public JobTaskType Type { get; set; }
        /// <summary>
        /// PropertyChanged is raised on every set, even when the value does not change.
        /// </summary>
        public JobTaskStatus Status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged(nameof(Status)); }
        }

        public string Name { get; set; }
        public string Location { get; set; }

        public string Title
        {
            // For example, after SetPropertyNullValue("Title", "Waiting") a null title reads as
            // "Waiting". With no entry it stays null.
            get { return _title ?? GetPropertyNullValue(nameof(Title)); }
            set { _title = value; }
        }

        public string Description
        {
            get { return _description ?? GetPropertyNullValue(nameof(Description)); }
            set { _description = value; }
        }

        public double? Progress { get; set; }
        public double? ActualProgress { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan TimeElapsed { get; set; }
        public TimeSpan? TimeRemaining { get; set; }
        public long TotalBytes { get; set; }
        public long TotalBytesTransferred { get; set; }
        public double? TransferSpeed { get; set; }

        /// <summary>
        ///   Sets the value a string property shows while it is <c>null</c>.
        /// </summary>
        public void SetPropertyNullValue(string propertyName, string value)
        {
            _nullValues[propertyName] = value;
            // Raising the change makes bound views re-read the getter and pick up the new
            // fallback.
            RaisePropertyChanged(propertyName);
        }

        private string GetPropertyNullValue(string propertyName)
        {
            string value;
            // TryGetValue leaves value null when there is no entry for the name.
            _nullValues.TryGetValue(propertyName, out value);
            return value;
        }
    }
}
