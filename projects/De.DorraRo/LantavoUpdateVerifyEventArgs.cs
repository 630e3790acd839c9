using System;
using System.Runtime.Serialization;

namespace De.DorraRo
{
  /// <summary>
  /// The event arguments for the completion of an software update package verification.
  /// </summary>
  [DataContract]
  public class LantavoUpdateVerifyEventArgs : EventArgs
  {
    /// <summary>
    /// Gets the unique identifier for the verified software update.
    /// </summary>
    [DataMember]
    public Guid UpdateId { get; private set; }
    /// <summary>
    /// Gets the software update package validation result. 
    /// </summary>
    public LantavoUpdatePackageStatus Status { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoUpdateVerifyEventArgs"/> class with the provided update id and package status.
    /// </summary>
    public LantavoUpdateVerifyEventArgs(Guid id, LantavoUpdatePackageStatus status)
    {
      // Status carries no DataMember attribute, so only UpdateId is part of the data contract when
      // these arguments are serialized.
      this.UpdateId = id;
      this.Status = status;
    }
  }
}
