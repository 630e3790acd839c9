using System;
using System.Runtime.Serialization;

namespace De.DorraRo
{
    /// <summary>
    /// Exception raised when gff server replies with something else than 200 OK
    /// </summary>
    [Serializable()]
    public class LantavoGffCallFailedException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoGffCallFailedException" /> class with
        /// no message or inner exception.
        /// </summary>
        public LantavoGffCallFailedException() :
            base()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoGffCallFailedException" /> class with
        /// a specified error message.
        /// </summary>
        /// <param name="message">error message</param>
        public LantavoGffCallFailedException(string message) :
            base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoGffCallFailedException" /> class with
        /// a specified error message and a reference to the inner exception that is the cause
        /// of this exception.
        /// </summary>
        /// <param name="message">error message</param>
        /// <param name="inner">exception that is the cause of the current exception</param>
        public LantavoGffCallFailedException(string message, Exception inner) :
            base(message, inner)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoGffCallFailedException" /> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">object that holds the serialized object data about the exception being thrown</param>
        /// <param name="context">object that contains contextual information about the source or destination</param>
        protected LantavoGffCallFailedException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }
    }
}
