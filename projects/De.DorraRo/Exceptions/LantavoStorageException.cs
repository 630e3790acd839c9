using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Thrown when the job storage (database) fails; the inner exception tells why.
    /// </summary>
    [Serializable]
    public class LantavoStorageException : Exception
    {
        /// <summary>
        /// Initializes a new instance with the exception of the storage.
        /// </summary>
        public LantavoStorageException(Exception innerException)
            : base("The storage operation failed.", innerException)
        { }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        protected LantavoStorageException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
