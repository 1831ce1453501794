/*
 * Shows a modal printer-list dialog that offers to move the server's print queues onto one chosen
 * driver, then switches the queues the user accepts and records them in the driver setup. The
 * nested list view model connects to the server and lists only queues whose device model the
 * target driver supports and that don't already use it. Show builds the window and a chained view,
 * wires the Accepted handler, ties the window to its owner, tracks a page view when telemetry is
 * enabled, and returns whether the dialog ended with a true result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zendeno.ControlLibrary;
using Print3dManager.Resources;
using Print3dService;
using Print3dViewModel;

namespace Print3dManager
{
    internal static class AssignDriverWizard
    {
        /// <summary>
        /// List model used only by Show; each refresh opens a new server connection and builds the
        /// items from it.
        /// </summary>
        private sealed class PrinterListViewModel : CommonUI.LocalPrinterListViewModel
        {
            private readonly IView _view;
            private readonly Guid _targetDriverId;

            public PrinterListViewModel(IView view, Guid targetDriverId)
            {
                _view = view;
                _targetDriverId = targetDriverId;
            }

            /// <summary>
            /// Runs as a lazy iterator, so the server is queried as the caller enumerates, and
            /// Disconnect runs only after the last queue has been visited.
            /// </summary>
            protected override IEnumerable<CommonUI.PrinterListItemViewModel> RefreshItems()
            {
                var manager = new Zendeno.Manager(_view.ServerHost, _view.ServerPort);
                // First throws InvalidOperationException if the server has no driver with this id.
                var targetDriver = manager.GetDrivers().First(d => d.Id == _targetDriverId);
                targetDriver.Refresh();

                foreach (var queue in manager.GetQueues())
                {
                    queue.Refresh();

                    var device = queue.Device;
                    device.Refresh();

                    // A queue is offered only when the target driver lists a printer model
                    // matching the queue's device model.
                    var printerModel = targetDriver.GetSupportedPrinters().FirstOrDefault(p => p.ModelId == device.ModelId);
                    if (printerModel == null)
                        continue;

                    var queueDriver = queue.Driver;
                    Zendeno.Printer queueDriverPrinter = null;
                    if (queueDriver != null)
                    {
                        // Queues already on the target driver are left out, since there is nothing
                        // to switch.
                        if (queueDriver.Id == targetDriver.Id)
                            continue;

                        queueDriver.Refresh();
                        // Unlike the target lookup, this uses First, so it throws if the queue's
                        // current driver doesn't list the device's model.
                        queueDriverPrinter = queueDriver.GetSupportedPrinters().First(p => p.ModelId == device.ModelId);
                    }

                    var itemViewModel = CreateItemViewModel(queue, device, queueDriver, queueDriverPrinter);
                    // Preselected when the queue has no driver, or when the comparer returns below
                    // zero for the current capabilities against the target's; equal capabilities
                    // give 0 and leave the item unselected.
                    itemViewModel.IsSelected = queueDriver == null || DriverCapabilitiesComparer.Compare(queueDriverPrinter.DriverCapabilities, printerModel.DriverCapabilities) < 0;
                    yield return itemViewModel;
                }

                manager.Disconnect();
            }
        }

        /// <summary>
        /// Resolves the driver's display name for the header text through its own manager
        /// connection; throws if the id is unknown.
        /// </summary>
        private static string GetDriverName(IView view, Guid driverId)
        {
            var driver = new Zendeno.Manager(view.ServerHost, view.ServerPort).GetDrivers().First(d => d.Id == driverId);
            driver.Refresh();
            return driver.Name;
        }

        public static bool Show(IView ownerView, Guid targetDriverId)
        {
            var window = new CommonUI.PrinterListWindow();
            var view = ViewFactory.CreateChainedView(ownerView, window);

            var viewModel = new PrinterListViewModel(view, targetDriverId);
            viewModel.Title = Resources.AssignDriverWizard.Title;
            var driverName = GetDriverName(view, targetDriverId);
            viewModel.HeaderText = string.Format(CultureInfo.CurrentCulture, Resources.AssignDriverWizard.Description, driverName);
            // Receives the items the user accepted and does the switch and setup update inside
            // ViewModelHelper.Execute.
            viewModel.Accepted += printers =>
                                  {
                                      ViewModelHelper.Execute(view, () =>
                                                                    {
                                                                        var assign = new List<Guid>();

                                                                        foreach (var printer in printers)
                                                                        {
                                                                            var switchOptions = new CommonUI.DriverSwitchOptions { View = view };
                                                                            // Only queues whose switch reports true are
                                                                            // collected, so a declined or failed switch is left
                                                                            // out of the setup update.
                                                                            if (CommonUI.DriverSwitchHelper.Switch(printer.QueueId, targetDriverId, switchOptions))
                                                                                assign.Add(printer.QueueId);
                                                                        }

                                                                        // update driver setup
                                                                        if (assign.Any())
                                                                        {
                                                                            // One updater collects every assignment and commits
                                                                            // them together, and only when at least one switch
                                                                            // succeeded.
                                                                            var updater = new Configurator(view.ServerHost, view.ServerPort).UpdateDriverSetup();
                                                                            foreach (var queueId in assign)
                                                                                updater.AssignDriverToQueue(queueId, new[] {targetDriverId});
                                                                            updater.Commit(true);
                                                                        }

                                                                        // The dialog closes with a true result only after
                                                                        // the switches and the commit have run.
                                                                        window.DialogResult = true;
                                                                        window.Close();
                                                                    });
                                  };

            window.DataContext = viewModel;

            // Sets the owner relation to the owner view's window handle before the window is
            // shown.
            InterProcessWindowModality.SetWindowRelation(window, ownerView.WindowHandle, InterProcessWindowModality.WindowRelation.TransientStickyOwner);

            if (view.Telemetry.IsEnabled)
            {
                view.Telemetry.Tracker.TrackPageView("AssignDriverWizard",
                    new Dictionary<string, string>
                    {
                        { "DriverId", targetDriverId.ToString() }
                    });
            }

            // ShowDialog returns a nullable bool, so a null result is treated as false, just like
            // closing without accepting.
            return window.ShowDialog() ?? false;
        }
    }
}
