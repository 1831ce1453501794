using System;

namespace Print3dService
{
    /// <summary>
    /// Persistent description of a printer model supported by a driver.
    /// </summary>
    public sealed class PrinterPO
    {
        public Guid ModelId { get; set; }

        public string Name { get; set; }

        public string Manufacturer { get; set; }

        public string IconFile { get; set; }

        public DriverCapabilitiesPO DriverCapabilities { get; set; }

        public PropertyPO[] Properties { get; set; }
    }
}
