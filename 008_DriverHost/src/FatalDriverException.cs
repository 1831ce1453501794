/*
 * Marks an error the host cannot recover from: the service rethrows it instead of turning it into
 * a response, and reports it through FatalError, which ends the host.
 */
using System;
using System.Runtime.Serialization;

namespace DriverHost
{
    [Serializable]
    public sealed class FatalDriverException : Exception
    {
        #region Constructors

        public FatalDriverException(string message) : base(message)
        {
        }

        public FatalDriverException(string message, Exception innerException) : base(message, innerException)
        {
        }

        private FatalDriverException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion
    }
}
