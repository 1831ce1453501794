/*
 * Gives derived printer lists one shared way to turn a queue and its driver and printer into a
 * list row.
 */
using Nordeno.Globalization;
using Zendeno;
using Print3dViewModel;

namespace CommonUI
{
    public abstract class LocalPrinterListViewModel : PrinterListViewModel
    {
        /// <summary>
        /// Queue and device status come from the queue itself. Model, manufacturer and driver
        /// fields become null when printer or driver is null, and the driver version is formatted
        /// with the current UI culture.
        /// </summary>
        protected static PrinterListItemViewModel CreateItemViewModel(Queue queue, Device device, Driver driver, Printer printer)
        {
            return new PrinterListItemViewModel
            {
                QueueId = queue.Id,
                QueueName = queue.Name,
                QueueStatus = queue.Status.ToQueueStatus().ToString(),
                QueueStatusMessage = queue.ErrorMessage,
                QueueDescription = queue.Comment,
                QueueLocation = queue.GetNetworkLocation(false),
                PrinterLocation = queue.Location,
                PrinterModel = printer == null ? null : printer.Name,
                PrinterManufacturer = printer == null ? null : printer.Manufacturer,
                PrinterStatusId = queue.DeviceStatus,
                PrinterStatus = queue.DeviceStatus.ToPrinterStatusString(),
                PrinterStatusMessage = queue.DeviceStatusDescription,
                DriverName = driver == null ? null : driver.Name,
                DriverProvider = driver == null ? null : driver.Provider,
                DriverVersion = driver == null ? null : driver.Version.ToString(ApplicationHelper.CurrentUICulture)
            };
        }
    }
}
