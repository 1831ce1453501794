/*
 * Keeps the full list of the local service's printers and a filtered collection for the view, with
 * commands that either raise events for the window or act on the selected printer. Refresh runs on
 * a scheduler task: it reads drivers and queues through a Manager and builds the printer view
 * models and help submenus off the UI thread. It then swaps them in on the UI thread, reapplies
 * the filter and restores the selection by queue id. Setting Filter rebuilds the visible
 * collection from the full list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Zendeno;
using Print3dMonitor;
using Print3dViewModel;

namespace Print3dManager
{
    /// <summary>
    /// The printers of the local service, filtered, with the commands of the main window and the drivers' help menus.
    /// </summary>
    public sealed class MainWindowViewModel : ViewModelBase
    {
        private readonly IView _view;
        /// <summary>
        /// Sorted by name; Printers shows the entries that match Filter, while NumberOfPrinters
        /// counts this full list.
        /// </summary>
        private readonly List<LocalPrinterViewModel> _allPrinters = new List<LocalPrinterViewModel>();
        private string _filter;
        private LocalPrinterViewModel _selectedPrinter;
        private IEnumerable<HelpSubMenuViewModel> _helpSubMenus = Enumerable.Empty<HelpSubMenuViewModel>();

        public MainWindowViewModel(IView view)
        {
            _view = view;

            RefreshPrinters = ViewModelHelper.CreateCommand(_view, () => _view.TaskScheduler.Run(Refresh));
            AddPrinter = ViewModelHelper.CreateCommand(_view, () => AddPrinterExecuted(this, EventArgs.Empty), null);
            RemovePrinter = ViewModelHelper.CreateCommand(_view, () => RemovePrinterExecuted(SelectedPrinter), () => SelectedPrinter != null);
            ShowPrinterSettings = ViewModelHelper.CreateCommand(_view, () => ShowPrinterSettingsExecuted(SelectedPrinter), () => SelectedPrinter != null);
            // Has no selection check, unlike the commands around it, so it runs with no printer
            // selected.
            ResolveIssues = ViewModelHelper.CreateCommand(_view, () => ResolveIssuesExecuted(SelectedPrinter), null);
            ShowQueue = ViewModelHelper.CreateCommand(_view, () => MonitorControl.LaunchMonitorAsync(SelectedPrinter.SystemQueue.Id), () => SelectedPrinter != null);
            ConfigurePrinter = ViewModelHelper.CreateCommand(_view,
                () => _view.TaskScheduler.Run(_ => SelectedPrinter.SystemQueue.InvokeConfigureDriverUI(_view.WindowHandle)),
                () => SelectedPrinter != null);
            // These four commands act on the selected printer, so their enabled state is
            // re-evaluated whenever SelectedPrinter changes.
            foreach (var command in new[] { RemovePrinter, ShowPrinterSettings, ShowQueue, ConfigurePrinter })
                command.UpdateOnPropertyChanged(this, "SelectedPrinter");
        }

        public ObservableCollection<LocalPrinterViewModel> Printers { get; } = new ObservableCollection<LocalPrinterViewModel>();

        public int NumberOfPrinters => _allPrinters.Count;

        public LocalPrinterViewModel SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                _selectedPrinter = value;
                RaisePropertyChanged("SelectedPrinter");
            }
        }

        public string Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                RaisePropertyChanged("Filter");
                ApplyFilter();
            }
        }

        public IEnumerable<HelpSubMenuViewModel> HelpSubMenus
        {
            get { return _helpSubMenus; }
            private set
            {
                _helpSubMenus = value;
                RaisePropertyChanged("HelpSubMenus");
            }
        }

        public RelayCommand RefreshPrinters { get; }

        public event EventHandler AddPrinterExecuted;
        public RelayCommand AddPrinter { get; }

        public event Action<LocalPrinterViewModel> RemovePrinterExecuted;
        public RelayCommand RemovePrinter { get; }

        public event Action<LocalPrinterViewModel> ShowPrinterSettingsExecuted;
        public RelayCommand ShowPrinterSettings { get; }

        /// <summary>
        /// Raised with the selected printer, or <c>null</c> to resolve the issues of all printers.
        /// </summary>
        public event Action<LocalPrinterViewModel> ResolveIssuesExecuted;
        public RelayCommand ResolveIssues { get; }

        public RelayCommand ShowQueue { get; }

        public RelayCommand ConfigurePrinter { get; }

        private void Refresh(System.Threading.CancellationToken cancel)
        {
            var manager = new Manager(_view.ServerHost, _view.ServerPort);
            try
            {
                // The driver list feeds only the help submenus; each printer takes its driver from
                // its own queue.
                var drivers = manager.GetDrivers().ToList();
                var printers = new List<LocalPrinterViewModel>();
                foreach (var queue in manager.GetQueues())
                {
                    // Checked per queue, so a cancelled refresh stops before anything is
                    // published; the finally block still disconnects.
                    cancel.ThrowIfCancellationRequested();
                    queue.Refresh();
                    var driver = queue.Driver;
                    driver?.Refresh();
                    printers.Add(new LocalPrinterViewModel(queue, driver));
                }
                // Drivers whose submenu has no items are left out, so the help menu lists only
                // drivers with at least one link.
                var helpSubMenus = drivers.Select(HelpSubMenuCreator.CreateHelpSubMenuForDriver).Where(m => m.Items.Any()).ToArray();

                _view.RunAsync(() =>
                {
                    // The selection is kept by queue id because every view model is replaced.
                    var selectedId = SelectedPrinter?.SystemQueue.Id;
                    _allPrinters.Clear();
                    _allPrinters.AddRange(printers.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase));
                    ApplyFilter();
                    // Searches the filtered Printers, so ApplyFilter must run first; a printer
                    // that is gone or filtered out leaves the selection null.
                    SelectedPrinter = Printers.FirstOrDefault(p => p.SystemQueue.Id == selectedId);
                    HelpSubMenus = helpSubMenus;
                    // NumberOfPrinters is computed, so its change is raised by hand after the list
                    // is replaced.
                    RaisePropertyChanged("NumberOfPrinters");
                });
            }
            finally
            {
                // Disconnects whether the reading succeeded, failed or was cancelled.
                manager.Disconnect();
            }
        }

        private void ApplyFilter()
        {
            // Keeps the name order of the full list; Matches lets every printer through for a
            // blank filter.
            ViewModelHelper.ResetObservableCollection(Printers, _allPrinters.Where(p => p.Matches(Filter)));
        }
    }
}
