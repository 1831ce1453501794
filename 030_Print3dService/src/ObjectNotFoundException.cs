using System;
using System.Globalization;

namespace Print3dService
{
    /// <summary>
    /// When no custom message is given, Message is built on demand from the type name and id.
    /// Example: "No object of type Queue with the identifier" followed by the id.
    /// </summary>
    internal sealed class ObjectNotFoundException : ApplicationException
    {
        private readonly string _message;

        /// <summary>
        /// Initializes a new instance of the ObjectNotFoundException class.
        /// </summary>
        public ObjectNotFoundException(Guid objectId, Type objectType)
        {
            ObjectId = objectId;
            ObjectType = objectType;
        }

        /// <summary>
        /// Initializes a new instance of the ObjectNotFoundException class.
        /// </summary>
        public ObjectNotFoundException(Guid objectId, Type objectType, string message)
        {
            ObjectId = objectId;
            ObjectType = objectType;
            _message = message;
        }

        /// <summary>
        /// Gets the identifier of the object that was not found.
        /// </summary>
        public Guid ObjectId { get; private set; }

        /// <summary>
        /// Gets the type of the object that was not found.
        /// </summary>
        public Type ObjectType { get; private set; }

        /// <summary>
        /// Gets an error message.
        /// </summary>
        public override string Message
        {
            get
            {
                // Formatted with CurrentCulture, so the text follows the calling thread's culture.
                return _message ?? string.Format(CultureInfo.CurrentCulture,
                    "No object of type {0} with the identifier {1}.", ObjectType.Name, ObjectId);
            }
        }
    }
}
