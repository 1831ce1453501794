using System;
using System.Globalization;

namespace Print3dService
{
    /// <summary>
    /// The metadata of an object in the storage cannot be read; the object goes to the junk directory.
    /// </summary>
    public sealed class CorruptedStorageException : StorageException
    {
        public enum ObjectType
        {
            Storage,
            Device,
            Driver,
            Queue,
            Job
        }

        public CorruptedStorageException(ObjectType type, Guid id, string name, Exception innerException)
            : base(string.Format(CultureInfo.InvariantCulture, "Corrupted {0} {1} \"{2}\" in the storage.", type, id, name), innerException)
        {
            CorruptedObjectType = type;
            CorruptedObjectId = id;
            CorruptedObjectName = name;
        }

        public ObjectType CorruptedObjectType { get; }
        public Guid CorruptedObjectId { get; }
        public string CorruptedObjectName { get; }
        public Guid OwnerObjectId { get; set; }
    }
}
