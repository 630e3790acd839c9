using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Represents a fault detail for a <see cref="LantavoStorageException"/>.
    /// </summary>
    [DataContract]
    public class LantavoServiceStorageFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>
        /// Initializes a new instance with the given exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceStorageFaultDetail(LantavoStorageException exception)
            : base(exception)
        { }
    }
}
