/*
 * Builds the driver and monitor choice lists for a print queue, either a new one for a given model
 * or an existing one whose attached drivers are marked current, and turns the user's picks into
 * driver ids to add and remove. Both Initialize methods query the server synchronously, build
 * entries through a caller-supplied factory, then publish the lists and the initial Driver on the
 * view through RunAsync. Setting Driver triggers UpdateMonitors, which recomputes which monitors
 * are selectable and picks a Monitor. The queue id stored by InitializeForExistingQueue decides
 * whether ConfirmSelection treats the queue as new, and the configure commands open UI for that
 * same queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Nordeno.BuildProcessor.Client;
using Zendeno;
using Print3dService;
using Print3dViewModel;

namespace CommonUI
{
  /// <summary>
  /// Result of ConfirmSelection: driver ids to attach to and detach from the queue, each array free
  /// of duplicates.
  /// </summary>
  [Serializable]
  public struct DriverSetupUpdate
  {
    public Guid[] AddDriverIds { get; set; }
    public Guid[] RemoveDriverIds { get; set; }
  }

  public sealed class DriverSetupViewModel : ViewModelBase
  {
    private readonly IView _view;

    /// <summary>
    /// Entries offered as the queue's main driver, in priority order, possibly headed by the
    /// None-as-current entry.
    /// </summary>
    public ObservableCollection<DriverViewModel> Drivers { get; } = new ObservableCollection<DriverViewModel>();

    /// <summary>
    /// Entries offered as monitor or filter, possibly headed by a None entry.
    /// </summary>
    public ObservableCollection<DriverViewModel> Monitors { get; } = new ObservableCollection<DriverViewModel>();

    /// <summary>
    /// One entry in either list; a driver that qualifies for both lists gets two separate instances
    /// from the factory, which the Initialize methods then fill in.
    /// </summary>
    [DebuggerDisplay("Name = {Name}")]
    public class DriverViewModel : ViewModelBase, IDriverViewModel
    {
      public Guid Id { get; set; }

      public string Name { get; set; }

      public string Version { get; set; }

      /// <summary>
      /// True for a driver attached to the existing queue, or for the None-as-current entry when
      /// nothing of that kind is attached.
      /// </summary>
      public bool IsCurrent { get; set; }

      public bool IsSelectable { get; set; }

      /// <summary>
      /// Copied from the printer capabilities for the queue's model; any driver entry that cannot
      /// print makes a None monitor available.
      /// </summary>
      internal bool CanPrint { get; set; }

      internal bool CanConfigure { get; set; }

      /// <summary>
      /// Set for monitor entries whose driver does not support the model itself but supports a
      /// printer matching any model.
      /// </summary>
      internal bool IsFilter { get; set; }

      internal bool IsNone { get; set; }

      /// <summary>
      /// Left empty unless ObjectLocator reports a preferred monitor for this driver and model;
      /// UpdateMonitors tries it second.
      /// </summary>
      internal Guid PreferredMonitorId { get; set; }
    }

    private DriverViewModel _driver;
    private DriverViewModel _monitor;

    public DriverSetupViewModel(IView view)
    {
      _view = view;

      // Re-evaluates each command's can-execute state whenever the selection it acts on changes.
      ViewModelHelper.UpdateOnPropertyChanged(ConfigureDriver, this, nameof(Driver));
      ViewModelHelper.UpdateOnPropertyChanged(ConfigureMonitor, this, nameof(Monitor));

      // Reruns monitor selection each time the driver changes, including the initial assignment in
      // the Initialize methods.
      ViewModelHelper.ExecuteOnPropertyChanged(UpdateMonitors, this, nameof(Driver));
    }

    /// <summary>
    /// Virtual entry meaning no monitor; it is selectable and flagged IsNone so UpdateMonitors and
    /// ConfirmSelection handle it apart from real drivers.
    /// </summary>
    private static DriverViewModel CreateNoneDriver()
    {
      var vm = new DriverViewModel
      {
        Id = new Guid("DC2C37CE-F106-4202-9F08-7D2F8B13180C"), // Virtual driver entry
        Name = Resources.PrinterSettingsWindow.NoneDriver,
        IsSelectable = true,
        IsNone = true
      };
      return vm;
    }

    /// <summary>
    /// Same virtual entry under a separate id, marked current to stand for a queue with nothing of
    /// that kind attached.
    /// </summary>
    private static DriverViewModel CreateNoneAsCurrentDriver()
    {
      var vm = CreateNoneDriver();
      vm.Id = new Guid("FFCBF550-D51F-4ED3-86DB-229CCCB0E871"); // Virtual driver entry (if IsCurrent == true)
      vm.IsCurrent = true;
      return vm;
    }

    public bool Modified
    {
      get
      {
        // Stays false until both selections exist; afterwards true as soon as either chosen entry
        // differs from what the queue already has.
        if (_driver == null || _monitor == null) return false;
        return !_driver.IsCurrent || !_monitor.IsCurrent;
      }
    }

    public Guid PreferredDriverId { get; set; }

    public DriverViewModel Driver
    {
      get { return _driver; }
      set
      {
        _driver = value;
        RaisePropertyChanged(nameof(Driver));
        RaisePropertyChanged(nameof(Modified));
      }
    }

    private RelayCommand _configureDriver;

    public RelayCommand ConfigureDriver
    {
      get
      {
        if (_configureDriver == null)
        {
          // Opens the queue's driver configuration UI on the view's task scheduler with its own
          // server connection and the busy indicator tracked; enabled only for a configurable
          // driver, which only InitializeForExistingQueue sets.
          _configureDriver = ViewModelHelper.CreateCommand(this, () =>
          {
            if (_view.Telemetry.IsEnabled)
            {
              _view.Telemetry.Tracker.TrackPageView("ConfigureDriver");
            }

            // NOTE: Need to use another connection from here because of rule IC-06.
            _view.TaskScheduler.Run((d, e) =>
            {
              var mgr = new Manager(_view.ServerHost, _view.ServerPort);
              try
              {
                var queue = new Queue(mgr, _queueId);
                queue.InvokeConfigureDriverUI(_view.WindowHandle);
              }
              finally
              {
                // Disconnects even when opening the UI throws, so each run releases its own
                // connection.
                mgr.Disconnect();
              }
            }, ConfigureDriverData, ViewTaskRunOptions.TrackBusyIndicator);
          }, () => _driver != null && _driver.CanConfigure);
        }
        return _configureDriver;
      }
    }

    /// <summary>
    /// Single object handed to the scheduler with every configure-driver run; being static, it is
    /// shared by all instances.
    /// </summary>
    private static readonly object _configureDriverData = new object();

    public static object ConfigureDriverData
    {
      get { return _configureDriverData; }
    }

    /// <summary>
    /// Read by both Initialize methods, so it must be set before them; when false no monitor
    /// entries are built.
    /// </summary>
    private bool _showMonitors = true;

    public bool ShowMonitors
    {
      get { return _showMonitors; }
      set
      {
        _showMonitors = value;
        RaisePropertyChanged(nameof(ShowMonitors));
      }
    }

    public DriverViewModel Monitor
    {
      get { return _monitor; }
      set
      {
        _monitor = value;
        RaisePropertyChanged(nameof(Monitor));
        RaisePropertyChanged(nameof(Modified));
      }
    }

    private void UpdateMonitors()
    {
      // Nothing to match against before a driver is chosen.
      if (Driver == null) return;

      foreach (var monitor in Monitors)
      {
        bool isSelectable;
        // Filters are always selectable, the None entry only when the selected driver cannot print
        // itself, and any other monitor only when it is the same driver as the selected one.
        if (monitor.IsFilter)
        {
          isSelectable = true;
        }
        else if (monitor.IsNone)
        {
          // A None entry that is the only monitor keeps its current flag.
          if (Monitors.Count() == 1) continue;
          isSelectable = !Driver.CanPrint;
        }
        else
        {
          isSelectable = monitor.Id == Driver.Id;
        }
        // Notifies only when the flag actually flips, since the IsSelectable setter raises nothing
        // itself.
        if (monitor.IsSelectable != isSelectable)
        {
          monitor.IsSelectable = isSelectable;
          monitor.RaisePropertyChanged(nameof(DriverViewModel.IsSelectable));
        }
      }

      // Picks in order: a current monitor while the driver is also current, the driver's preferred
      // monitor, the same driver as monitor, else the None entry. Example: choosing a non-current
      // driver with no preferred monitor and no monitor twin selects None.
      Monitor = Monitors.FirstOrDefault(m => m.IsCurrent && Driver.IsCurrent) ??
                Monitors.FirstOrDefault(m => m.Id == Driver.PreferredMonitorId) ??
                Monitors.FirstOrDefault(m => m.Id == Driver.Id) ??
                Monitors.First(m => m.IsNone);
    }

    private RelayCommand _configureMonitor;

    public RelayCommand ConfigureMonitor
    {
      get
      {
        if (_configureMonitor == null)
        {
          // Runs on the calling thread with its own connection; a filter is configured through a
          // user driver client loaded in the queue's scope, any other monitor through the queue's
          // configuration UI.
          _configureMonitor = ViewModelHelper.CreateCommand(this, () =>
          {
            if (_view.Telemetry.IsEnabled)
            {
              _view.Telemetry.Tracker.TrackPageView("ConfigureMonitor");
            }

            var manager = new Manager(_view.ServerHost, _view.ServerPort);
            try
            {
              // First throws if the server no longer lists the monitor's driver id; the finally
              // block still disconnects.
              var driver = manager.GetDrivers().First(d => d.Id == _monitor.Id);
              driver.Refresh();

              var queue = new Queue(manager, _queueId);
              if (_monitor.IsFilter)
              {
                var driverClient = UserDriverWrapperClient.LoadInQueueScope(driver, _view.ServerHost, _view.ServerPort, queue);
                driverClient.ConfigureDriver(_view.WindowHandle);
              }
              else
              {
                queue.InvokeConfigureDriverUI(_view.WindowHandle);
              }
            }
            finally
            {
              manager.Disconnect();
            }
          }, () => _monitor != null && _monitor.CanConfigure);
        }
        return _configureMonitor;
      }
    }

    /// <summary>
    /// Lets the caller supply the concrete entry for each driver and printer pair; Id, Name,
    /// Version and the flags are overwritten afterwards.
    /// </summary>
    public delegate DriverViewModel DriverFactoryDelegate(DriverFactoryContext context);

    public struct DriverFactoryContext
    {
      public Driver Driver { get; set; }

      public Printer Printer { get; set; }
    }

    /// <summary>
    /// Leaves _queueId empty, so the queue counts as new and no entry is marked current or
    /// configurable.
    /// </summary>
    public void InitializeForNewQueue(Manager manager, Guid modelId, DriverFactoryDelegate driverFactory)
    {
      // Let's consider all drivers that can print the selected model.
      var configurator = new Configurator(manager.Host, manager.Port);
      var validDriverIds = configurator.QueryValidDrivers();
      // Only drivers in the valid list are considered, and each is refreshed before its supported
      // printers are read.
      var allDrivers = manager.GetDrivers().Where(d => validDriverIds.Contains(d.Id)).ToImmutableArray();
      foreach (var driver in allDrivers)
      {
        driver.Refresh();
      }
      // Filtering and priority sorting fix the list order, which the First fallback below relies
      // on.
      IEnumerable<Driver> drivers = DriverCollectionHelper.GetRelevantDrivers(allDrivers, modelId);
      drivers = DriverCollectionHelper.SortByPriority(drivers, modelId);

      var suitableDrivers = new List<DriverViewModel>();
      var suitableMonitors = new List<DriverViewModel>();

      foreach (var driver in drivers)
      {
        var printer = driver.GetSupportedPrinters().FirstOrDefault(p => p.ModelId == modelId);

        if (printer != null)
        {
          var vm = driverFactory(new DriverFactoryContext {Driver = driver, Printer = printer});
          vm.Id = driver.Id;
          vm.Name = driver.Name;
          vm.Version = driver.Version;
          vm.CanPrint = printer.DriverCapabilities.CanPrint;
          Guid preferredMonitorId;
          if (ObjectLocator.TryGetPreferredMonitorId(driver, printer.ModelId, out preferredMonitorId))
            vm.PreferredMonitorId = preferredMonitorId;

          suitableDrivers.Add(vm);
        }

        // A driver can also become a monitor: directly when it supports the model, or as a filter
        // when it only supports an any-model printer; in both cases only if that printer can
        // print.
        if (ShowMonitors)
        {
          var isFilter = false;
          if (printer == null)
          {
            printer = driver.GetSupportedPrinters().FirstOrDefault(p => ObjectLocator.IsAnyPrinterModel(p.ModelId));
            isFilter = true;
          }
          if (printer != null && printer.DriverCapabilities.CanPrint)
          {
            var vm = driverFactory(new DriverFactoryContext { Driver = driver, Printer = printer });
            vm.Id = driver.Id;
            vm.Name = driver.Name;
            vm.Version = driver.Version;
            vm.IsFilter = isFilter;

            suitableMonitors.Add(vm);
          }
        }
      }

      // With monitors hidden the Monitors list holds just this None entry, so it is always the
      // picked monitor.
      if (!ShowMonitors || suitableDrivers.Any(d => !d.CanPrint))
      {
        suitableMonitors.Insert(0, CreateNoneDriver());
      }

      _view.RunAsync(() =>
      {
        Drivers.ResetObservableCollection(suitableDrivers);
        Monitors.ResetObservableCollection(suitableMonitors);
        // Falls back to the top-priority driver when PreferredDriverId matches none; First throws
        // if no driver supports the model.
        Driver = suitableDrivers.FirstOrDefault(d => d.Id == PreferredDriverId) ?? suitableDrivers.First();
      });
    }

    public void InitializeForExistingQueue(Manager manager, Queue queue, DriverFactoryDelegate driverFactory)
    {
      // Storing the id turns the queue from new into existing for ConfirmSelection and the
      // configure commands.
      _queueId = queue.Id;
      var configurator = new Configurator(_view.ServerHost, _view.ServerPort);
      var driverSetup = configurator.GetDriverSetup(queue.Id);
      var validDriverIds = configurator.QueryValidDrivers();

      var attachedDriverIds = driverSetup.Drivers.Select(d => d.Id).ToImmutableArray();
      var device = queue.Device;
      device.Refresh();
      // Attached drivers are kept even when absent from the valid list, so the current setup can
      // always be shown.
      var allDrivers = manager.GetDrivers().Where(d => validDriverIds.Contains(d.Id) || attachedDriverIds.Contains(d.Id)).ToImmutableArray();
      foreach (var driver in allDrivers)
      {
        driver.Refresh();
      }
      IEnumerable<Driver> drivers = DriverCollectionHelper.GetRelevantDrivers(allDrivers, device.ModelId);
      drivers = DriverCollectionHelper.SortByPriority(drivers, device.ModelId);

      var suitableDrivers = new List<DriverViewModel>();
      var suitableMonitors = new List<DriverViewModel>();
 
      foreach (var driver in drivers)
      {
        bool isCurrentDriver = attachedDriverIds.Contains(driver.Id);
        var printer = driver.GetSupportedPrinters().FirstOrDefault(p => p.ModelId == device.ModelId);

        if (printer != null)
        {
          var vm = driverFactory(new DriverFactoryContext { Driver = driver, Printer = printer });
          vm.Id = driver.Id;
          vm.Name = driver.Name;
          vm.Version = driver.Version;
          vm.IsCurrent = isCurrentDriver;
          // Configuring is offered only for the attached driver, and only if the queue supports
          // its configuration UI.
          vm.CanConfigure = isCurrentDriver && queue.CanInvokeConfigureDriverUI;
          vm.CanPrint = printer.DriverCapabilities.CanPrint;
          Guid preferredMonitorId;
          if (ObjectLocator.TryGetPreferredMonitorId(driver, printer.ModelId, out preferredMonitorId))
            vm.PreferredMonitorId = preferredMonitorId;

          suitableDrivers.Add(vm);
        }

        if (ShowMonitors)
        {
          var isFilter = false;
          if (printer == null)
          {
            printer = driver.GetSupportedPrinters().FirstOrDefault(p => ObjectLocator.IsAnyPrinterModel(p.ModelId));
            isFilter = true;
          }
          if (printer != null && printer.DriverCapabilities.CanPrint)
          {
            var vm = driverFactory(new DriverFactoryContext { Driver = driver, Printer = printer });
            vm.Id = driver.Id;
            vm.Name = driver.Name;
            vm.Version = driver.Version;
            vm.IsFilter = isFilter;
            vm.IsCurrent = isCurrentDriver;

            // A current filter asks its user driver, loaded in the queue's scope, whether it has
            // configuration; a current direct monitor uses the queue's capability.
            if (isCurrentDriver)
            {
              if (isFilter)
              {
                var userDriver = UserDriverWrapperClient.LoadInQueueScope(driver, _view.ServerHost, _view.ServerPort, queue);
                vm.CanConfigure = userDriver.HasConfigureDriver;
              }
              else
              {
                vm.CanConfigure = queue.CanInvokeConfigureDriverUI;
              }
            }

            suitableMonitors.Add(vm);
          }
        }
      }

      // Guarantees a current entry in each list, which the First calls below and in
      // ConfirmSelection need.
      if (!suitableDrivers.Any(d => d.IsCurrent))
      {
        suitableDrivers.Insert(0, CreateNoneAsCurrentDriver());
      }

      if (!suitableMonitors.Any(m => m.IsCurrent))
      {
        suitableMonitors.Insert(0, CreateNoneAsCurrentDriver());
      }
      else if (suitableDrivers.Any(d => !d.CanPrint))
      {
        // add NONE driver if there are printers that cannot print
        suitableMonitors.Insert(0, CreateNoneDriver());
      }
      
      if (suitableMonitors.Count(d => d.IsCurrent) > 1)
      {
        // NOTE: An "IsCurrent" Filter (IDDriverDispatcher) always gets prioritzed over a current "Monitor" driver (System_FilterDispatcher) UI-wise.
        //       To fix this inconsistency, IsCurrent must be unset for the lower prio driver.
        var monitor = suitableMonitors.First(m => m.IsCurrent && !m.IsFilter);
        monitor.IsCurrent = false;
      }

      _view.RunAsync(() =>
      {
        Drivers.ResetObservableCollection(suitableDrivers);
        Monitors.ResetObservableCollection(suitableMonitors);
        // The attached driver, or None-as-current, becomes the initial selection.
        Driver = suitableDrivers.First(d => d.IsCurrent);
      });
    }

    private bool IsNewPrinter
    {
      // True until InitializeForExistingQueue stores a queue id.
      get { return _queueId == Guid.Empty; }
    }


    /// <summary>
    /// Returns null when nothing will change. For an existing queue each changed selection goes
    /// through DriverSwitchHelper.Switch, whose result decides whether it counts; for a new queue
    /// both selections count without asking.
    /// </summary>
    public DriverSetupUpdate? ConfirmSelection(IView view)
    {
      bool final = IsNewPrinter;
      if (final == false)
      {
        if (!Driver.IsCurrent)
        {
          var driverSwitchOptions = new DriverSwitchOptions { View = view};

          final = DriverSwitchHelper.Switch(_queueId, Driver.Id, driverSwitchOptions);
        }
      }

      bool final2 = IsNewPrinter;
      if (final2 == false)
      {
        if (!Monitor.IsCurrent)
        {
          if (Monitor.IsNone)
          {
            // Choosing None needs no switch, only removal of the old filter below.
            final2 = true; // Remove driver from queue
          }
          else
          {
            var driverSwitchOptions = new DriverSwitchOptions { View = view};

            final2 = DriverSwitchHelper.Switch(_queueId, Monitor.Id, driverSwitchOptions);
          }
        }
      }

      if (!final && !final2)
        return null;

      var added = new List<Guid>();
      var removed = new List<Guid>();
      if (final)
      {
        added.Add(Driver.Id);
      }
      if (final2)
      {
        // None adds nothing to the queue.
        if (!Monitor.IsNone)
        {
          added.Add(Monitor.Id);
        }
        if (!IsNewPrinter)
        {
          // Only a previous filter is listed for removal. Example: going from current filter F to
          // None yields Add empty and Remove F.
          var oldMonitor = Monitors.First(m => m.IsCurrent);
          if (oldMonitor.IsFilter)
          {
            removed.Add(oldMonitor.Id);
          }
        }
      }

      // Distinct drops the repeat when the same driver is chosen as both driver and monitor for a
      // new queue.
      return new DriverSetupUpdate {AddDriverIds = added.Distinct().ToArray(), RemoveDriverIds = removed.Distinct().ToArray()};
    }

    /// <summary>
    /// Empty for a new queue; set only by InitializeForExistingQueue.
    /// </summary>
    private Guid _queueId = Guid.Empty;
  }
}
