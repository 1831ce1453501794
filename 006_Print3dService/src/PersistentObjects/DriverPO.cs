using System;
using System.Xml.Serialization;

namespace Print3dService
{
    /// <summary>
    /// Persistent state of a driver; also the format of a driver definition file.
    /// </summary>
    public sealed class DriverPO
    {
        [XmlAttribute]
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>Gets or sets the driver class; empty when the class follows from the capabilities.</summary>
        public Guid ClassId { get; set; }

        public string DriverDll { get; set; }

        public string MonitorDll { get; set; }

        public string UserDriverDll { get; set; }

        public string Provider { get; set; }

        public string Version { get; set; }

        public DateTime Date { get; set; }

        /// <summary>Gets or sets the supported driver API versions as a string.</summary>
        public string SupportedApi { get; set; }

        public PrinterPO[] SupportedPrinters { get; set; }

        public PropertyPO[] Properties { get; set; }
    }
}
