/*
 * Holds the job view models for a queue, plus the user's selection and commands that act on it.
 * Add, Remove, Update and Reset change a private list, raise collection-change notifications
 * through the base class and then recount the status counters. The commands do no work themselves:
 * each raises an event (Paused, Resumed, Canceled or Removed) with a snapshot of the selection.
 * Their can-execute checks read the status flags of each selected job's SystemJob. Changing the
 * selection, or changing a property of a selected job, re-queries all six commands and raises
 * SelectionOrJobStateChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Zendeno;
using Print3dViewModel;

namespace Print3dMonitor
{
    internal sealed class JobCollectionViewModel : JobCollectionViewModelBase, IEnumerable<JobViewModel>, IList
    {
        /// <summary>
        /// Add and Update match jobs by SystemJob.Id and never append a second entry for an id
        /// already stored.
        /// </summary>
        private readonly List<JobViewModel> _jobs = new List<JobViewModel>();

        public ObservableCollection<JobViewModel> Selection { get; } = new ObservableCollection<JobViewModel>();

        /// <inheritdoc />
        public JobCollectionViewModel()
        {
            // Selection.ToArray() hands each handler a snapshot that stays fixed if the selection
            // changes while the handler runs.
            PauseSelected = new RelayCommand(() => Paused(Selection.ToArray()), () => CanPause(Selection), keepTargetAlive: false);
            ResumeSelected = new RelayCommand(() => Resumed(Selection.ToArray()), () => CanResume(Selection), keepTargetAlive: false);
            CancelSelected = new RelayCommand(() => Canceled(Selection.ToArray()), () => CanCancel(Selection), keepTargetAlive: false);
            // The three remove commands differ only in the RemoveJobMode passed to Removed, and
            // any non-empty selection enables them.
            RemoveSelected = new RelayCommand(() => Removed(Selection.ToArray(), RemoveJobMode.RemoveJob), () => Selection.Any(), keepTargetAlive: false);
            RemoveSelectedAndMcsData = new RelayCommand(() => Removed(Selection.ToArray(), RemoveJobMode.RemoveJobAndMcsData), () => Selection.Any(), keepTargetAlive: false);
            RemoveSelectedForcibly = new RelayCommand(() => Removed(Selection.ToArray(), RemoveJobMode.RemoveJobForcibly), () => Selection.Any(), keepTargetAlive: false);

            // Subscribes to PropertyChanged on jobs that enter the selection and unsubscribes from
            // jobs that leave it. As a result, only selected jobs trigger re-evaluation. It then
            // re-evaluates once for the selection change itself.
            Selection.CollectionChanged += (sender, e) =>
            {
                if (e.OldItems != null)
                    foreach (JobViewModelBase item in e.OldItems)
                        item.PropertyChanged -= HandleSelectionOrStateOfSelectedJobsChanged;

                if (e.NewItems != null)
                    foreach (JobViewModelBase item in e.NewItems)
                        item.PropertyChanged += HandleSelectionOrStateOfSelectedJobsChanged;

                // Passes null for both arguments, which the handler never reads.
                HandleSelectionOrStateOfSelectedJobsChanged(null, null);
            };
        }

        #region IEnumerable interface

        IEnumerator<JobViewModel> IEnumerable<JobViewModel>.GetEnumerator() => _jobs.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _jobs.GetEnumerator();

        #endregion

        /// <summary>
        /// Linear search that returns null when no job has the id.
        /// </summary>
        private JobViewModel TryGetJobById(Guid id) => _jobs.FirstOrDefault(j => j.SystemJob.Id == id);

        /// <summary>
        /// The index feeds both RemoveAt and the Remove notification, and -1 means absent.
        /// </summary>
        private int TryGetJobIndexById(Guid id)
        {
            for (var i = 0; i != _jobs.Count; ++i)
            {
                if (_jobs[i].SystemJob.Id == id)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Duplicate ids within the input are skipped too, because each added job is visible to the
        /// next lookup. For example, two jobs with the same id add only the first one. Counters are
        /// recomputed once at the end, even if nothing was added.
        /// </summary>
        public void Add(IEnumerable<JobViewModel> jobs)
        {
            foreach (JobViewModel job in jobs)
            {
                if (TryGetJobById(job.SystemJob.Id) == null) // add only if not already there
                {
                    _jobs.Add(job);
                    RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, job));
                }
            }

            UpdateCounters();
        }

        public void Remove(IEnumerable<Guid> jobIds)
        {
            foreach (Guid jobId in jobIds)
            {
                var i = TryGetJobIndexById(jobId);
                if (i >= 0)
                {
                    var job = _jobs[i];
                    _jobs.RemoveAt(i);
                    // The notification carries the index the job held before removal, which
                    // list-bound views need to locate the removed row.
                    RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, job, i));
                }
            }

            UpdateCounters();
        }

        /// <summary>
        /// A known id is merged into the stored instance via JobViewModel.Update, so that instance
        /// stays in the list. An unknown id is appended and announced like Add.
        /// </summary>
        public void Update(IEnumerable<JobViewModel> jobs)
        {
            foreach (JobViewModel job in jobs)
            {
                var i = TryGetJobIndexById(job.SystemJob.Id);
                if (i >= 0)
                {
                    _jobs[i].Update(job);
                }
                else // add the job if not added yet
                {
                    _jobs.Add(job);
                    RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, job));
                }
            }

            UpdateCounters();
        }

        /// <summary>
        /// The Reset notification goes out before the list is refilled. Add then raises one Add
        /// notification per job and drops duplicate ids.
        /// </summary>
        public void Reset(IEnumerable<JobViewModel> jobs)
        {
            _jobs.Clear();
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            Add(jobs);
        }

        #region Commands

        public RelayCommand PauseSelected { get; private set; }
        public event Action<IEnumerable<JobViewModel>> Paused;

        public RelayCommand ResumeSelected { get; private set; }
        public event Action<IEnumerable<JobViewModel>> Resumed;

        public RelayCommand CancelSelected { get; private set; }
        public event Action<IEnumerable<JobViewModel>> Canceled;

        public RelayCommand RemoveSelected { get; private set; }
        public RelayCommand RemoveSelectedAndMcsData { get; private set; }
        public RelayCommand RemoveSelectedForcibly { get; private set; }
        public event Action<IEnumerable<JobViewModel>, RemoveJobMode> Removed;

        #endregion

        public event Action SelectionOrJobStateChanged;

        /// <summary>
        /// Re-queries every command's can-execute state, because a selection or status change can
        /// enable or disable any of them.
        /// </summary>
        private void HandleSelectionOrStateOfSelectedJobsChanged(object sender, PropertyChangedEventArgs e)
        {
            PauseSelected.RaiseCanExecuteChanged();
            ResumeSelected.RaiseCanExecuteChanged();
            CancelSelected.RaiseCanExecuteChanged();
            RemoveSelected.RaiseCanExecuteChanged();
            RemoveSelectedAndMcsData.RaiseCanExecuteChanged();
            RemoveSelectedForcibly.RaiseCanExecuteChanged();
            SelectionOrJobStateChanged?.Invoke();
        }

        #region Bindable counters

        public int NumberOfFinished { get; private set; }
        public int NumberOfRunning { get; private set; }
        public int NumberOfWaiting { get; private set; }
        public int NumberOfFailed { get; private set; }

        /// <summary>
        /// Counts are rebuilt from zero on every call. Stopped counts as finished, and Busy,
        /// Paused, Printing and Preprocessing count as running. A status not listed here counts in
        /// none of the four. For example, jobs that are Finished, Paused and Waiting give 1, 1, 1
        /// and 0.
        /// </summary>
        private void UpdateCounters()
        {
            NumberOfFinished = 0;
            NumberOfRunning = 0;
            NumberOfWaiting = 0;
            NumberOfFailed = 0;

            foreach (var job in _jobs)
            {
                switch (job.Status)
                {
                    case Print3dViewModel.JobStatus.Finished:
                    case Print3dViewModel.JobStatus.FinishedWithWarnings:
                    case Print3dViewModel.JobStatus.Stopped:
                        ++NumberOfFinished;
                        break;

                    case Print3dViewModel.JobStatus.Busy:
                    case Print3dViewModel.JobStatus.Paused:
                    case Print3dViewModel.JobStatus.Printing:
                    case Print3dViewModel.JobStatus.Preprocessing:
                        ++NumberOfRunning;
                        break;

                    case Print3dViewModel.JobStatus.Waiting:
                        ++NumberOfWaiting;
                        break;

                    case Print3dViewModel.JobStatus.Failed:
                        ++NumberOfFailed;
                        break;
                }
            }

            // Notifications are raised explicitly because the counter setters are plain
            // auto-properties.
            RaisePropertyChanged(nameof(NumberOfFinished));
            RaisePropertyChanged(nameof(NumberOfRunning));
            RaisePropertyChanged(nameof(NumberOfWaiting));
            RaisePropertyChanged(nameof(NumberOfFailed));
        }

        #endregion

        /// <summary>
        /// Set from outside this class. It decides whether printing jobs may be paused or canceled.
        /// </summary>
        internal bool CanControlPrint { get; set; }

        /// <summary>
        /// Returns true if at least one job is neither Failed nor Paused and, when Printing,
        /// CanControlPrint is set. For example, a selection holding a Printing job and a Waiting
        /// job with CanControlPrint false skips the first job and returns true for the second. An
        /// empty selection gives false.
        /// </summary>
        private bool CanPause(IEnumerable<JobViewModel> jobs)
        {
            foreach (var job in jobs)
            {
                var status = job.SystemJob.Status;
                if (!status.HasFlag(Zendeno.JobStatus.Failed) && !status.HasFlag(Zendeno.JobStatus.Paused))
                {
                    if (status.HasFlag(Zendeno.JobStatus.Printing))
                    {
                        if (!CanControlPrint)
                            continue;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if any job carries the Paused flag. An empty selection gives false.
        /// </summary>
        private static bool CanResume(IEnumerable<JobViewModel> jobs)
        {
            foreach (var job in jobs)
            {
                if (job.SystemJob.Status.HasFlag(Zendeno.JobStatus.Paused))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true on the first job that has not started printing (Busy, Waiting or Draft), or
        /// on one that is Printing while CanControlPrint is set. Otherwise it returns false,
        /// including for an empty selection.
        /// </summary>
        private bool CanCancel(IEnumerable<JobViewModel> jobs)
        {
            foreach (var job in jobs)
            {
                var status = job.SystemJob.Status;

                if (status.HasFlag(Zendeno.JobStatus.Busy) || status.HasFlag(Zendeno.JobStatus.Waiting) || status.HasFlag(Zendeno.JobStatus.Draft))
                {// this job is not printed yet. We can cancel it without printer interaction
                    return true;
                }

                if (status.HasFlag(Zendeno.JobStatus.Printing) && CanControlPrint)
                {// this job is printed now and we can control printer - we can try to cancel it
                    return true;
                }
            }

            return false;
        }

        #region IList interface

        /// <summary>
        /// These explicit members forward straight to the list. Unlike the public methods, they
        /// raise no notifications, skip the id check and leave the counters unchanged.
        /// </summary>
        int ICollection.Count => _jobs.Count;
        object ICollection.SyncRoot => ((IList) _jobs).SyncRoot;
        bool ICollection.IsSynchronized => ((IList) _jobs).IsSynchronized;
        void ICollection.CopyTo(Array array, int index) => ((IList) _jobs).CopyTo(array, index);
        bool IList.IsReadOnly => ((IList) _jobs).IsReadOnly;
        bool IList.IsFixedSize => ((IList) _jobs).IsFixedSize;
        object IList.this[int index] { get => ((IList) _jobs)[index]; set => ((IList) _jobs)[index] = value; }
        int IList.Add(object value) => ((IList) _jobs).Add(value);
        bool IList.Contains(object value) => ((IList) _jobs).Contains(value);
        void IList.Clear() => _jobs.Clear();
        int IList.IndexOf(object value) => ((IList) _jobs).IndexOf(value);
        void IList.Insert(int index, object value) => ((IList) _jobs).Insert(index, value);
        void IList.Remove(object value) => ((IList) _jobs).Remove(value);
        void IList.RemoveAt(int index) => _jobs.RemoveAt(index);

        #endregion
    }
}
