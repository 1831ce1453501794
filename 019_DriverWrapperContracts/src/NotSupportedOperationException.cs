/*
 * Signals a valid request that the wrapper does not support. Because it derives from
 * DriverException, a handler that catches DriverException also catches this.
 */
namespace DriverWrapperContracts
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public sealed class NotSupportedOperationException : DriverException
    {
        public NotSupportedOperationException() : base()
        {
        }

        public NotSupportedOperationException(string message) : base(message)
        {
        }

        public NotSupportedOperationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Private is enough because the class is sealed; the runtime still calls it when
        /// deserializing.
        /// </summary>
        private NotSupportedOperationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
