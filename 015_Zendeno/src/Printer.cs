/*
 * Holds a read-only copy of a printer model's data from a service DTO, wrapping its capabilities
 * and properties at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A printer model a driver supports.
    /// </summary>
    public sealed class Printer
    {
        internal Printer(PrinterDto dto)
        {
            ModelId = dto.ModelId;
            Name = dto.Name;
            Manufacturer = dto.Manufacturer;
            IconFile = dto.IconFile;
            DriverCapabilities = new DriverCapabilities(dto.DriverCapabilities);
            // A null property array from the service yields an empty array, never null.
            Properties = (dto.Properties ?? Array.Empty<PropertyDto>()).Select(p => new Property(p)).ToArray();
        }

        public Guid ModelId { get; }

        public string Name { get; }

        public string Manufacturer { get; }

        public string IconFile { get; }

        public DriverCapabilities DriverCapabilities { get; }

        public IEnumerable<Property> Properties { get; }
    }
}
