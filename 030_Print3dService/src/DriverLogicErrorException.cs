using System;

namespace Print3dService
{
    /// <summary>
    /// A driver broke its contract: it failed with an error or answered what the service never expects.
    /// </summary>
    internal sealed class DriverLogicErrorException : ApplicationException
    {
        public DriverLogicErrorException()
        {
        }

        public DriverLogicErrorException(string message)
            : base(message)
        {
        }
    }
}
