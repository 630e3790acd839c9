using System.Runtime.Serialization;

namespace De.DorraRo
{
  /// <summary>
  /// The outcome of installing a package (printer, media) on the server.
  /// </summary>
  [DataContract]
  public class LantavoPackageInstallationStatus
  {
    public LantavoPackageInstallationStatus(bool success)
    {
      Success = success;
    }

    [DataMember]
    public bool Success { get; private set; }
  }
}
