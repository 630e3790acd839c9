namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The kind of server a program runs as.
    /// </summary>
    [DataContract]
    public enum LantavoServerType
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Online,
        [EnumMember]
        Offline,
        [EnumMember]
        OfflineWithPrint,
        [EnumMember]
        ImagePro,
        [EnumMember]
        ImageClient,
        [EnumMember]
        StandFolder,
        [EnumMember]
        StandIs,
        [EnumMember]
        IsOnly
    }
}
