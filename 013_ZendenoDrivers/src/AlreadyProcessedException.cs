namespace Zendeno.Drivers
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The operation has already been performed.
    /// </summary>
    [Serializable]
    public sealed class AlreadyProcessedException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlreadyProcessedException"/> class.
        /// </summary>
        public AlreadyProcessedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AlreadyProcessedException"/> and specifies an error message.
        /// </summary>
        /// <param name="message">
        /// A message that describes the error.
        /// </param>
        public AlreadyProcessedException(string message)
            : base(message)
        {
        }

        /// <summary> 
        /// Initializes a new instance of <see cref="AlreadyProcessedException"/> class 
        /// with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary> 
        /// <param name="message"> 
        /// The error message that explains the reason for the exception.
        /// </param> 
        /// <param name="innerException"> 
        /// The exception that is the cause of the current exception. 
        /// If the innerException parameter is not a null reference,
        /// the current exception is raised in a catch block that handles the inner exception
        /// </param>
        public AlreadyProcessedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Sets the <see cref="SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">
        /// The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown. 
        /// </param>
        /// <param name="context">
        /// The <see cref="StreamingContext"/> that contains contextual information about the source or destination.
        /// </param>
        private AlreadyProcessedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
