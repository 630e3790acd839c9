namespace De.Lantavo.Client.Common
{
  using System.Runtime.Serialization;

  /// <summary>
  /// How a file on the client's machine is handed to the server.
  /// </summary>
  [DataContract]
  public enum LantavoLocalFileTransmissionMode
  {
    /// <summary>
    /// No mode chosen.
    /// </summary>
    [EnumMember]
    Invalid = 0,

    /// <summary>
    /// Not yet decided.
    /// </summary>
    [EnumMember]
    Undefined = 1,

    /// <summary>
    /// Copied to disk first.
    /// </summary>
    [EnumMember]
    Disk = 2,

    /// <summary>
    /// Streamed from the file.
    /// </summary>
    [EnumMember]
    FileStream = 3,

    /// <summary>
    /// Always streamed from the file.
    /// </summary>
    [EnumMember]
    AlwaysFileStream = 4,

    /// <summary>
    /// Read directly by the server.
    /// </summary>
    [EnumMember]
    Direct = 5
  }
}
