/*
 * Wraps a driver known by its Id, loading its service record on first access and again on Refresh.
 * Properties and supported printers are rebuilt as new wrapper arrays on each read, and a missing
 * list is read as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A driver registered with a service; its details are read on first use and by <see cref="Refresh"/>.
    /// </summary>
    public sealed partial class Driver
    {
        readonly Manager _manager;
        DriverDto _dto;

        internal Driver(Manager manager, Guid id)
        {
            _manager = manager;
            Id = id;
        }

        public Guid Id { get; }

        DriverDto Dto
        {
            get
            {
                if (_dto == null)
                    Refresh();
                return _dto;
            }
        }

        public string Name => Dto.Name;

        public string Provider => Dto.Provider;

        public string Version => Dto.Version;

        public DateTime Date => Dto.Date;

        /// <summary>
        /// Each read builds new Property objects from the cached record. It calls the service only
        /// when nothing is cached yet.
        /// </summary>
        public IEnumerable<Property> Properties => (Dto.Properties ?? Array.Empty<PropertyDto>()).Select(p => new Property(p)).ToArray();

        public IEnumerable<Printer> GetSupportedPrinters() => (Dto.SupportedPrinters ?? Array.Empty<PrinterDto>()).Select(p => new Printer(p)).ToArray();

        public void Refresh()
        {
            _dto = _manager.Connection.Call(service => service.GetDriver(Id));
        }
    }
}
