namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The kind of server: the online server, or one of the offline servers that run inside a client.
    /// </summary>
    [DataContract]
    public enum LantavoServerType
    {
        /// <summary>Not set.</summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>The online server (service) with its printers.</summary>
        [EnumMember]
        Online,

        /// <summary>Offline server without printing.</summary>
        [EnumMember]
        Offline,

        /// <summary>Offline server with printing.</summary>
        [EnumMember]
        OfflineWithPrint,

        /// <summary>Standalone setup printing and scanning to folders.</summary>
        [EnumMember]
        StandFolder,

        /// <summary>Standalone setup printing and scanning.</summary>
        [EnumMember]
        StandIs,

        /// <summary>Scanning only.</summary>
        [EnumMember]
        IsOnly,

        /// <summary>Image client (scanning, no printing).</summary>
        [EnumMember]
        ImageClient,

        /// <summary>Image pro client.</summary>
        [EnumMember]
        ImagePro,
    }
}
