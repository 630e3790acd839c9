namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Groups of standard media sizes.
    /// </summary>
    [DataContract]
    [Flags]
    public enum LantavoMediaSizeGroup
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        A = 1 << 0,

        [EnumMember]
        A3 = 1 << 1,

        [EnumMember]
        A4 = 1 << 2,

        [EnumMember]
        A5 = 1 << 3,

        /// <summary>Same as Ansi.</summary>
        ANSI = Ansi,

        /// <summary>Same as Arch.</summary>
        ARCH = Arch,

        [EnumMember]
        Ansi = 1 << 4,

        [EnumMember]
        Arch = 1 << 5,

        [EnumMember]
        Auto = 1 << 6,

        [EnumMember]
        B = 1 << 7,

        [EnumMember]
        BusinessCard = 1 << 8,

        [EnumMember]
        C = 1 << 9,

        [EnumMember]
        D = 1 << 10,

        [EnumMember]
        Din = 1 << 11,

        [EnumMember]
        Imperial = 1 << 12,

        [EnumMember]
        Iso = 1 << 13,

        [EnumMember]
        JISB = 1 << 14,

        [EnumMember]
        Legal = 1 << 15,

        [EnumMember]
        Letter = 1 << 16,

        [EnumMember]
        Metric = 1 << 17,

        [EnumMember]
        Photo = 1 << 18,

        [EnumMember]
        Tabloid = 1 << 19
    }
}
