using System;
using System.Xml.Serialization;

namespace Print3dService
{
    /// <summary>
    /// Persistent state of a device.
    /// </summary>
    public sealed class DevicePO
    {
        [XmlAttribute]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid ModelId { get; set; }
    }
}
