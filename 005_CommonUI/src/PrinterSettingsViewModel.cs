/*
 * Backs a printer-properties window for one queue. It loads the queue's name, description,
 * location, network location and driver setup from the server, tracks edits and applies them
 * through an elevated task. InitializeAsync must be called first: it subscribes to the view's task
 * scheduler to keep IsBusy and BusyReason current, connects Apply and the driver-derived
 * properties to change notifications, and starts the first Refresh. Refresh runs on the scheduler,
 * sends the loaded values back through _view.RunAsync and clears the modified flag. Export and
 * import move a base64 machine-information payload through the queue's local or remote driver
 * request.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Nordeno;
using Nordeno.TelemetryServices.Tracking;
using Print3dService;
using Print3dViewModel;
using static Print3dViewModel.Utilities;
using static Print3dViewModel.ViewModelHelper;

namespace CommonUI
{
    /// <summary>
    /// Provides the data to view printer properties.
    /// </summary>
    [DebuggerDisplay("QueueId = {_queueId}")]
    public sealed class PrinterSettingsViewModel : ViewModelBase
    {
        private readonly IView _view;
        private readonly Guid _queueId;
        private RelayCommand _apply;
        /// <summary>
        /// Set by the Name, Description and Location setters, including when Refresh assigns them,
        /// so Refresh clears it afterwards. Together with DriverSetup.Modified it decides whether
        /// Apply can execute.
        /// </summary>
        private bool _modified;
        private ImageSource _logo;
        private string _name, _description, _location, _networkLocation;

        /// <summary>
        /// Only stores state; nothing is loaded from the server until InitializeAsync runs.
        /// </summary>
        public PrinterSettingsViewModel(IView view, Guid queueId)
        {
            _view = view;
            _queueId = queueId;
            DriverSetup = new DriverSetupViewModel(view);
        }

        internal Guid QueueId => _queueId;

        /// <summary>
        ///   Gets a value indicating whether this instance is busy executing an asynchronous operation.
        /// </summary>
        /// <value><see langword="true" /> if this instance is busy; otherwise, <see langword="false" />.</value>
        public bool IsBusy { get; private set; }

        /// <summary>
        ///   Gets the reason why this instance is busy.
        /// </summary>
        /// <value>The reason why this instance is busy, or <see langword="null" /> if this instance is not busy.</value>
        public string BusyReason { get; private set; }

        public DriverSetupViewModel DriverSetup { get; }

        public void InitializeAsync()
        {
            // A Running status sets IsBusy and picks a reason from the task's user data, checked
            // in this order: the apply payload, the driver setup's configure marker, a plain
            // string shown as it is, and otherwise the default text for getting printer
            // information. Any other status clears IsBusy and leaves BusyReason unchanged.
            _view.TaskScheduler.TaskStatusChanged += (sender, e) =>
                                                     {
                                                         IsBusy = e.TaskStatus == ViewTaskStatus.Running;
                                                         if (IsBusy)
                                                         {
                                                             if (e.UserData is ApplyElevatedData)
                                                             {
                                                                 BusyReason = Resources.PrinterSettingsWindow.ApplyingPrinterChanges;
                                                             }
                                                             else if (e.UserData == DriverSetupViewModel.ConfigureDriverData)
                                                             {
                                                                 BusyReason = Resources.PrinterSettingsWindow.ConfiguringPrinter;
                                                             }
                                                             else if (e.UserData is string text)
                                                             {
                                                                 BusyReason = text;
                                                             }
                                                             else
                                                             {
                                                                 BusyReason = Resources.PrinterSettingsWindow.GettingPrinterInformation;
                                                             }
                                                         }
                                                         else if (e.UserData is ApplyElevatedData && 
                                                                  e.TaskStatus == ViewTaskStatus.RanToCompletion)
                                                         {
                                                             // Reload printer properties after the changes were applied.
                                                             _view.RunAsync(RefreshAsync);
                                                         }
                                                         // Runs for every status change, including one that
                                                         // leaves IsBusy the same.
                                                         RaisePropertiesChanged(this, PropertyChangedHandler);
                                                     };

            // Apply's CanExecute reads _modified, DriverSetup.Modified and IsBusy, so it is
            // re-evaluated when an editable field or the driver or monitor selection changes.
            // NetworkLocation is left out because the UI cannot edit it.
            Apply.UpdateOnPropertyChanged(this, nameof(Name));
            Apply.UpdateOnPropertyChanged(this, nameof(Description));
            Apply.UpdateOnPropertyChanged(this, nameof(Location));

            Apply.UpdateOnPropertyChanged(DriverSetup, nameof(DriverSetup.Driver));
            Apply.UpdateOnPropertyChanged(DriverSetup, nameof(DriverSetup.Monitor));

            // These three properties and the logo are derived from DriverSetup.Driver, so a driver
            // change raises their notifications and reloads the logo.
            UpdateOnPropertyChanged(this, nameof(DriverProvider), DriverSetup, nameof(DriverSetup.Driver));
            UpdateOnPropertyChanged(this, nameof(Model), DriverSetup, nameof(DriverSetup.Driver));
            UpdateOnPropertyChanged(this, nameof(Manufacturer), DriverSetup, nameof(DriverSetup.Driver));
            ExecuteOnPropertyChanged(ReloadLogo, DriverSetup, nameof(DriverSetup.Driver));

            // Refresh is queued without user data, so while it runs the busy handler falls through
            // to the default text for getting printer information.
            RefreshAsync();
        }

        /// <summary>
        /// Also called by the status handler to reload the properties after an apply task
        /// completes.
        /// </summary>
        private void RefreshAsync()
        {
            _view.TaskScheduler.Run(Refresh);
        }

        /// <summary>
        /// DriverSetup uses this factory to build its entries as this file's DriverViewModel. The
        /// as-casts in DriverProvider, Model, Manufacturer and ReloadLogo rely on that and yield
        /// null for any other entry.
        /// </summary>
        private static DriverSetupViewModel.DriverViewModel CreateDriverViewModel(DriverSetupViewModel.DriverFactoryContext context)
        {
            return new DriverViewModel
                   {
                       Provider = context.Driver.Provider, 
                       PrinterModel = context.Printer.Name,
                       PrinterManufacturer = context.Printer.Manufacturer,
                       IconPath = context.Printer.IconFile,
                   };
        }

        /// <summary>
        /// Runs on the scheduler. It refreshes the queue, hides monitor choices for remote queues
        /// and sets up the driver setup while the connection is still open, and only then
        /// disconnects. The text fields are assigned afterwards on the view. Because their setters
        /// set _modified, the flag is reset to false at the end and Apply's CanExecute is raised
        /// again, so a freshly loaded form counts as unmodified.
        /// </summary>
        private void Refresh(CancellationToken cancel)
        {
            var manager = new Zendeno.Manager(_view.ServerHost, _view.ServerPort);
            var queue = new Zendeno.Queue(manager, _queueId);

            queue.Refresh();
            DriverSetup.ShowMonitors = !queue.IsRemoteQueue();
            DriverSetup.InitializeForExistingQueue(manager, queue, CreateDriverViewModel);
            manager.Disconnect();

            _view.RunAsync(
                          () =>
                          {
                              Name = queue.Name;
                              Description = queue.Comment;
                              Location = queue.Location;
                              NetworkLocation = Utilities.GetNetworkLocation(queue, true);

                              _modified = false;
                              Apply.RaiseCanExecuteChanged();
                          });
        }

        /// <summary>
        /// Asks the remote or local driver for its machine information, which comes back as a
        /// base64 string. The decoded bytes are written to filePath, replacing any existing file.
        /// An invalid base64 reply throws FormatException before the file is written.
        /// </summary>
        public void ExportPrinterConfiguration(string filePath, bool exportRemoteConfiguration)
        {
            IOperationTelemetryTracker operationTelemetry = null;

            if (_view.Telemetry.IsEnabled)
            {
                operationTelemetry = _view.Telemetry.Tracker.TrackOperation("ExportPrinterConfiguration");
                operationTelemetry.Metrics["Remote"] = exportRemoteConfiguration ? 1 : 0;
            }

            // A using statement accepts a null reference, so this block works the same when
            // telemetry is disabled and no tracker exists.
            using (operationTelemetry)
            {
                try
                {
                    var manager = new Zendeno.Manager(_view.ServerHost, _view.ServerPort);
                    try
                    {
                        var queue = new Zendeno.Queue(manager, QueueId) ;

                        string base64Contents;
                        if (exportRemoteConfiguration)
                        {
                            base64Contents = queue.ProcessRemoteDriverRequest("get_machine_information");
                        }
                        else
                        {
                            base64Contents = queue.ProcessLocalDriverRequest("get_machine_information");
                        }
                        File.WriteAllBytes(filePath, Convert.FromBase64String(base64Contents));
                    }
                    finally
                    {
                        // The connection is released here even when the request, the decoding or
                        // the file write fails.
                        manager.Disconnect();
                    }
                }
                #pragma warning disable CA1031
                catch (Exception ex) when (_view.Telemetry.IsEnabled)
                {
                    _view.Telemetry.Tracker.TrackException(ex);
                    operationTelemetry.Success = false;
                    throw;
                }
                #pragma warning restore CA1031
            }
        }

        /// <summary>
        /// The reverse of the export: the file's bytes are base64-encoded and appended after a
        /// comma to the set command. For example, a 3-byte file holding 0x01 0x02 0x03 becomes
        /// "set_machine_information,AQID". The driver's reply is not used.
        /// </summary>
        public void ImportPrinterConfiguration(string filePath, bool importRemoteConfiguration)
        {
            IOperationTelemetryTracker operationTelemetry = null;

            if (_view.Telemetry.IsEnabled)
            {
                operationTelemetry = _view.Telemetry.Tracker.TrackOperation("ImportPrinterConfiguration");
                operationTelemetry.Metrics["Remote"] = importRemoteConfiguration ? 1 : 0;
            }

            using (operationTelemetry)
            {
                try
                {
                    var manager = new Zendeno.Manager(_view.ServerHost, _view.ServerPort);
                    try
                    {
                        var queue = new Zendeno.Queue(manager, QueueId);

                        var request = "set_machine_information," + 
                            Convert.ToBase64String(File.ReadAllBytes(filePath));

                        if (importRemoteConfiguration)
                        {
                            queue.ProcessRemoteDriverRequest(request);
                        }
                        else
                        {
                            queue.ProcessLocalDriverRequest(request);
                        }
                    }
                    finally
                    {
                        manager.Disconnect();
                    }
                }
                #pragma warning disable CA1031
                catch (Exception ex) when (_view.Telemetry.IsEnabled)
                {
                    _view.Telemetry.Tracker.TrackException(ex);
                    operationTelemetry.Success = false;
                    throw;
                }
                #pragma warning restore CA1031
            }
        }

        /// <summary>
        /// Implements the user data class of <see cref="Apply"/>.
        /// </summary>
        [Serializable]
        private struct ApplyElevatedData
        {
            /// <summary>
            /// The host and port are copied into the payload because ApplyElevated is static and
            /// works only from this data, without access to the view.
            /// </summary>
            public string ServerHost { get; set; }

            public int ServerPort { get; set; }

            public Guid QueueId { get; set; }

            /// <summary>
            /// Holds the value at the moment Apply ran; the elevated step writes all three text
            /// fields every time, even if only one of them was edited.
            /// </summary>
            public string NewName { get; set; }

            public string NewDescription { get; set; }

            public string NewLocation { get; set; }

            /// <summary>
            /// The new driver setup, or <see langword="null"/> if no change is needed.
            /// </summary>
            public DriverSetupUpdate? NewDriverSetup { get; set; }
        }

        /// <summary>
        /// Contains information about a driver and the printer it implements.
        /// </summary>
        [DebuggerDisplay("Name = {Name}")]
        public sealed class DriverViewModel : DriverSetupViewModel.DriverViewModel, IDriverViewModel
        {
            /// <summary>
            /// Gets or sets the provider name, i.e. the software vendor who sells this driver.
            /// </summary>
            /// <value>The provider name, i.e. the software vendor who sells this driver.</value>
            public string Provider { get; set; }

            /// <summary>
            /// Gets or sets the name of the printer supported by this driver.
            /// </summary>
            /// <value>The name of the printer supported by this driver.</value>
            public string PrinterModel { get; set; }

            /// <summary>
            /// Gets or sets the name of printer manufacturer.
            /// </summary>
            /// <value>The name of printer manufacturer.</value>
            public string PrinterManufacturer { get; set; }

            /// <summary>
            /// Gets or sets the path to the logo of this driver.
            /// </summary>
            /// <value>The local path to the driver's logo, or <see langword="null"/> if there is no logo.</value>
            public string IconPath { get; set; }
        }
        
        /// <summary>
        /// Created on first access and then reused. It can execute when the form fields or the
        /// driver setup have changes and no scheduler task is running.
        /// </summary>
        public RelayCommand Apply
        {
            get
            {
                if (_apply == null)
                {
                    _apply = _view.CreateCommand(() => ApplyAsync(),
                                           () => (_modified || DriverSetup.Modified) && !IsBusy);
                }

                return _apply;
            }
        }

        private void ReloadLogo()
        {
            // Passes null when there is no current driver or it is not this file's
            // DriverViewModel; whatever TryLoadDriverImage returns is stored as the new logo.
            Logo = TryLoadDriverImage((DriverSetup.Driver as DriverViewModel)?.IconPath);
        }

        /// <summary>
        /// Gets the logo used for the current driver, or <see langword="null"/> if no logo is available.
        /// </summary>
        public ImageSource Logo
        {
            get => _logo;
            private set
            {
                _logo = value;
                RaisePropertyChanged(nameof(Logo));
            }
        }

        /// <summary>
        /// Every assignment marks the form as modified, even one that repeats the current value,
        /// and the subscription in InitializeAsync then re-evaluates Apply.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                _modified = true;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                _modified = true;
                RaisePropertyChanged(nameof(Description));
            }
        }

        public string Location
        {
            get => _location;
            set
            {
                _location = value;
                _modified = true;
                RaisePropertyChanged(nameof(Location));
            }
        }

        /// <summary>
        /// Set only by Refresh and never marks the form as modified, so on its own it never enables
        /// Apply.
        /// </summary>
        public string NetworkLocation
        {
            get => _networkLocation;
            private set
            {
                _networkLocation = value;
                RaisePropertyChanged(nameof(NetworkLocation));
            }
        }

        /// <summary>
        /// Gets the name of the current printer driver provider, i.e. the software vendor who sells this driver.
        /// </summary>
        /// <value>The provider name, i.e. the software vendor who sells this driver, or <see langword="null"/> if this printer does not implement a printer driver.</value>
        public string DriverProvider => (DriverSetup.Driver as DriverViewModel)?.Provider;

        /// <summary>
        /// Null when there is no driver or the entry was not built by CreateDriverViewModel.
        /// </summary>
        public string Model => (DriverSetup.Driver as DriverViewModel)?.PrinterModel;

        /// <summary>
        /// Gets the name of printer manufacturer.
        /// </summary>
        /// <value>The printer manufacturer, or <see langword="null"/> if this printer does not implement a printer driver.</value>
        public string Manufacturer => (DriverSetup.Driver as DriverViewModel)?.PrinterManufacturer;

        /// <summary>
        /// Takes a snapshot of the current edits. When ConfirmSelection returns null, ApplyElevated
        /// skips the driver update. The same payload is both the argument to the elevated callback
        /// and the task's user data, which is how the status handler recognises an apply and
        /// schedules a refresh after it runs to completion.
        /// </summary>
        private void ApplyAsync()
        {
            var data = new ApplyElevatedData
                       {
                           ServerHost      = _view.ServerHost,
                           ServerPort      = _view.ServerPort,
                           QueueId         = _queueId,
                           NewName         = Name,
                           NewDescription  = Description,
                           NewLocation     = Location,
                           NewDriverSetup  = DriverSetup.ConfirmSelection(_view),
                       };

            _view.TaskScheduler.Run((_1, _2) => ElevationHelper.ExecuteElevated(ApplyElevated, data, null), data, ViewTaskRunOptions.RunElevated);
        }

        /// <summary>
        /// Static and driven only by the payload, so it can run in the elevated context. It
        /// refreshes the queue, sets the three text fields and commits them. Then, if a driver
        /// change was confirmed, a chained Configurator update assigns the added driver IDs,
        /// unassigns the removed ones and commits. It returns null.
        /// </summary>
        private static object ApplyElevated(object userData, IProgress<object> progressHandler)
        {
            ApplyElevatedData data = (ApplyElevatedData)userData;

            var manager = new Zendeno.Manager(data.ServerHost, data.ServerPort);
            var queue = new Zendeno.Queue(manager, data.QueueId);

            queue.Refresh();
            queue.Name      = data.NewName;
            queue.Comment   = data.NewDescription;
            queue.Location  = data.NewLocation;
            queue.Commit();

            if (data.NewDriverSetup != null)
            {
                new Configurator(manager.Host, manager.Port).UpdateDriverSetup()
                    .AssignDriverToQueue(queue.Id, data.NewDriverSetup.Value.AddDriverIds)
                    .UnassignDriverFromQueue(queue.Id, data.NewDriverSetup.Value.RemoveDriverIds)
                    .Commit(true);
            }

            // Disconnects only after both the queue commit and the optional driver update have
            // finished.
            manager.Disconnect();

            return null;
        }
    }
}
