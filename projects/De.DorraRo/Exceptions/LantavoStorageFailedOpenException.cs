using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Thrown when the job storage cannot open or validate what it is asked to store or read; the
    /// inner exception is the one of the storage.
    /// </summary>
    [Serializable]
    public class LantavoStorageFailedOpenException : Exception
    {
        /// <summary>
        /// Initializes a new instance with a message and the exception of the storage.
        /// </summary>
        public LantavoStorageFailedOpenException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        protected LantavoStorageFailedOpenException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
