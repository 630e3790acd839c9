using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Thrown when the sort key of a collection item cannot be made; the inner exception tells why.
    /// </summary>
    [Serializable]
    public class LantavoSortKeyException : Exception
    {
        /// <summary>
        /// Initializes a new instance with the exception of the sort key function.
        /// </summary>
        public LantavoSortKeyException(Exception innerException)
            : base("The sort key could not be created.", innerException)
        { }

        /// <summary>
        /// Initializes a new instance from serialized data.
        /// </summary>
        protected LantavoSortKeyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
