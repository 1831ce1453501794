using System;
using System.Collections.Generic;
using System.Linq;
using Zendeno;
using Print3dViewModel;

namespace Print3dManager
{
   /// <summary>
   /// A queue of another service, to be added as a network printer driven by a local driver.
   /// </summary>
   public sealed class NewRemotePrinterViewModel :
      NewPrinterViewModelBase
   {
      public NewRemotePrinterViewModel( Queue remoteQueue,
                                        string host,
                                        int port,
                                        IEnumerable<Driver> localDrivers )
      {
         QueueId = remoteQueue.Id;
         Name = remoteQueue.Name;
         Host = host;
         Port = port;

         var device = remoteQueue.Device;
         device.Refresh();
         ModelId = device.ModelId;

         var driver = DriverCollectionHelper.SortByPriority( DriverCollectionHelper.GetRelevantDrivers( localDrivers, ModelId ), ModelId ).FirstOrDefault();
         DriverId = driver?.Id ?? Guid.Empty;

         var printer = driver?.GetSupportedPrinters().FirstOrDefault( p => p.ModelId == ModelId );
         Model = printer?.Name ?? device.Name;
         Manufacturer = printer?.Manufacturer;
      }

      public Guid
         QueueId
      {
         get;
      }

      public string
         Name
      {
         get;
      }

      public string
         Host
      {
         get;
      }

      public int
         Port
      {
         get;
      }

      /// <summary>
      /// Gets the local driver preferred for the printer model, or the empty id if no local driver supports it.
      /// </summary>
      public Guid
         DriverId
      {
         get;
      }

      public bool
         AlreadyAdded
      {
         get
         {
            return _alreadyAdded;
         }
         set
         {
            _alreadyAdded = value;
            this.RaisePropertyChanged( "AlreadyAdded" );
         }
      }

      bool
         _alreadyAdded;
   }
}
