using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Represents a fault detail for a <see cref="LantavoConcurrentLogOnException"/>.
    /// </summary>
    [DataContract]
    public class LantavoServiceConcurrentLogOnFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>
        /// Initializes a new instance with the given exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceConcurrentLogOnFaultDetail(LantavoConcurrentLogOnException exception)
            : base(exception)
        { }
    }
}
