namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Unit a cartridge level is given in.
    /// </summary>
    [DataContract]
    public enum LantavoCartridgeUnit
    {
        [EnumMember]
        Unknown = 0,

        [EnumMember]
        Percent = 1,

        [EnumMember]
        Milliliter = 2
    }
}
