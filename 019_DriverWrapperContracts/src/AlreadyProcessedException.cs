namespace DriverWrapperContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>The exception that is thrown when a processor is already processed (env is not fully initialized).</summary>
    [Serializable]
    public sealed class AlreadyProcessedException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the AlreadyProcessedException class.
        /// </summary>
        public AlreadyProcessedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the AlreadyProcessedException class
        /// with a specified error message.
        /// </summary>
        /// <param name="message">
        /// The message that describes the exception. The caller of this constructor is required to ensure that
        /// this string has been localized for the current system culture.
        /// </param>
        public AlreadyProcessedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AlreadyProcessedException class
        /// with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">
        /// The error message that explains the reason for the exception.
        /// </param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception. If the innerException parameter
        /// is not a null reference, the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        public AlreadyProcessedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AlreadyProcessedException class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The System.Runtime.Serialization.SerializationInfo that holds the serialized
        /// object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The System.Runtime.Serialization.StreamingContext that contains contextual information
        /// about the source or destination.
        /// </param>
        private AlreadyProcessedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
