/*
 * Base exception for driver failures. NotSupportedOperationException derives from it, and
 * IMonitorWrapper.ExecuteOperation documents it for a failed request.
 */
namespace DriverWrapperContracts
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DriverException : ApplicationException
    {
        public DriverException() : base()
        {
        }

        public DriverException(string message) : base(message)
        {
        }

        public DriverException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Protected so that derived types can chain their serialization constructors to it.
        /// </summary>
        protected DriverException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
