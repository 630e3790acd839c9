namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The state of a connection to a directory service or server.
    /// </summary>
    [DataContract]
    public enum LantavoConnectionState
    {
        [EnumMember]
        Inactive,
        [EnumMember]
        NotConfigured,
        [EnumMember]
        Configured,
        [EnumMember]
        Validating,
        [EnumMember]
        Active,
        [EnumMember]
        Connected,
        [EnumMember]
        Closing,
        [EnumMember]
        Disconnecting,
        [EnumMember]
        Offline,
        [EnumMember]
        Error
    }
}
