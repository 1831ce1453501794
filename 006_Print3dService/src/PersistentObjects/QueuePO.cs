using System;
using System.Xml.Serialization;

namespace Print3dService
{
    /// <summary>
    /// Persistent state of a queue.
    /// </summary>
    public sealed class QueuePO
    {
        /// <summary>
        /// A filter driver bound to the queue with its properties.
        /// </summary>
        public sealed class DriverBindingPO
        {
            public Guid DriverId { get; set; }

            public PropertyPO[] Properties { get; set; }
        }

        [XmlAttribute]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Location { get; set; }

        public string Comment { get; set; }

        public Guid DeviceId { get; set; }

        /// <summary>Gets or sets the function driver; empty when the queue has none.</summary>
        public Guid DriverId { get; set; }

        /// <summary>Gets or sets the properties of the function driver.</summary>
        public PropertyPO[] Properties { get; set; }

        public DriverBindingPO[] FilterDrivers { get; set; }

        /// <summary>Gets or sets the host of a remote queue; <c>null</c> for a local queue.</summary>
        public string Host { get; set; }

        public int Port { get; set; }

        public bool Paused { get; set; }

        public bool NonBrowsable { get; set; }

        public string SecurityDescriptor { get; set; }

        public int SecurityDescriptorRevision { get; set; }
    }
}
