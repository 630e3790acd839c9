using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Represents a fault detail for a <see cref="LantavoOperationFailedException"/>.
    /// </summary>
    [DataContract]
    public class LantavoServiceOperationFailedFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>
        /// Initializes a new instance with the given exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceOperationFailedFaultDetail(LantavoOperationFailedException exception)
            : base(exception)
        { }
    }
}
