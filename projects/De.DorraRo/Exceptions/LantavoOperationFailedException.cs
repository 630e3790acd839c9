using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Thrown when a service operation fails.
    /// </summary>
    [Serializable]
    public class LantavoOperationFailedException : Exception
    {
        /// <summary>
        /// Initializes a new instance with a message.
        /// </summary>
        public LantavoOperationFailedException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance with a message and the exception that made the operation fail.
        /// </summary>
        public LantavoOperationFailedException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        protected LantavoOperationFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
