using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Thrown when a user logs on while another session of the same client is logged on.
    /// </summary>
    [Serializable]
    public class LantavoConcurrentLogOnException : Exception
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public LantavoConcurrentLogOnException()
            : base("Another log-on of this client is active.")
        { }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        protected LantavoConcurrentLogOnException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
