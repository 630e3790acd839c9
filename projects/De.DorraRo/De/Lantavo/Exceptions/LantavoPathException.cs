using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Exceptions {
    /// <summary>
    /// Thrown when a path is not valid, too long or not found; the inner exception tells why.
    /// </summary>
    [Serializable]
    public class LantavoPathException : Exception {
        /// <summary>
        /// Initializes a new instance with the exception of the file system.
        /// </summary>
        public LantavoPathException(Exception innerException)
            : base(innerException?.Message, innerException) {
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        protected LantavoPathException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
