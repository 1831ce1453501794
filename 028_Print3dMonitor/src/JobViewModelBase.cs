/*
 * Holds a job's fields for the job lists. Priority, Name and Status raise PropertyChanged on every
 * set, even with an unchanged value. The other properties are plain auto-properties whose changes
 * raise nothing. Tasks is created once and has no setter, so bindings to it stay on the same
 * collection while its items change.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using Print3dViewModel;

namespace Print3dMonitor
{
    /// <summary>
    ///   A job as the job lists show it; <see cref="Priority"/> and <see cref="Name"/> are edited in the list.
    /// </summary>
    public abstract class JobViewModelBase : ViewModelBase
    {
        private int _priority;
        private string _name;
        private JobStatus _status;

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; RaisePropertyChanged(nameof(Priority)); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(nameof(Name)); }
        }

        public JobStatus Status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged(nameof(Status)); }
        }

        public string FilePath { get; set; }
        public string OutputDirectory { get; set; }
        public string Submitter { get; set; }
        public string SubmitLocation { get; set; }
        public DateTime SubmitTime { get; set; }
        public DateTime? PreprocessStartTime { get; set; }
        public DateTime? PreprocessEndTime { get; set; }
        public TimeSpan? PreprocessDuration { get; set; }
        public DateTime? UploadEndTime { get; set; }
        public string UploadLocation { get; set; }
        public bool IsVisibleRemotely { get; set; }

        /// <summary>
        /// The collection is get-only; callers change its items, never the instance.
        /// </summary>
        public ObservableCollection<JobTaskViewModelBase> Tasks { get; } = new ObservableCollection<JobTaskViewModelBase>();
    }
}
