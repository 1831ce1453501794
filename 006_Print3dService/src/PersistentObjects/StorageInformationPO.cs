using System;
using System.Xml.Serialization;

namespace Print3dService
{
    /// <summary>
    /// Persistent state of the storage itself (Storage.xml).
    /// </summary>
    public sealed class StorageInformationPO
    {
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>Gets or sets the version of the storage layout.</summary>
        public int Format { get; set; }

        public Guid MachineId { get; set; }

        /// <summary>Gets or sets the version of the server that opened the storage last.</summary>
        public string LastAccessByVersion { get; set; }

        /// <summary>Gets or sets the server security descriptor in SDDL form.</summary>
        public string SecurityDescriptor { get; set; }

        public int SecurityDescriptorRevision { get; set; }

        public bool FilterDriverEnabled { get; set; }
    }
}
