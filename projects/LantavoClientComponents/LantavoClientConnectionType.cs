namespace De.Lantavo.Client.Common
{
  using System.Runtime.Serialization;

  /// <summary>
  /// The transport a client connection uses.
  /// </summary>
  [DataContract]
  public enum LantavoClientConnectionType
  {
    /// <summary>
    /// No transport chosen.
    /// </summary>
    [EnumMember]
    Invalid = 0,

    /// <summary>
    /// net.tcp to the server's host and port.
    /// </summary>
    [EnumMember]
    NetTcp = 1,

    /// <summary>
    /// Named pipe on the local machine.
    /// </summary>
    [EnumMember]
    Pipes = 2,

    /// <summary>
    /// The local offline server.
    /// </summary>
    [EnumMember]
    Local = 3,

    /// <summary>
    /// Online while the server answers, else the local offline server.
    /// </summary>
    [EnumMember]
    OnlineOfflineAuto = 4
  }
}
