using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Exceptions
{
  /// <summary>
  /// Represents a base detail for a service Fault information.
  /// </summary>
  [DataContract]
  public class LantavoServiceFaultDetail
  {
    /// <summary>
    /// Gets the name of the exception type.
    /// </summary>
    [DataMember(IsRequired = true)]
    public string TypeFullName { get; private set; }

    /// <summary>
    /// Gets the associated exception message.
    /// </summary>
    [DataMember(IsRequired = true)]
    public string Message { get; private set; }

    /// <summary>
    ///   Initializes a new instance of the <see cref="LantavoServiceFaultDetail"/> data contract,
    ///   initializing it with the given exception.
    /// </summary>
    /// <param name="exception">The exception.</param>
    public LantavoServiceFaultDetail(Exception exception)
    {
      // A fault detail always needs a source exception, because both required members come from
      // it.
      if (exception == null)
        throw new ArgumentNullException(nameof(exception));

      this.Message = exception.Message;
      // The runtime type is recorded, so a derived exception passed through a base-typed parameter
      // is reported under its own full name.
      this.TypeFullName = exception.GetType().FullName;
    }
  }
}
