/*
 * Measures and removes three kinds of reclaimable data under a storage directory: log files older
 * than 30 days, the queues' remote job data directories, and a junk directory. InitializeAsync
 * runs the three Process methods in measure-only mode on a background task and adds one selectable
 * Item per category on the UI thread, and selection changes recompute TotalSize and re-evaluate
 * the Clean command. Clean asks the view through ConfirmCleanup, then, on a background task, stops
 * the Windows service, runs the Process methods in clean mode for the selected items, restarts the
 * service, and reports the freed bytes through CleanupCompleted. All background tasks share a
 * single cancellation source, which Dispose passes to TaskHelper.CancelThenDispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Nordeno;
using Nordeno.CodeMaintenance;
using Nordeno.Threading;
using Zendeno;
using Print3dService;
using Print3dViewModel;
using Print3dManager.Resources;
using Utilities = Zendeno.Utilities;

namespace Print3dManager
{
    public sealed class StorageCleanerViewModel: ViewModelBase, IDisposable
    {
        private readonly string _storageDirectory;
        /// <summary>
        /// Filled only through AddItem on the UI thread, one item per measured category.
        /// </summary>
        private readonly ObservableCollection<Item> _items = new ObservableCollection<Item>();
        private long _totalSize;
        private RelayCommand _clean;
        /// <summary>
        /// A single source serves every background task, so cancelling it stops both the analysis
        /// and a running cleanup.
        /// </summary>
        private CancellationTokenSource _backgroundTaskCancel = new CancellationTokenSource();
        /// <summary>
        /// Holds only the most recently started task; starting another replaces the reference.
        /// </summary>
        private Task _backgroundTask;
        private bool _busy;
        private string _busyReason;

        internal StorageCleanerViewModel(string storageDirectory)
        {
            _storageDirectory = storageDirectory;
            // Each added item updates the total and the command's availability at once, before any
            // selection changes.
            _items.CollectionChanged += (d, e) =>
                                        {
                                            UpdateTotalSize();
                                            _clean.RaiseCanExecuteChanged();
                                        };
        }

        public void Dispose()
        {
            TaskHelper.CancelThenDispose(ref _backgroundTaskCancel, ref _backgroundTask);
        }

        internal void InitializeAsync()
        {
            // Measures the categories in turn on one task and posts each result to the UI as soon
            // as it is known, so the items appear one by one. A cancellation between steps stops
            // the remaining measurements. The items start unselected, so TotalSize stays 0 until
            // the user selects one.
            RunBackgroundTask(cancel =>
                              {
                                  var oldLogsSize = ProcessOldLogs(ProcessOptions.None, cancel);

                                  DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                                        {
                                                                            AddItem(new Item
                                                                                    {
                                                                                        Type = ItemType.OldLogs,
                                                                                        Title = Resources.StorageCleanerView.OldLogsTitle,
                                                                                        Description = Resources.StorageCleanerView.OldLogsDescription,
                                                                                        Size = oldLogsSize
                                                                                    });
                                                                        });

                                  var remoteJobDataSize = ProcessRemoteJobData(ProcessOptions.None, cancel);

                                  DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                                        {
                                                                            AddItem(new Item
                                                                                    {
                                                                                        Type = ItemType.RemoteJobData,
                                                                                        Title = Resources.StorageCleanerView.RemoteJobDataTitle,
                                                                                        Description = Resources.StorageCleanerView.RemoteJobDataDescription,
                                                                                        Size = remoteJobDataSize
                                                                                    });
                                                                        });

                                  var junkSize = ProcessJunk(ProcessOptions.None, cancel);

                                  DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                                        {
                                                                            AddItem(new Item
                                                                                    {
                                                                                        Type = ItemType.Junk,
                                                                                        Title = Resources.StorageCleanerView.JunkTitle,
                                                                                        Description = Resources.StorageCleanerView.JunkDescription,
                                                                                        Size = junkSize
                                                                                    });
                                                                        });
                              }, Resources.StorageCleanerView.AnalyzingStatus);
        }

        public event Action<Exception> ErrorOccurred;

        /// <summary>
        /// IsBusy and BusyReason are set on the calling thread before the task starts, and the
        /// continuation clears IsBusy on the UI thread whatever the outcome. BusyReason is not
        /// reset.
        /// </summary>
        private void RunBackgroundTask(Action<CancellationToken> action, string reason)
        {
            IsBusy = true;
            BusyReason = reason;

            var cancel = _backgroundTaskCancel.Token;
            _backgroundTask = Task.Run(() => action(cancel), cancel);
            // A task cancelled before it starts ends Canceled with a null Exception, and one that
            // fails only with OperationCanceledException is also filtered out, so only real
            // failures reach ErrorOccurred.
            _backgroundTask.ContinueWith(task =>
                                         {
                                             DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                                                   {
                                                                                       IsBusy = false;

                                                                                       if (task.Exception != null && !task.Exception.SolelyOperationCanceledException())
                                                                                           ErrorOccurred(task.Exception);
                                                                                   });
                                         });
        }

        public bool IsBusy
        {
            get { return _busy; }
            private set
            {
                _busy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public string BusyReason
        {
            get { return _busyReason; }
            private set
            {
                _busyReason = value;
                RaisePropertyChanged("BusyReason");
            }
        }

        /// <summary>
        /// Yields the server log directory first, then one log directory per queue; the storage
        /// object is created only when enumeration begins.
        /// </summary>
        private IEnumerable<string> EnumerateLogDirectories()
        {
            var storage = new StorageFileSystem(_storageDirectory, false);
            yield return storage.GetServerLogDirectory();
            foreach (var i in storage.GetQueues())
                yield return storage.GetQueueLogDirectory(i);
        }

        /// <summary>
        /// None only measures; Clean also deletes, and sizes are then counted only for what was
        /// actually removed.
        /// </summary>
        [Flags]
        private enum ProcessOptions { None = 0, Clean = 1 }

        private long ProcessOldLogs(ProcessOptions options, CancellationToken cancel)
        {
            // The current time is read once, so every file in one pass is judged against the same
            // moment.
            var now = DateTime.Now;
            var oldestAllowed = TimeSpan.FromDays(30);

            var bytesFreed = 0L;
            var filesFreed = 0L;
            foreach (var dir in EnumerateLogDirectories().Select(d => new DirectoryInfo(d)))
            {
                // Cancellation is checked per directory and per file, so a long scan can stop
                // partway.
                cancel.ThrowIfCancellationRequested();

                if (!dir.Exists)
                    continue;

                foreach (var file in dir.EnumerateFiles("*.log"))
                {
                    cancel.ThrowIfCancellationRequested();
                    // Skips files stamped at or after now and files at most 30 days old; a file
                    // exactly 30 days old is kept, and one 30 days and one second old is counted.
                    if (file.LastWriteTime >= now || now - file.LastWriteTime <= oldestAllowed)
                        continue;

                    if (options.HasFlag(ProcessOptions.Clean))
                    {
                        try
                        {
                            // A file that can't be deleted is logged, skipped, and not counted
                            // toward the freed total.
                            file.Delete();
                        }
                        catch (IOException x)
                        {
                            Trace.TraceWarning(x.ToString());
                            continue;
                        }
                        catch (UnauthorizedAccessException x)
                        {
                            Trace.TraceWarning(x.ToString());
                            continue;
                        }
                    }

                    // In measure mode every old file counts; in clean mode only files whose delete
                    // succeeded reach this point.
                    bytesFreed += file.Length;
                    ++filesFreed;
                }
            }

            // Limit to a minimum of 1 on the chance that one just needs to fix access or the like.
            if (filesFreed > 0 && bytesFreed == 0)
                bytesFreed = 1;

            // For example, three empty old log files report 1 byte rather than 0, so the category
            // still shows something to clean.
            return bytesFreed;
        }

        /// <summary>
        /// Each directory's size is measured before any delete. If the delete throws, whatever
        /// remains is subtracted: a 500-byte directory that loses 300 bytes before failing adds 300
        /// bytes, while the directory itself is not counted.
        /// </summary>
        private long ProcessRemoteJobData(ProcessOptions options, CancellationToken cancel)
        {
            var bytesFreed = 0L;
            var directoriesFreed = 0L;

            foreach (var queueDirectory in StorageFileSystem.GetQueueDirectories(_storageDirectory))
            {
                foreach (var directory in StorageFileSystem.GetRemoteJobDataDirectories(queueDirectory))
                {
                    // The token goes to the size calculation, which is where this method can
                    // respond to cancellation.
                    bytesFreed += Utilities.CalculateDirectorySize(directory, cancel);
                    ++directoriesFreed;

                    if (options.HasFlag(ProcessOptions.Clean))
                    {
                        try
                        {
                            Directory.Delete(directory, true);
                        }
                        catch (IOException)
                        {
                            bytesFreed -= Utilities.CalculateDirectorySize(directory, cancel);
                            --directoriesFreed;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            bytesFreed -= Utilities.CalculateDirectorySize(directory, cancel);
                            --directoriesFreed;
                        }
                    }
                }
            }

            // Limit to a minimum of 1 on the chance that one just needs to fix access or the like.
            if (directoriesFreed > 0 && bytesFreed == 0)
                bytesFreed = 1;

            return bytesFreed;
        }

        /// <summary>
        /// Returns the junk directory's size, or 0 if it doesn't exist. In clean mode it returns
        /// the measured size minus whatever survives the delete.
        /// </summary>
        private long ProcessJunk(ProcessOptions options, CancellationToken cancel)
        {
            var bytesFreed = 0L;

            var junkDirectory = StorageFileSystem.GetJunkDirectory(_storageDirectory);
            if (Directory.Exists(junkDirectory))
            {
                bytesFreed = Utilities.CalculateDirectorySize(junkDirectory, cancel);

                if (options.HasFlag(ProcessOptions.Clean))
                {
                    // Delete, possibly partially.
                    try
                    {
                        // A recursive delete can remove some files before throwing, so the
                        // leftover size is measured again afterwards.
                        Directory.Delete(junkDirectory, true);
                    }
                    catch (IOException x)
                    {
                        Trace.TraceWarning(x.ToString());
                    }
                    catch (UnauthorizedAccessException x)
                    {
                        Trace.TraceWarning(x.ToString());
                    }

                    // Calculate what we could not delete.
                    if (Directory.Exists(junkDirectory))
                    {
                        // For example, 1000 bytes measured and 1000 still present give 0, which is
                        // raised to 1 so the category still shows something to act on.
                        bytesFreed -= Utilities.CalculateDirectorySize(junkDirectory, cancel);

                        // Limit to a minimum of 1 on the chance that one just needs to fix access or the like.
                        if (bytesFreed <= 0)
                            bytesFreed = 1;
                    }
                }
            }
            return bytesFreed;
        }

        /// <summary>
        /// Must be called on the UI thread. It also subscribes to the item's IsSelected changes so
        /// each toggle updates the total and the command's availability.
        /// </summary>
        private void AddItem(Item item)
        {
            ViewModelHelper.EnsureUIThread();
            _items.Add(item);
            ViewModelHelper.ExecuteOnPropertyChanged(UpdateTotalSize, item, "IsSelected");
            ViewModelHelper.UpdateOnPropertyChanged(_clean, item, "IsSelected");
        }

        public IEnumerable<Item> Items
        {
            get { return _items; }
        }

        public long TotalSize
        {
            get { return _totalSize; }
            private set
            {
                _totalSize = value;
                RaisePropertyChanged("TotalSize");
            }
        }

        private void UpdateTotalSize()
        {
            // Sums the sizes of the selected items only; selecting logs of 200 bytes and junk of
            // 50 bytes gives 250.
            TotalSize = _items.Where(i => i.IsSelected).Select(i => i.Size).Sum();
        }

        /// <summary>
        /// InitializeAsync never creates None items; an item with None reaching Clean hits the
        /// default branch and throws LogicErrorException.
        /// </summary>
        internal enum ItemType { None, OldLogs, Junk, RemoteJobData }

        public sealed class Item: ViewModelBase
        {
            /// <summary>
            /// Internal, so it is not part of the bound surface; Clean uses it to pick which
            /// Process method to run.
            /// </summary>
            internal ItemType Type { get; set; }
            private bool _isSelected;

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }

            public string Title { get; set; }
            public string Description { get; set; }
            public long Size { get; set; }
        }

        /// <summary>
        /// Created on first access, which also subscribes the command to IsBusy changes. It can run
        /// only when nothing is busy and at least one item is selected.
        /// </summary>
        public ICommand Clean
        {
            get
            {
                if (_clean == null)
                {
                    _clean = new RelayCommand(() =>
                                              {
                                                  // ConfirmCleanup is invoked on the thread that
                                                  // executes the command and must be set before then;
                                                  // a false result leaves everything untouched.
                                                  if (!ConfirmCleanup()) // allow the view, not the command, to decide if it wants the user to review
                                                      return;

                                                  RunBackgroundTask(cancel =>
                                                                    {
                                                                        // This code runs on a background thread, so status
                                                                        // text is posted to the UI thread rather than set
                                                                        // directly.
                                                                        DispatcherHelper.CheckBeginInvokeOnUI(() => BusyReason = Resources.StorageCleanerView.StoppingServiceStatus);
                                                                        // The service is stopped before any deletion, and
                                                                        // the finally block below starts it again even when
                                                                        // a step throws or cancellation fires.
                                                                        WindowsServiceManagement.StopService();
                                                                        DispatcherHelper.CheckBeginInvokeOnUI(() => BusyReason = Resources.StorageCleanerView.CleaningStatus);

                                                                        var bytesFreed = 0L;
                                                                        try
                                                                        {
                                                                        foreach (var item in Items.Where(i => i.IsSelected))
                                                                        {
                                                                            switch (item.Type)
                                                                            {
                                                                                case ItemType.OldLogs:
                                                                                    // Each category is rescanned in clean mode rather
                                                                                    // than reusing the item's measured Size, so the
                                                                                    // reported total can differ from TotalSize.
                                                                                    bytesFreed += ProcessOldLogs(ProcessOptions.Clean, cancel);
                                                                                    break;
                                                                                case ItemType.Junk:
                                                                                    bytesFreed += ProcessJunk(ProcessOptions.Clean, cancel);
                                                                                    break;
                                                                                case ItemType.RemoteJobData:
                                                                                    bytesFreed += ProcessRemoteJobData(ProcessOptions.Clean, cancel);
                                                                                    break;
                                                                                default:
                                                                                    throw new LogicErrorException("Invalid item type.");
                                                                            }
                                                                        }

                                                                        }
                                                                        finally
                                                                        {
                                                                            DispatcherHelper.CheckBeginInvokeOnUI(() => BusyReason = Resources.StorageCleanerView.StartingServiceStatus);
                                                                            // The value returned by StartServiceAsync is not
                                                                            // awaited here.
                                                                            WindowsServiceManagement.StartServiceAsync();
                                                                        }
                                                                        // Reached only when every selected category finished
                                                                        // without an exception; a failure skips it and goes
                                                                        // to the continuation's error path instead.
                                                                        DispatcherHelper.CheckBeginInvokeOnUI(() => CleanupCompleted(bytesFreed));
                                                                    }, string.Empty);
                                              }, () => !IsBusy && Items.Any(i => i.IsSelected));
                    ViewModelHelper.UpdateOnPropertyChanged(_clean, this, "IsBusy");
                }
                return _clean;
            }
        }

        /// <summary>
        /// Set by the view before the command runs; ConfirmCleanup gates the cleanup and
        /// CleanupCompleted receives the freed byte count on the UI thread.
        /// </summary>
        public Func<bool> ConfirmCleanup;
        public Action<long> CleanupCompleted;
    }
}
