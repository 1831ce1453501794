using System;

namespace Print3dService
{
    /// <summary>
    /// The service failed to carry out a driver operation.
    /// </summary>
    internal sealed class DriverOperationException : ApplicationException
    {
        public DriverOperationException()
        {
        }

        public DriverOperationException(string message)
            : base(message)
        {
        }
    }
}
