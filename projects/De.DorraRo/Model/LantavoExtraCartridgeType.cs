namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Kind of an extra cartridge.
    /// </summary>
    [DataContract]
    public enum LantavoExtraCartridgeType
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        WEB_CLEANER = 1
    }
}
