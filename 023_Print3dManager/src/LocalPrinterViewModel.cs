using System.Linq;
using GalaSoft.MvvmLight;
using Zendeno;
using Print3dViewModel;

namespace Print3dManager
{
    /// <summary>
    /// A printer (queue) of the local service, as the main window lists it.
    /// </summary>
    public sealed class LocalPrinterViewModel : ViewModelBase
    {
        public LocalPrinterViewModel(Queue queue, Driver driver)
        {
            SystemQueue = queue;
            Name = queue.Name;
            Location = queue.Location;
            Comment = queue.Comment;
            Status = queue.Status.ToQueueStatus().ToString();
            PrinterStatus = queue.DeviceStatus.ToPrinterStatusString();
            NetworkLocation = queue.GetNetworkLocation();
            DriverName = driver?.Name;
        }

        public Queue SystemQueue { get; }

        public string Name { get; }
        public string Location { get; }
        public string Comment { get; }
        public string Status { get; }
        public string PrinterStatus { get; }
        public string NetworkLocation { get; }
        public string DriverName { get; }

        /// <summary>
        /// Gets whether the printer matches a filter text (in its name, location, comment or driver).
        /// </summary>
        public bool Matches(string filter)
        {
            return string.IsNullOrWhiteSpace(filter) ||
                   new[] { Name, Location, Comment, DriverName }.Any(s => s != null && s.IndexOf(filter.Trim(), System.StringComparison.CurrentCultureIgnoreCase) >= 0);
        }
    }
}
