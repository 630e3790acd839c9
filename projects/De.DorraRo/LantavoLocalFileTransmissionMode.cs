namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// How the client hands a local file to the server.
    /// </summary>
    [DataContract]
    public enum LantavoLocalFileTransmissionMode
    {
        [EnumMember]
        Invalid,
        Undefined = Invalid,
        [EnumMember]
        Direct,
        [EnumMember]
        Disk,
        [EnumMember]
        FileStream,
        [EnumMember]
        AlwaysFileStream,
    }
}
