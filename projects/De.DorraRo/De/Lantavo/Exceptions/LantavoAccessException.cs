using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Exceptions {
    /// <summary>
    /// Thrown when access to a file or directory is denied; the inner exception tells why.
    /// </summary>
    [Serializable]
    public class LantavoAccessException : Exception {
        /// <summary>
        /// Initializes a new instance with the exception of the file system.
        /// </summary>
        public LantavoAccessException(Exception innerException)
            : base(innerException?.Message, innerException) {
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        protected LantavoAccessException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
