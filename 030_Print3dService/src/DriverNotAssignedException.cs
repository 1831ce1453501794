using System;

namespace Print3dService
{
    /// <summary>
    /// The queue has no driver assigned for the requested operation.
    /// </summary>
    internal sealed class DriverNotAssignedException : Exception
    {
        public DriverNotAssignedException()
        {
        }

        public DriverNotAssignedException(string message)
            : base(message)
        {
        }
    }
}
