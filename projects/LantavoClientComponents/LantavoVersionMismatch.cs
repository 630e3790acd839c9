namespace De.Lantavo.Client.Common
{
  using System;

  /// <summary>
  /// Compares the server's version with the client's.
  /// </summary>
  public class LantavoVersionMismatch
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LantavoVersionMismatch"/> class.
    /// </summary>
    public LantavoVersionMismatch(Version serverVersion, Version clientVersion)
    {
      if (serverVersion == null) throw new ArgumentNullException(nameof(serverVersion));
      if (clientVersion == null) throw new ArgumentNullException(nameof(clientVersion));
      ServerVersion = serverVersion;
      ClientVersion = clientVersion;
    }

    public Version ServerVersion { get; }

    public Version ClientVersion { get; }

    /// <summary>
    /// Gets whether the versions differ.
    /// </summary>
    public bool HasMismatch => ServerVersion != ClientVersion;

    /// <summary>
    /// Gets whether the server is newer than the client.
    /// </summary>
    public bool ServerNewer => ServerVersion > ClientVersion;

    /// <summary>
    /// Gets whether the client is newer than the server.
    /// </summary>
    public bool ClientNewer => ClientVersion > ServerVersion;
  }
}
