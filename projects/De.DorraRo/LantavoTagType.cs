namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Origin of a tagged list entry.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoTagType
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Connection = 1 << 0,

        [EnumMember]
        Custom = 1 << 1,

        [EnumMember]
        Default = 1 << 2,

        [EnumMember]
        Diginav = 1 << 3,

        [EnumMember]
        ForceNewEntry = 1 << 4,

        [EnumMember]
        Label = 1 << 5,

        [EnumMember]
        Preset = 1 << 6,

        [EnumMember]
        Standard = 1 << 7,

        [EnumMember]
        System = 1 << 8,

        [EnumMember]
        SystemTag = 1 << 9,

        [EnumMember]
        User = 1 << 10,

        [EnumMember]
        UserTag = 1 << 11
    }
}
