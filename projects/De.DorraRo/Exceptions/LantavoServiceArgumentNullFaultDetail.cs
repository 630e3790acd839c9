using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Represents a fault detail for a <see cref="System.ArgumentNullException"/>.
    /// </summary>
    [DataContract]
    public class LantavoServiceArgumentNullFaultDetail : LantavoServiceArgumentFaultDetail
    {
        /// <summary>
        /// Initializes a new instance with the given exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceArgumentNullFaultDetail(System.ArgumentNullException exception)
            : base(exception)
        { }
    }
}
