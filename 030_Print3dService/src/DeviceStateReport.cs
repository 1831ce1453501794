using System.Linq;
using System.Xml.Linq;

namespace Print3d.Reporting
{
    /// <summary>
    /// A device state reported by a monitor as XML.
    /// </summary>
    /// <remarks>
    /// XML form: <c>&lt;DeviceState status="Printing" description="..."&gt;</c> with an optional
    /// <see cref="OperationReport"/> of the print and an optional <see cref="Schemas.Log"/>.
    /// </remarks>
    public sealed class DeviceStateReport
    {
        private readonly XElement _root;

        public DeviceStateReport(string xmlReport)
        {
            _root = XElement.Parse(xmlReport);
        }

        /// <summary>
        /// Gets the name of the device status.
        /// </summary>
        public string DeviceStatus => (string)_root.Attribute("status");

        public string DeviceStatusDescription => (string)_root.Attribute("description");

        public bool HasLogEntries()
        {
            return _root.Elements("Log").Elements("Entries").Elements("Entry").Any();
        }

        /// <summary>
        /// Gets the report of the print going on, or <c>null</c>.
        /// </summary>
        public OperationReport TryGetPrintOperationReport()
        {
            var element = _root.Element(OperationReport.ElementName);
            return element != null ? new OperationReport(element) : null;
        }
    }
}
