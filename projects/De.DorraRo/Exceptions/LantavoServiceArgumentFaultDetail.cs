using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
    /// <summary>
    /// Represents a base fault detail for a <see cref="System.ArgumentException"/>.
    /// </summary>
    [DataContract]
    public class LantavoServiceArgumentFaultDetail : LantavoServiceFaultDetail
    {
        /// <summary>
        /// Gets the parameter name responsible for the exception.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string ParamName { get; private set; }

        /// <summary>
        /// Initializes a new instance with the given exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public LantavoServiceArgumentFaultDetail(ArgumentException exception)
            : base(exception)
        {
            // The base constructor already rejects null before this body runs, so this check only
            // repeats it.
            if (exception == null)
                throw new ArgumentNullException("exception");
            // ParamName is a required member but may be null when the exception was created
            // without a parameter name.
            this.ParamName = exception.ParamName;
        }
    }
}
