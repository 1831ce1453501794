using System;

namespace Print3dService
{
    /// <summary>
    /// The storage cannot be used as it is.
    /// </summary>
    public class StorageException : ApplicationException
    {
        public StorageException(string message) : base(message)
        { }

        public StorageException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
