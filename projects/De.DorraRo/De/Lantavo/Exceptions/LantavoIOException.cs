using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Exceptions {
    /// <summary>
    /// Thrown when a file or directory operation fails; the inner exception tells why.
    /// </summary>
    [Serializable]
    public class LantavoIOException : Exception {
        /// <summary>
        /// Initializes a new instance with the exception of the file system.
        /// </summary>
        public LantavoIOException(Exception innerException)
            : base(innerException?.Message, innerException) {
        }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        protected LantavoIOException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}
