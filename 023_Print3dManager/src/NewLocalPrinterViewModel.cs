/*
 * Pairs a local driver with one of its supported printers, copying the driver's id and name and
 * the printer's model id, name and manufacturer.
 */
using System;
using Zendeno;

namespace Print3dManager
{
   /// <summary>
   /// A printer model supported by a local driver.
   /// </summary>
   public sealed class NewLocalPrinterViewModel :
      NewPrinterViewModelBase
   {
      public NewLocalPrinterViewModel( Driver driver,
                                       Printer printer )
      {
         DriverId = driver.Id;
         DriverName = driver.Name;
         ModelId = printer.ModelId;
         Model = printer.Name;
         Manufacturer = printer.Manufacturer;
      }

      public Guid
         DriverId
      {
         get;
      }

      public string
         DriverName
      {
         get;
      }
   }
}
