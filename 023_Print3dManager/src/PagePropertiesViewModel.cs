/*
 * Backs the page where a chosen printer is named and its drivers are picked before it is added as
 * a queue. The constructor proposes a queue name that is unique among the server's existing
 * queues. It then builds the driver setup view model and schedules Initialize on the view's task
 * scheduler to fill it from the server. The Add, Back and Cancel commands only raise their
 * matching events. The page owner calls GetPrinterInformation to collect the entered values and
 * the confirmed driver ids.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonUI;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Nordeno.BuildProcessor.Client;
using Zendeno;
using Print3dViewModel;
using Print3dManager.Resources;

namespace Print3dManager
{
   public sealed class PagePropertiesViewModel :
      ViewModelBase
   {
      public PagePropertiesViewModel( IView view, NewPrinterViewModelBase printer )
      {
         _view = view;
         _printer = printer;

         // IsLocal reads _printer, so _printer must be assigned first. A local printer's default
         // name is its model. A remote printer's default name is the formatted network-location
         // text built from the remote printer's name and host.
         if ( IsLocal )
         {
            _name = GenerateUniqueQueueName( _printer.Model );
         }
         else
         {
            _name = GenerateUniqueQueueName(
               string.Format( System.Threading.Thread.CurrentThread.CurrentCulture,
                              Resources.PageProperties.PrinterNetworkLocation, ( (NewRemotePrinterViewModel)_printer ).Name,
                              NetworkLocation ) );
         }
         // DriverSetup is created before the task below is scheduled, because Initialize writes to
         // it.
         this.DriverSetup = new DriverSetupViewModel( view );

         this.Add = new RelayCommand( () => this.AddExecuted( this, EventArgs.Empty ) );
         this.Back = new RelayCommand( () => this.BackExecuted( this, EventArgs.Empty ) );
         this.Cancel = new RelayCommand( () => this.CancelExecuted( this, EventArgs.Empty ) );

         this.InitializationTask = view.TaskScheduler.Run( this.Initialize );
      }

      [ Obsolete( "re-design approach" ) ]
      public Task
         InitializationTask
      {
         get;
      }

      void
         Initialize( CancellationToken cancellationToken )
      {
         // Each run opens its own server connection and closes it in finally, even when driver
         // setup throws.
         var m = new Manager( _view.ServerHost, _view.ServerPort );
         try
         {
            this.DriverSetup.ShowMonitors = this.IsLocal;
            if ( !this.IsLocal )
            {
               // Only remote printers supply a preferred driver id. Local printers show monitors
               // instead.
               this.DriverSetup.PreferredDriverId = ( (NewRemotePrinterViewModel)_printer ).DriverId;
            }
            // The factory makes every driver row selectable through the nested DriverViewModel.
            this.DriverSetup.InitializeForNewQueue( m, _printer.ModelId,
                                                    c => new DriverViewModel() );
         }
         finally
         {
            m.Disconnect();
         }
      }

      public string
         Manufacturer
      {
         get
         {
            return _printer.Manufacturer;
         }
      }

      public string
         Model
      {
         get
         {
            return _printer.Model;
         }
      }

      public string
         NetworkLocation
      {
         get
         {
            if ( !this.IsLocal )
            {
               var remotePrinter = (NewRemotePrinterViewModel)_printer;
               return remotePrinter.Host;
            }
            return Resources.PageProperties.LocalPrinter;
         }
      }

      public string
         Name
      {
         get
         {
            return _name;
         }
         set
         {
            _name = value;
            this.RaisePropertyChanged( "Name" );
         }
      }

      public string
         Description
      {
         get
         {
            return _description;
         }
         set
         {
            _description = value;
            this.RaisePropertyChanged( "Description" );
         }
      }

      public string
         Location
      {
         get
         {
            return _location;
         }
         set
         {
            _location = value;
            this.RaisePropertyChanged( "Location" );
         }
      }

      public bool
         IsLocal
      {
         get
         {
            // Any printer that is not a NewLocalPrinterViewModel counts as remote. The casts
            // elsewhere in this class then expect a NewRemotePrinterViewModel and throw
            // InvalidCastException for any other type.
            return _printer is NewLocalPrinterViewModel;
         }
      }

      public DriverSetupViewModel
         DriverSetup
      {
         get;
      }

      public NewPrinterInformation
         GetPrinterInformation()
      {
         // Name, Description and Location are taken as last set, and Description and Location stay
         // null if never set. The driver ids come from confirming the driver setup selection
         // against the view.
         return new NewPrinterInformation
         {
            ModelId = _printer.ModelId,
            Model = _printer.Model,
            Name = _name,
            Description = _description,
            Location = _location,
            DriverIds = this.DriverSetup.ConfirmSelection( _view ).Value.AddDriverIds
         };
      }

      public event EventHandler
         AddExecuted;
      public RelayCommand
         Add
      {
         get;
         private set;
      }

      public event EventHandler
         BackExecuted;
      public RelayCommand
         Back
      {
         get;
         private set;
      }

      public event EventHandler
         CancelExecuted;
      public RelayCommand
         Cancel
      {
         get;
         private set;
      }

      /// <summary>
      /// Each queue on the server is refreshed to read its name, and UniqueNameGenerator then
      /// returns a name that is not among them.
      /// </summary>
      string
         GenerateUniqueQueueName( string name )
      {
         var m = new Manager( _view.ServerHost, _view.ServerPort );
         var uniqueNameGenerator = new UniqueNameGenerator();
         uniqueNameGenerator.AddExistingNames( m.GetQueues().Select( i =>
                                               {
                                                  i.Refresh();
                                                  return i.Name;
                                               } ) );
         m.Disconnect();

         return uniqueNameGenerator.MakeUnique( name );
      }

      readonly IView
         _view;
      readonly NewPrinterViewModelBase
         _printer;
      string
         _name;
      string
         _description;
      string
         _location;

      sealed class DriverViewModel :
         DriverSetupViewModel.DriverViewModel
      {
         public DriverViewModel()
         {
            this.IsSelectable = true;
         }
      }
   }
}
