namespace De.DorraRo.FileSystem
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Why network shares could not be listed.
    /// </summary>
    [DataContract]
    public enum LantavoNetworkShareError
    {
        [EnumMember]
        None,
        [EnumMember]
        AccessDenied,
        [EnumMember]
        HostNotFound,
        [EnumMember]
        InvalidHostName,
        [EnumMember]
        SystemNotSupported,
        [EnumMember]
        GeneralError
    }
}
