namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Kind of device a mailbox or file source stands for.
    /// </summary>
    [DataContract]
    public enum LantavoDeviceType
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        FileSystem = 1
    }
}
