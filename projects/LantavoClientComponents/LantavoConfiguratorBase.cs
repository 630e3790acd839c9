using System;
using System.ServiceModel;

namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// Base Class, which defines Constants for Communication-Layer
  /// </summary>
  public abstract class LantavoConfiguratorBase
  {

    /// <summary>
    /// The MAX buffer size used by the service clients proxy binding.
    /// </summary>
    protected readonly int MaxBufferSize = int.MaxValue;

    /// <summary>
    /// The duration that the service channel waits for a response to complete an operation.Set receiveTimeout to a larger value or 
    /// set to TimeSpan.MaxValue if you have a scenario of extremely long-running (or no) responses.
    /// </summary>
    protected readonly TimeSpan ReceiveTimeout = TimeSpan.MaxValue;

    /// <summary>
    /// How long idle connections are kept alive. (TCP)
    /// </summary>
    protected readonly TimeSpan TwoMinuteInactivityTimeout = TimeSpan.FromMinutes(2);
  }
}
