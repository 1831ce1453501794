/*
 * Backs the page where printers to add are searched for and selected. The search runs either
 * locally over installed drivers or on a remote server given by Host and Port. Local and remote
 * results and selections live in separate collections, and Printers and SelectedPrinters switch
 * between them according to LocalSearch. Refresh clears the current mode's lists and runs a
 * background search that builds printer view models in parallel and adds them through the view's
 * RunAsync. The view's task status sets _taskRunning, which disables Refresh, Add and Cancel while
 * a search runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using CommonUI;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Nordeno.BuildProcessor.Client;
using Zendeno;
using Print3dService;
using Print3dViewModel;
using ObjectLocator = Nordeno.BuildProcessor.Client.ObjectLocator;
using Utilities = Print3dViewModel.Utilities;

namespace Print3dManager
{
   public sealed class PageSelectViewModel :
      ViewModelBase
   {
      public PageSelectViewModel( IView view,
                                  Guid localDriverId )
      {
         _view = view;
         _localDriverId = localDriverId;

         // Any status other than Active counts as idle. After _taskRunning is updated, this view
         // model is passed to ViewModelHelper.RaisePropertiesChanged so that bindings can re-read
         // its state.
         _view.TaskScheduler.TaskStatusChanged += ( sender,
                                                    e ) =>
         {
            if ( e.TaskStatus == ViewTaskStatus.Active )
            {
               _taskRunning = true;
            }
            else
            {
               _taskRunning = false;
            }
            ViewModelHelper.RaisePropertiesChanged( this, this.PropertyChangedHandler );
         };
      }

      public ObservableCollection<NewPrinterViewModelBase>
         LocalPrinters
      {
         get;
      } = new ObservableCollection<NewPrinterViewModelBase>();

      public ObservableCollection<NewPrinterViewModelBase>
         RemotePrinters
      {
         get;
      } = new ObservableCollection<NewPrinterViewModelBase>();

      /// <summary>
      /// The returned list depends on _localSearch, so a caller that keeps the returned collection
      /// still holds the old mode's list after LocalSearch changes.
      /// </summary>
      public ObservableCollection<NewPrinterViewModelBase>
         Printers
      {
         get
         {
            if ( !_localSearch )
            {
               return this.RemotePrinters;
            }
            else
            {
               return this.LocalPrinters;
            }
         }
      }

      public ObservableCollection<NewPrinterViewModelBase>
         SelectedLocalPrinters
      {
         get;
      } = new ObservableCollection<NewPrinterViewModelBase>();

      public ObservableCollection<NewPrinterViewModelBase>
         SelectedRemotePrinters
      {
         get;
      } = new ObservableCollection<NewPrinterViewModelBase>();

      public ObservableCollection<NewPrinterViewModelBase>
         SelectedPrinters
      {
         get
         {
            if ( !_localSearch )
            {
               return this.SelectedRemotePrinters;
            }
            else
            {
               return this.SelectedLocalPrinters;
            }
         }
      }

      public RelayCommand
         Refresh
      {
         get
         {
            if ( _refresh == null )
            {
               // The command is created once, on first access. Executing it clears the current
               // mode's selection and results before the search task starts. The task reads
               // _localSearch, Host and Port when it runs, not when the command was invoked.
               _refresh = ViewModelHelper.CreateCommand( _view,
                                                         () =>
                                                         {
                                                            this.SelectedPrinters.Clear();
                                                            this.Printers.Clear();
                                                            _view.TaskScheduler.Run( cancel =>
                                                            {
                                                               if ( _localSearch )
                                                               {
                                                                  RefreshLocalPrinters( cancel );
                                                               }
                                                               else
                                                               {
                                                                  RefreshNetworkPrinters( cancel,
                                                                                          Host,
                                                                                          Port );
                                                               }
                                                            } );
                                                         },
                                                         () =>
                                                         {
                                                            // Refresh is disabled while any view task is active.
                                                            // In remote mode it is also disabled while Host is
                                                            // null, empty or whitespace.
                                                            if ( _taskRunning )
                                                            {
                                                               return false;
                                                            }
                                                            if ( !_localSearch && string.IsNullOrWhiteSpace( Host ) )
                                                            {
                                                               return false;
                                                            }
                                                            return true;
                                                         } );
            }
            return _refresh;
         }
      }

      public bool
         IsRefreshing
      {
         get
         {
            return _taskRunning;
         }
      }

      public string
         Filter
      {
         get
         {
            return _filter;
         }
         set
         {
            _filter = value;
            this.RaisePropertyChanged( "Filter" );
         }
      }

      public string
         Host
      {
         get
         {
            return _host;
         }
         set
         {
            _host = value;
            this.RaisePropertyChanged( "Host" );
            // A change of Host can toggle whether Refresh is enabled in remote mode, so its
            // CanExecuteChanged is raised here. Port has no such check.
            Refresh.RaiseCanExecuteChanged();
         }
      }

      public int
         Port
      {
         get
         {
            return _port;
         }
         set
         {
            _port = value;
            this.RaisePropertyChanged( "Port" );
         }
      }

      public bool
         LocalSearch
      {
         get
         {
            return _localSearch;
         }
         set
         {
            _localSearch = value;
            this.RaisePropertyChanged( "LocalSearch" );
            // Whether Refresh is enabled depends on the mode, so it is re-evaluated first. Turning
            // local mode on starts a search at once. Turning it off only empties the remote lists,
            // which wait for an explicit Refresh once a host is entered.
            Refresh.RaiseCanExecuteChanged();
            if ( _localSearch )
            {
               this.Refresh.Execute( null );
            }
            else
            {
               this.SelectedPrinters.Clear();
               this.Printers.Clear();
            }
         }
      }

      public bool
         LocalSearchOnly
      {
         get
         {
            // True when the page was created for one specific driver id. Guid.Empty means no
            // driver restriction.
            return _localDriverId != Guid.Empty;
         }
      }

      void
         RefreshLocalPrinters( CancellationToken cancellationToken )
      {
         // The server's drivers are filtered to those the configurator reports as valid, and also
         // to _localDriverId when it is set. Each printer model id is then mapped to every driver
         // that supports it, and one view model is created per model.
         var m = new Manager( _view.ServerHost, _view.ServerPort );

         var configurator = new Configurator( m.Host, m.Port );
         var validDriverIds = configurator.QueryValidDrivers().ToImmutableArray();

         var localDrivers = m.GetDrivers()
                             .Where( d => validDriverIds.Contains( d.Id ) )
                             .Where( d => _localDriverId == Guid.Empty || _localDriverId == d.Id )
                             .ToImmutableArray();

         var localPrinterModelIds = new Dictionary<Guid, List<Driver>>();
         foreach ( var localDriver in localDrivers )
         {
            // Cancellation is checked for each driver and each supported printer, so a cancel
            // stops the scan within one item.
            cancellationToken.ThrowIfCancellationRequested();

            localDriver.Refresh();

            foreach ( var localPrinter in localDriver.GetSupportedPrinters() )
            {
               cancellationToken.ThrowIfCancellationRequested();

               // Model ids for which ObjectLocator.IsAnyPrinterModel returns true are skipped and
               // never appear in the list.
               if ( !ObjectLocator.IsAnyPrinterModel( localPrinter.ModelId ) )
               {
                  // For example, if drivers A and B both support model M, the map holds M → [A,
                  // B], and M later yields one list entry, not two.
                  if ( localPrinterModelIds.ContainsKey( localPrinter.ModelId ) )
                  {
                     localPrinterModelIds[ localPrinter.ModelId ].Add( localDriver );
                  }
                  else
                  {
                     localPrinterModelIds.Add( localPrinter.ModelId, new List<Driver> { localDriver } );
                  }
               }
            }
         }

         // The dictionary is only read in this step. For each model, the first driver after
         // SortByPriority is chosen and its printer entry for that model is looked up. The new
         // view model is then posted to the view, so entries arrive in no fixed order.
         localPrinterModelIds.AsParallel().WithCancellation( cancellationToken ).ForAll( m1 =>
         {
            var localDriver = m1.Value.SortByPriority( m1.Key ).First();
            var localPrinter = localDriver.GetSupportedPrinters().First( p => p.ModelId == m1.Key );

            var printerViewModel = new NewLocalPrinterViewModel( localDriver, localPrinter );

            _view.RunAsync( () => this.Printers.Add( printerViewModel ) );
         } );
         m.Disconnect();
      }

      void
         RefreshNetworkPrinters( CancellationToken cancellationToken,
                                 string host,
                                 int port )
      {
         var remote = new Manager( host, port );
         // Each remote queue is refreshed in parallel and kept only when Utilities.IsRemoteQueue
         // returns false for it.
         var remoteQueues = remote.GetQueues()
                                  .AsParallel().WithCancellation( cancellationToken )
                                  .Where( q =>
                                  {
                                     q.Refresh();
                                     return !Utilities.IsRemoteQueue( q );
                                  } ).ToImmutableArray();

         // The local server supplies two things: the existing queues for the AlreadyAdded check,
         // and the refreshed valid drivers handed to every remote printer view model.
         var localManager = new Manager( _view.ServerHost, _view.ServerPort );

         var localQueues =
            localManager.GetQueues().ToImmutableArray();

         var configurator = new Configurator( localManager.Host, localManager.Port );
         var localValidDriverIds = configurator.QueryValidDrivers().ToImmutableArray();
         var localDrivers = localManager.GetDrivers()
                                        .AsParallel().WithCancellation( cancellationToken )
                                        .Where( d =>
                                        {
                                           d.Refresh();
                                           return localValidDriverIds.Contains( d.Id );
                                        } ).ToImmutableArray();

         remoteQueues.AsParallel().WithCancellation( cancellationToken ).ForAll( remoteQueue =>
         {
            var printerViewModel = new NewRemotePrinterViewModel( remoteQueue, host, port, localDrivers );
            // A remote queue is marked as already added when a local queue has the same Id.
            // Entries are posted in no fixed order.
            printerViewModel.AlreadyAdded = localQueues.Any( q => q.Id == remoteQueue.Id );

            _view.RunAsync( () => this.Printers.Add( printerViewModel ) );
         } );
         localManager.Disconnect();
         remote.Disconnect();
      }

      public event EventHandler
         AddExecuted;
      public RelayCommand
         Add
      {
         get
         {
            // The command is created once, on first access. It is enabled only when no task is
            // running and the current mode's selection is non-empty. Both selection collections
            // are watched because SelectedPrinters switches between them.
            if ( _add == null )
            {
               _add = ViewModelHelper.CreateCommand( _view,
                                                     () => this.AddExecuted( this, EventArgs.Empty ),
                                                     () =>
                                                     {
                                                        if ( _taskRunning )
                                                        {
                                                           return false;
                                                        }
                                                        return this.SelectedPrinters.Any();
                                                     } );
               ViewModelHelper.UpdateOnCollectionChanged( _add, this.SelectedLocalPrinters );
               ViewModelHelper.UpdateOnCollectionChanged( _add, this.SelectedRemotePrinters );
            }
            return _add;
         }
      }

      public event EventHandler
         CancelExecuted;
      public RelayCommand
         Cancel
      {
         get
         {
            if ( _cancel == null )
            {
               // Cancel stays disabled while a search task is running.
               _cancel = ViewModelHelper.CreateCommand( _view,
                                                        () => this.CancelExecuted( this, EventArgs.Empty ),
                                                        () => !_taskRunning );
            }
            return _cancel;
         }
      }

      readonly IView
         _view;
      readonly Guid
         _localDriverId;

      /// <summary>
      /// Written only by the TaskStatusChanged handler set up in the constructor.
      /// </summary>
      bool
         _taskRunning;
      bool
         _localSearch;
      string
         _filter;
      string
         _host;
      /// <summary>
      /// Initial value of Port until the user sets another.
      /// </summary>
      int
         _port = 45118;

      RelayCommand
         _refresh;
      RelayCommand
         _add;
      RelayCommand
         _cancel;
   }
}
