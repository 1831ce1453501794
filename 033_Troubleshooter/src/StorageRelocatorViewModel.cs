/*
 * Loads the current storage location and its size in the background, then publishes them to bound
 * properties on the UI thread. RelocateAsync later reads those properties from a worker thread, so
 * Initialize must finish before a relocation can check space or move data. The relocation
 * validates the target, stops the service, and moves or copies the data. It then records the new
 * directory and restarts the service if it was running before. Progress text is posted to the UI
 * thread at each stage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using Nordeno.IO;
using Zendeno;
using Print3dService;
using Print3dViewModel;
using Utilities = Zendeno.Utilities;

namespace Troubleshooter
{
    public sealed class StorageRelocatorViewModel : ViewModelBase
    {
        private readonly IView _view;

        internal StorageRelocatorViewModel(IView view)
        {
            _view = view;
        }

        internal void InitializeAsync()
        {
            // Returns at once. The properties fill in later, once the scheduled work posts them.
            _view.TaskScheduler.Run(Initialize);
        }

        private void Initialize(CancellationToken cancellationToken)
        {
            var storageInfo = ConfigurationService.GetStorageInformation(cancellationToken);
            // For example, "D:\Store\Data" gives the root "D:\", which serves as both the
            // DriveInfo argument and DiskName.
            var diskName = Path.GetPathRoot(storageInfo.Location);

            // The setters raise change notifications, so they are marshalled to the UI thread
            // rather than set here.
            _view.RunAsync(() =>
            {
                Location = storageInfo.Location;
                IsLocationValid = storageInfo.IsLocationValid;
                if (IsLocationValid)
                {
                    NewLocation = storageInfo.Location;
                    DiskName = diskName;
                }
                else
                {
                    // For an invalid location, DiskName, Size and DiskFreeSpace stay null and the
                    // default directory is offered as the target.
                    NewLocation = ConfigurationService.DefaultStorageDirectory;
                }
            });
            if (storageInfo.IsLocationValid)
            {
                var diskFreeSpace = new DriveInfo(diskName).AvailableFreeSpace;
                // Result blocks this background thread until the size is known. A faulted size
                // task throws AggregateException here.
                var size = storageInfo.Size.Result;
                _view.RunAsync(() =>
                {
                    DiskFreeSpace = diskFreeSpace;
                    Size = size;
                });
            }
        }

        string location;

        /// <summary>
        /// The location the data files are currently stored in. May be the default location, or the configured data location
        /// </summary>
        public string Location
        {
            get { return location; }
            private set
            {
                location = value;
                RaisePropertyChanged(nameof(Location));
            }
        }

        bool isLocationValid;

        /// <summary>
        /// The data location validity
        /// </summary>
        public bool IsLocationValid
        {
            get { return isLocationValid; }
            private set
            {
                isLocationValid = value;
                RaisePropertyChanged(nameof(IsLocationValid));
            }
        }

        string newLocation;

        /// <summary>
        /// User input with the location user want data to be moved to
        /// </summary>
        public string NewLocation
        {
            get { return newLocation; }
            set
            {
                newLocation = value;
                RaisePropertyChanged(nameof(NewLocation));
            }
        }

        long? size;

        /// <summary>
        /// Actual data size, calculated, can be null if data location is not valid
        /// </summary>
        public long? Size
        {
            get { return size; }
            private set
            {
                size = value;
                RaisePropertyChanged(nameof(Size));
            }
        }

        string diskName;

        /// <summary>
        /// Current disk letter
        /// </summary>
        public string DiskName
        {
            get { return diskName; }
            private set
            {
                diskName = value;
                RaisePropertyChanged(nameof(DiskName));
            }
        }

        long? diskFreeSpace;

        /// <summary>
        /// free space
        /// </summary>
        public long? DiskFreeSpace
        {
            get { return diskFreeSpace; }
            private set
            {
                diskFreeSpace = value;
                RaisePropertyChanged(nameof(DiskFreeSpace));
            }
        }

        internal Task RelocateAsync()
        {
            // Captures both locations on the calling thread, so later edits to NewLocation do not
            // affect a running relocation. Size and IsLocationValid are still read on the worker
            // thread.
            var oldLocation = Location;
            var newLocation = NewLocation;
            return Task.Run(() =>
            {
                // Rejects relative input. "Data" fails, while "D:\Data" passes.
                if (string.IsNullOrEmpty(newLocation) || !Path.IsPathRooted(newLocation))
                {
                    throw new InvalidOperationException(Resources.StorageRelocatorWindow.FullPathExpected);
                }

                newLocation = AbsolutePath.FromPath(newLocation);
                // The same location, ignoring case, ends the task successfully without stopping
                // the service.
                if (StringComparer.OrdinalIgnoreCase.Equals(oldLocation, newLocation))
                {
                    return;
                }

                // The trailing backslash avoids false matches. With the old location "C:\Data",
                // the target "C:\Data\Sub" is rejected, but "C:\Data2" is allowed.
                if (Directory.Exists(oldLocation) && newLocation.StartsWith(Utilities.PathAddBackslash(oldLocation), StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException(Resources.StorageRelocatorWindow.RelocationToSubdirectoryError);
                }

                // The target has to exist so that its free space can be queried. The free space
                // must be strictly greater than Size, so an exact fit is refused.
                Directory.CreateDirectory(newLocation);

                if (Size.HasValue && Utilities.GetFreeSpace(newLocation) <= checked((ulong)Size.Value))
                {
                    throw new InvalidOperationException(Resources.StorageRelocatorWindow.NotEnoughSpace);
                }

                // The non-recursive delete throws IOException on a non-empty target, which aborts
                // before the service is stopped. It also clears the way for Directory.Move, which
                // needs the destination to be absent.
                if (IsLocationValid && Directory.Exists(newLocation))
                {
                    Directory.Delete(newLocation, false);
                }

                // Only a running service is asked about the new directory, and this happens before
                // the service is stopped.
                if (WindowsServiceManagement.ServiceStatus == WindowsServiceStatus.Running)
                {
                    new Configurator("localhost", 45118).EnsureMayModifyDirectory(newLocation);
                }

                // This runs on a thread-pool thread, so progress text is posted to the UI thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() => ProgressMessage = Resources.StorageRelocatorWindow.StoppingService);
                var serviceStopResult = WindowsServiceManagement.StopService();
                DispatcherHelper.CheckBeginInvokeOnUI(() => ProgressMessage = Resources.StorageRelocatorWindow.RelocatingData);

                // Removes the empty target again after the service has stopped. If the directory
                // has already gone, that is ignored.
                if (IsLocationValid && Directory.Exists(newLocation))
                {
                    try
                    {
                        Directory.Delete(newLocation, false);
                    }
                    catch (DirectoryNotFoundException)
                    {
                    }
                }

                // A copy failure is held rather than thrown, so that the configuration step is
                // skipped but the service restart still happens. It is rethrown at the end with
                // its original stack.
                ExceptionDispatchInfo copyError = null;
                if (IsLocationValid)
                {
                    try
                    {
                        if (Directory.Exists(oldLocation))
                        {
                            // Directory.Move throws IOException when it cannot move the directory,
                            // for example across volumes, which leads to the copy fallback.
                            Directory.Move(oldLocation, newLocation);
                        }
                    }
                    catch (IOException)
                    {
                        try
                        {
                            DirectoryEx.Copy(oldLocation, newLocation, CopyDirectoryOptions.Default);
                        }
                        catch (Exception ex)
                        {
                            copyError = ExceptionDispatchInfo.Capture(ex);
                        }

                        if (copyError == null)
                        {
                            try
                            {
                                // The old data is deleted only after a successful copy. A failed
                                // delete is only traced, so the relocation still counts as a
                                // success and the old files remain.
                                Directory.Delete(oldLocation, true);
                            }
                            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                            {
                                Trace.TraceWarning(ex.ToString());
                            }
                        }
                    }
                }

                if (copyError == null)
                {
                    // This also runs when the old location was invalid and nothing was moved, so
                    // only the configured path changes.
                    ConfigurationService.StorageDirectory = newLocation;
                }

                if (serviceStopResult == WindowsServiceManagement.ServiceStopResult.WasRunning)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => ProgressMessage = Resources.StorageRelocatorWindow.StartingService);
                    // The service is restarted only if it was running before the stop. The start
                    // is not awaited.
                    WindowsServiceManagement.StartServiceAsync();
                }

                // Faults the returned task so the window can report the copy error.
                copyError?.Throw();
            });
        }

        string progressMessage;

        public string ProgressMessage
        {
            get { return progressMessage; }
            set
            {
                progressMessage = value;
                RaisePropertyChanged(nameof(ProgressMessage));
            }
        }

        bool relocating;

        /// <summary>
        /// The window sets this flag and reads it in OnClosing to block closing while a relocation
        /// is in progress.
        /// </summary>
        public bool Relocating
        {
            get { return relocating; }
            set
            {
                relocating = value;
                RaisePropertyChanged(nameof(Relocating));
            }
        }
    }
}
